/*
 * Plays one of two storyboards from the control's resources: LogoSequenceOnce when PlayOnce is
 * true, otherwise LogoSequence. The animation starts on load, and with PlayOnce it starts again
 * each time the control becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Welvidex.AIAssistant.WPF.Controls;

public partial class WelvidexAnimatedLogo : UserControl
{
    public static readonly DependencyProperty PlayOnceProperty = DependencyProperty.Register(
        nameof(PlayOnce),
        typeof(bool),
        typeof(WelvidexAnimatedLogo),
        new PropertyMetadata(false));

    public bool PlayOnce
    {
        get => (bool)GetValue(PlayOnceProperty);
        set => SetValue(PlayOnceProperty, value);
    }

    public WelvidexAnimatedLogo()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        StartAnimation();
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Without PlayOnce, visibility changes do not restart the sequence begun at load.
        if (PlayOnce && IsVisible && (bool)e.NewValue)
        {
            StartAnimation();
        }
    }

    private void StartAnimation()
    {
        var storyboardName = PlayOnce ? "LogoSequenceOnce" : "LogoSequence";
        var storyboard = (Storyboard)Resources[storyboardName];
        // Passing true makes the storyboard controllable on this control.
        storyboard.Begin(this, true);
    }
}
