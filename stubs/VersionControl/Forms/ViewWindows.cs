// Working replacement for the version-control client: its tool windows. The package only names
// them in its registration attributes, and the views themselves belong to the GUI library, so
// each is an empty class.
namespace PlasticTool.Forms
{
    public class ItemViewWindow
    {
    }

    public class PendingChangesViewWindow
    {
    }

    public class WorkspaceWorkingInfoViewWindow
    {
    }

    public class RepositoryViewWindow
    {
    }

    public class History3DViewWindow
    {
    }

    public class PopupViewWindow
    {
    }

    public class DiffViewWindow
    {
    }

    public class AnnotateViewWindow
    {
    }

    public class MethodHistoryViewWindow
    {
    }

    public class BaseViewWindow
    {
    }

    public class BranchViewWindow
    {
    }

    public class BranchExplorerViewWindow
    {
    }

    public class ChangesetViewWindow
    {
    }

    public class HistoryViewWindow
    {
    }

    public class LabelViewWindow
    {
    }
}
