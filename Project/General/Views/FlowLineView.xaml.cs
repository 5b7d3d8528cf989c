/*
 * Code-behind for the flow line view; it only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Project.General.Views;
/// <summary>
/// FlowLineView.xaml 的交互逻辑
/// </summary>
public partial class FlowLineView : UserControl
{
    public FlowLineView()
    {
        InitializeComponent();
    }
}
