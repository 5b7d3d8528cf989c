/*
 * Code-behind for the record view; it only loads its markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Application.Record.Views;

/// <summary>
/// RecordView.xaml 的交互逻辑
/// </summary>
public partial class RecordView : UserControl
{
    public RecordView()
    {
        InitializeComponent();
    }
}
