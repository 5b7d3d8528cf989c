/*
 * Code-behind for a user control whose constructor only builds the layout declared in its markup.
 */
using Application.Share.Models;
using CommunityToolkit.Mvvm.Input;
using Prism.Regions;
using System.Windows.Controls;

namespace Application.Initialize.Views
{
    /// <Summary>
    /// InitializeView.xaml 的互動邏輯
    /// </Summary>
    public partial class InitializeView : UserControl
    {
        public InitializeView()
        {
            // Loads the markup, so the root named InitView exists once construction ends.
            InitializeComponent();
        }
    }
}
