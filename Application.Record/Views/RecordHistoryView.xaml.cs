/*
 * Code-behind for the record history view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Application.Record.Views;

public partial class RecordHistoryView : UserControl
{
    public RecordHistoryView()
    {
        InitializeComponent();
    }
}
