/*
 * Draws a ring of fading circles on a canvas and turns it one step at a time with a dispatcher
 * timer, with an optional percentage label in the middle. Every styling property goes through one
 * change callback that rebuilds the circles, stops the timer and restarts it only while the
 * control is visible. Loading, unloading and visibility changes start or stop that same timer. The
 * Progress setter moves label updates onto the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace AlveRo.Gui
{
    /// <summary>
    /// Logique d'interaction pour Spinner.xaml
    /// </summary>
    public partial class Spinner : UserControl
    {
        /// <summary>
        /// Diameter sets the ring's size, and everything else is derived from it: circle positions,
        /// the canvas extent, the negative margin, the label font size and the label centring.
        /// </summary>
        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
            "Diameter",
            typeof(double),
            typeof(Spinner),
            new FrameworkPropertyMetadata((double) 100, new PropertyChangedCallback(OnSpinnerParametersChanged)));

        public static readonly DependencyProperty CircleSizeProperty = DependencyProperty.Register(
            "CircleSize",
            typeof(double),
            typeof(Spinner),
            new FrameworkPropertyMetadata((double) 20, new PropertyChangedCallback(OnSpinnerParametersChanged)));

        public static readonly DependencyProperty CircleColorProperty = DependencyProperty.Register(
            "CircleColor",
            typeof(SolidColorBrush),
            typeof(Spinner),
            new FrameworkPropertyMetadata(Brushes.DeepSkyBlue, new PropertyChangedCallback(OnSpinnerParametersChanged)));

        /// <summary>
        /// The ring is split into NumberOfCircles + 1 slots, so one slot always stays empty; the
        /// default of 9 gives ten slots 36 degrees apart.
        /// </summary>
        public static readonly DependencyProperty NumberOfCirclesProperty = DependencyProperty.Register(
            "NumberOfCircles",
            typeof(int),
            typeof(Spinner),
            new FrameworkPropertyMetadata(
                9,
                new PropertyChangedCallback(OnSpinnerParametersChanged)));

        /// <summary>
        /// Speed is the tick interval in milliseconds, and the ring advances one slot per tick.
        /// </summary>
        public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register(
            "Speed",
            typeof(int),
            typeof(Spinner),
            new FrameworkPropertyMetadata(75, new PropertyChangedCallback(OnSpinnerParametersChanged)));

        public static readonly DependencyProperty ShowProgressProperty = DependencyProperty.Register(
            "ShowProgress",
            typeof(bool),
            typeof(Spinner),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnSpinnerParametersChanged)));

        private readonly DispatcherTimer animationTimer;
        /// <summary>
        /// Progress is backed by this plain field rather than a dependency property, so setting it
        /// raises no property callback and does not rebuild the ring.
        /// </summary>
        private double progress;

        public Spinner()
        {
            InitializeComponent();
            IsVisibleChanged += OnVisibleChanged;
            // ContextIdle priority lets the animation yield to layout and input work; Start reads
            // Speed again, so later Speed changes alter the interval.
            animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher)
            {
                Interval = new TimeSpan(0, 0, 0, 0, Speed),
            };
        }

        /// <summary>
        /// Rebuilds the whole ring from the current property values; it runs on canvas load and
        /// after any registered property changes.
        /// </summary>
        private void InitCanvas()
        {
            // Stopping first detaches the Tick handler, so the Start at the end does not attach a
            // second one.
            Stop();

            var circleSize = CircleSize;
            var color = CircleColor;
            var numberOfCircles = NumberOfCircles;

            // With 9 circles, angle = 2π / 10, which is 36 degrees between neighbours.
            var angle = (2 * Math.PI) / (numberOfCircles + 1);
            var radius = Diameter / 2;

            // Each circle's top-left corner sits on a ring of radius Diameter / 2, so the canvas
            // needs an extra CircleSize to fit the circles on the right and bottom; with the
            // defaults that is 100 + 20 = 120.
            canvas.Height = canvas.Width = (Diameter + CircleSize);
            canvas.RenderTransformOrigin = new Point(.5, .5);
            // Shifts the control up and left by half the diameter.
            Margin = new Thickness(-Diameter/2, -Diameter / 2, 0, 0);
            canvas.Children.Clear();
            for (var i = 0; i < numberOfCircles; i++)
            {
                // Opacity falls linearly from 1 for the first circle; with 9 circles the last one
                // (i = 8) gets 1 - 8/10 = 0.2, which gives the fading trail.
                var ellipse = new Ellipse
                {
                    Height = circleSize,
                    Width = circleSize,
                    Stretch = Stretch.Fill,
                    Fill = color,
                    Opacity = 1 - (((i * 1.0) / (numberOfCircles + 1.0)))
                };

                // Adding π puts the first circle at top centre: for i = 0, Left = r + sin(π)·r = r
                // and Top = r + cos(π)·r = 0, and each next circle sits one slot further round.
                ellipse.SetValue(Canvas.LeftProperty, radius + (Math.Sin(Math.PI+ (i  * angle)) * radius));
                ellipse.SetValue(Canvas.TopProperty, radius + (Math.Cos(Math.PI + (i * angle)) * radius));
                canvas.Children.Add(ellipse);
            }

            // The label takes the circle brush and a font one sixth of the diameter, so 100 gives
            // about 16.7.
            progressBlock.Foreground = CircleColor;
            progressBlock.FontSize = Diameter / 6;
            // When hidden, the timer stays stopped until OnVisibleChanged starts it.
            if (IsVisible)
                Start();
        }

        public double Diameter
        {
            get => (double) GetValue(DiameterProperty);
            set => SetValue(DiameterProperty, value);
        }

        public double CircleSize
        {
            get => (double) GetValue(CircleSizeProperty);
            set => SetValue(CircleSizeProperty, value);
        }

        public SolidColorBrush CircleColor
        {
            get => (SolidColorBrush) GetValue(CircleColorProperty);
            set => SetValue(CircleColorProperty, value);
        }

        public int NumberOfCircles
        {
            get => (int) GetValue(NumberOfCirclesProperty);
            set => SetValue(NumberOfCirclesProperty, value);
        }

        public int Speed
        {
            get => (int) GetValue(SpeedProperty);
            set => SetValue(SpeedProperty, value);
        }

        public bool ShowProgress
        {
            get => (bool) GetValue(ShowProgressProperty);
            set => SetValue(ShowProgressProperty, value);
        }

        /// <summary>
        /// Progress is a fraction from 0 to 1; setting the same value again returns early and skips
        /// the dispatcher call.
        /// </summary>
        public double Progress
        {
            get => progress;
            set
            {
                if (progress == value)
                    return;
                progress = value;
                // Invoke runs the update on the control's dispatcher and blocks the caller until
                // it finishes, so Progress can be set from a worker thread.
                Dispatcher.Invoke(() =>
                {
                    // Text is shown only for 0 < progress <= 1 and the value is multiplied by
                    // 100, so 0.42 shows "42 %"; zero, negatives and values over 1 clear it.
                    progressBlock.Text = progress > 0 && progress <= 1 ? $"{(int)(progress*100)} %" : "";
                    // Before the first layout ActualWidth and ActualHeight are 0, so the font size
                    // stands in as an estimate for centring.
                    var width = progressBlock.ActualWidth > 0 ? progressBlock.ActualWidth : progressBlock.FontSize;
                    var height = progressBlock.ActualHeight > 0 ? progressBlock.ActualHeight: progressBlock.FontSize;
                    // Centres the label in the Diameter + CircleSize square canvas.
                    progressBlock.SetValue(
                        Canvas.LeftProperty,
                        (Diameter + CircleSize - width) / 2);
                    progressBlock.SetValue(
                        Canvas.TopProperty,
                        (Diameter + CircleSize - height) / 2);
                });
            }
        }

        private void Start()
        {
            // If property values are applied during InitializeComponent, the callback can reach
            // InitCanvas, and so Start or Stop, before the constructor has assigned the timer.
            if (animationTimer == null)
                return;

            animationTimer.Interval = new TimeSpan(0, 0, 0, 0, Speed);
            animationTimer.Tick += OnAnimationTick;
            animationTimer.Start();
        }

        private void Stop()
        {
            if (animationTimer == null)
                return;

            animationTimer.Stop();
            animationTimer.Tick -= OnAnimationTick;
        }

        private void OnAnimationTick(object sender, EventArgs e)
        {
            // Turns by one slot per tick, 360 / (9 + 1) = 36 degrees with the default; % 360 keeps
            // the angle below a full turn.
            spinnerRotate.Angle = (spinnerRotate.Angle + ((360) / (NumberOfCircles + 1))) % 360;
        }

        private void OnCanvasLoaded(object sender, RoutedEventArgs e)
        {
            InitCanvas();
        }

        private void OnCanvasUnloaded(object sender, RoutedEventArgs e)
        {
            // Unloading only stops the timer; the next Loaded rebuilds the ring and restarts it.
            Stop();
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Guards the cast before reading the new visibility.
            if (!(e.NewValue is bool))
                return;

            var isvisible = (bool) e.NewValue;
            if (isvisible)
                Start();
            else
                Stop();
        }

        /// <summary>
        /// One callback shared by every registered property; any change rebuilds the ring.
        /// </summary>
        private static void OnSpinnerParametersChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            if (dependencyObject is Spinner spinner)
                spinner.InitCanvas();
        }
    }
}
