// Stand-in for the maker's busy indicator control: an indeterminate progress bar.
using System.Windows.Controls;

namespace UiPath.Studio.App.Desktop.Controls;

public class BusyIndicator : ProgressBar
{
    public BusyIndicator()
    {
        IsIndeterminate = true;
        Width = 200;
        Height = 10;
    }
}
