/*
 * Code-behind for the count record view; it only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Project.General.Views;

/// <summary>
/// CountRecordView.xaml 的交互逻辑
/// </summary>
public partial class CountRecordView : UserControl
{
    public CountRecordView()
    {
        InitializeComponent();
    }
}
