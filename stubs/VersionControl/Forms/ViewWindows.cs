// Working replacement for the version-control client: its tool windows. The package only names
// them in its registration attributes, and the views themselves belong to the GUI library, so
// each is an empty pane.
using System;

using Microsoft.VisualStudio.Shell;

namespace PlasticTool.Forms
{
    public class ItemViewWindow : ToolWindowPane
    {
    }

    public class PendingChangesViewWindow : ToolWindowPane
    {
    }

    public class WorkspaceWorkingInfoViewWindow : ToolWindowPane
    {
    }

    public class RepositoryViewWindow : ToolWindowPane
    {
    }

    public class History3DViewWindow : ToolWindowPane
    {
    }

    public class PopupViewWindow : ToolWindowPane
    {
    }

    public class DiffViewWindow : ToolWindowPane
    {
    }

    public class AnnotateViewWindow : ToolWindowPane
    {
    }

    public class MethodHistoryViewWindow : ToolWindowPane
    {
    }

    public class BaseViewWindow : ToolWindowPane
    {
    }

    public class BranchViewWindow : ToolWindowPane
    {
    }

    public class BranchExplorerViewWindow : ToolWindowPane
    {
    }

    public class ChangesetViewWindow : ToolWindowPane
    {
    }

    public class HistoryViewWindow : ToolWindowPane
    {
    }

    public class LabelViewWindow : ToolWindowPane
    {
    }
}
