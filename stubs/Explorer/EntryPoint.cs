// Stand-in for the entry point of the UI automation package's tools: it only traces that the explorer was launched.
using System.Diagnostics;
using UiPath.Activities.Contracts;

[assembly: AutomationTools(typeof(UiPath.UIAutomation.Activities.EntryPoint))]

namespace UiPath.UIAutomation.Activities;

public class EntryPoint : AutomationTools
{
    public override void LaunchUiExplorer() => Trace.WriteLine("The explorer was launched.");
}
