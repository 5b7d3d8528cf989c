/*
 * Code-behind for the work state view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Application.Record.Views;

public partial class WorkStateView : UserControl
{
    public WorkStateView()
    {
        InitializeComponent();
    }
}
