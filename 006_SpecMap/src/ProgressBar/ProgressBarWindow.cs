/*
 * Shows the progress window on a dedicated STA thread that runs its own dispatcher loop, so the
 * window keeps repainting while the caller's thread works. Open closes any earlier window, starts
 * the thread and blocks until the new window is shown. CloseCurrent posts Close to that window's
 * dispatcher, and closing the window shuts the dispatcher down so the thread ends. The controls
 * bind by property name to the shared state object, and its change notifications update them.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

namespace PP4P3D_Business_Logic.Controls.ProgressBar
{
    /// <summary>The progress window, built in code on a thread of its own.</summary>
    internal sealed class ProgressBarWindow : Window
    {
        /// <summary>
        /// Assigned on the window's own thread inside Open and cleared by CloseCurrent.
        /// </summary>
        private static ProgressBarWindow _current;

        private ProgressBarWindow(ProgressBarState state)
        {
            DataContext = state;
            SetBinding(TitleProperty, nameof(ProgressBarState.Title));
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;

            var stageName = new TextBlock { FontWeight = FontWeights.Bold };
            stageName.SetBinding(TextBlock.TextProperty, nameof(ProgressBarState.StageName));
            var message = new TextBlock { Margin = new Thickness(0, 4, 0, 4) };
            message.SetBinding(TextBlock.TextProperty, nameof(ProgressBarState.Message));
            var bar = new System.Windows.Controls.ProgressBar { Height = 18 };
            bar.SetBinding(RangeBase.MaximumProperty, nameof(ProgressBarState.Maximum));
            bar.SetBinding(RangeBase.ValueProperty, nameof(ProgressBarState.Value));
            var cancel = new Button { Content = "Cancel", Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            cancel.SetBinding(IsEnabledProperty, nameof(ProgressBarState.IsCancellable));
            // The click runs on the window's thread, so OnProgressCancelled handlers run on that
            // thread too.
            cancel.Click += (_, _) => ProgressBarController.Cancel();

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(stageName);
            panel.Children.Add(message);
            panel.Children.Add(bar);
            panel.Children.Add(cancel);
            Content = panel;
        }

        internal static void Open(ProgressBarState state)
        {
            // Closing first keeps _current from being overwritten while an earlier window is still
            // open.
            CloseCurrent();
            using var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                _current = new ProgressBarWindow(state);
                // Without this shutdown, Dispatcher.Run would never return and the thread would
                // outlive its window.
                _current.Closed += (_, _) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                _current.Show();
                shown.Set();
                Dispatcher.Run();
            });
            // WPF windows need an STA thread, and a background thread does not keep the process
            // alive on exit.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // Open returns only once _current is set, so a following CloseCurrent finds the
            // window.
            shown.Wait();
        }

        internal static void CloseCurrent()
        {
            var window = _current;
            _current = null;
            // Close must run on the window's own thread, so it is posted to that dispatcher rather
            // than called here.
            window?.Dispatcher.BeginInvoke(window.Close);
        }
    }
}
