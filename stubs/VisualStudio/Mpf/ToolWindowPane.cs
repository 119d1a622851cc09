// Stand-in for the IDE's managed package framework (MPF): ToolWindowPane, the base of a tool
// window the IDE docks. The stand-in IDE shows no tool windows, so the pane holds nothing.
namespace Microsoft.VisualStudio.Shell
{
    public class ToolWindowPane
    {
    }
}
