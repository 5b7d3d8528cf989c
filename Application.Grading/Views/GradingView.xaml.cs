/*
 * Code-behind for the grading chart view. A timer first fires one second after construction and
 * then every second; it redraws the lvc chart, passed as the timer state, on the UI dispatcher.
 * Each redraw forces an update without resetting the view and swallows any error. A CloseAppEvent
 * carrying true disposes the timer.
 */
using Application.Share.Events;
using Cores.Ioc;
using System.Windows.Controls;

using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;

using System.Threading;

namespace Application.Grading.Views
{
    /// <summary>
    /// GradingView.xaml 的交互逻辑
    /// </summary>
    public partial class GradingView : UserControl
    {
        private Timer Timer;

        public GradingView()
        {
            InitializeComponent();

            Timer = new Timer(obj =>
            {
                PrismProvider.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        (obj as CartesianChart)?.Update(false, true);
                    }
                    catch { }
                });
            },
            lvc,
            1000,
            1000);

            PrismProvider.EventAggregator.GetEvent<CloseAppEvent>().Subscribe(s =>
            {
                if (!s) return;

                Timer?.Dispose();
            });
        }
    }
}
