/*
 * Draws a chart from a ChartData record as a fixed-size WPF drawing that scales to the space it is
 * given. The constructor resolves a colour palette. BuildContent lays out a 520 by 360 canvas with
 * a title and switches on the chart type string to the pie, bar or line builder, and a Viewbox
 * then scales that canvas. Each builder computes its plot area from the shared layout constants
 * and adds grid lines and axis labels through the shared helpers. It then adds one shape per
 * value, with a tooltip and hover dimming; values, labels and palette colours are read by the same
 * index, and colours wrap around the palette.
 */
using Welvidex.AIAssistant.Core.Utilities;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Welvidex.AIAssistant.WPF.Controls;

/// <summary>
/// A bordered card holding one chart, built entirely in the constructor; nothing on it changes
/// after construction.
/// </summary>
internal sealed class ChartControl : Border
{
    /// <summary>
    /// Title colour, which also matches the first default palette entry.
    /// </summary>
    private static readonly Color WelvidexDarkBlue = Color.FromRgb(30, 43, 92);

    /// <summary>
    /// Used whenever ChartData supplies no colours; its first entry is also the fallback for any
    /// colour string that fails to parse.
    /// </summary>
    private static readonly Color[] DefaultPalette =
    [
        Color.FromRgb(30, 43, 92),
        Color.FromRgb(0, 120, 212),
        Color.FromRgb(16, 163, 74),
        Color.FromRgb(234, 88, 12),
        Color.FromRgb(147, 51, 234),
        Color.FromRgb(220, 38, 38),
        Color.FromRgb(14, 165, 233),
        Color.FromRgb(245, 158, 11),
        Color.FromRgb(236, 72, 153),
        Color.FromRgb(34, 197, 94),
    ];

    /// <summary>
    /// Every shape is positioned in this 520 by 360 design space; the Viewbox handles scaling to
    /// the real size.
    /// </summary>
    private const double DesignW = 520, DesignH = 360;
    /// <summary>
    /// Shared layout sizes: outer padding, the band reserved for the title, and the room kept left
    /// of and below the plot for axis labels.
    /// </summary>
    private const double Pad = 16, TitleH = 32, AxisLabelW = 50, AxisLabelH = 28;

    public ChartControl(ChartData data)
    {
        Background = Brushes.White;
        CornerRadius = new CornerRadius(8);
        BorderBrush = new SolidColorBrush(Color.FromRgb(225, 225, 225));
        BorderThickness = new Thickness(1);
        Margin = new Thickness(0, 8, 0, 8);
        HorizontalAlignment = HorizontalAlignment.Stretch;

        // The palette is resolved once and passed to every builder, so index i gets the same
        // colour in slices, bars and legend swatches.
        var palette = ResolvePalette(data);
        var content = BuildContent(data, palette);
        // Uniform stretch keeps the 520:360 aspect ratio, and StretchDirection.Both lets the chart
        // grow past its design size as well as shrink.
        var viewbox = new Viewbox
        {
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.Both,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Child = content
        };
        Child = viewbox;
    }

    private static UIElement BuildContent(ChartData data, Color[] palette)
    {
        var canvas = new Canvas
        {
            Width = DesignW,
            Height = DesignH,
            Background = Brushes.Transparent
        };

        var title = new TextBlock
        {
            Text = data.Title ?? string.Empty,
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(WelvidexDarkBlue),
            TextTrimming = TextTrimming.CharacterEllipsis,
            Width = DesignW - 32
        };
        // The title is not yet in a layout pass, so it is measured here to make DesiredSize usable
        // for centring; because Width is fixed at 488, the left offset works out to (520 - 488) /
        // 2 = 16.
        title.Measure(new Size(DesignW - 32, TitleH));
        Canvas.SetLeft(title, (DesignW - title.DesiredSize.Width) / 2);
        Canvas.SetTop(title, 6);
        canvas.Children.Add(title);

        // Matching is exact and case-sensitive, so for example "Pie" falls to the default branch
        // and shows the message.
        switch (data.ChartType)
        {
            case "pie":
                BuildPie(canvas, data, palette, isDoughnut: false);
                break;
            case "doughnut":
                BuildPie(canvas, data, palette, isDoughnut: true);
                break;
            case "bar":
                BuildBar(canvas, data, palette, horizontal: false);
                break;
            case "horizontalbar":
                BuildBar(canvas, data, palette, horizontal: true);
                break;
            case "line":
                BuildLine(canvas, data, palette);
                break;
            default:
                var msg = new TextBlock
                {
                    Text = $"Unsupported chart type: {data.ChartType}"
                };
                Canvas.SetLeft(msg, Pad);
                Canvas.SetTop(msg, 48);
                canvas.Children.Add(msg);
                break;
        }

        return canvas;
    }

    private static void BuildPie(Canvas root, ChartData data, Color[] palette, bool isDoughnut)
    {
        // A zero or negative total is replaced by 1 to avoid dividing by zero; with all-zero
        // values every sweep is 0 and no slice is drawn.
        var total = data.Values.Sum();
        if (total <= 0) total = 1;

        // One 20-unit row is reserved per label. For example, with 6 labels legendH is 124, chartH
        // is 360 - 32 - 124 - 16 = 188, and the radius is min(488, 188) / 2 = 94.
        var legendH = data.Labels.Length * 20.0 + 4;
        var chartH = DesignH - TitleH - legendH - Pad;
        var chartW = DesignW - Pad * 2;
        var radius = Math.Min(chartW, chartH) / 2;
        // With many labels chartH can shrink or go negative, so the radius is held to at least 40.
        radius = Math.Max(radius, 40);

        var cx = DesignW / 2;
        // The circle's top edge sits at y = 40, just below the title band.
        var cy = 40 + radius;

        // WPF's y axis points down, so -90 degrees is twelve o'clock and positive sweeps run
        // clockwise.
        double startAngle = -90;
        for (int i = 0; i < data.Values.Length; i++)
        {
            var sweep = data.Values[i] / total * 360;
            // Slices under 0.1 degrees, including negative values, are not drawn, but the angle
            // still advances so later slices keep their positions.
            if (sweep < 0.1) { startAngle += sweep; continue; }

            var slice = CreatePieSlice(new Point(cx, cy), radius,
                startAngle, sweep, palette[i % palette.Length]);

            var pct = data.Values[i] / total * 100;
            slice.ToolTip = $"{data.Labels[i]}: {FormatValue(data.Values[i])} ({pct:F1}%)";
            AddHoverEffect(slice);
            root.Children.Add(slice);
            startAngle += sweep;
        }

        // The doughnut hole is a white disc at 55% of the radius, added after the slices so it
        // paints over their centres.
        if (isDoughnut)
        {
            var innerR = radius * 0.55;
            var innerEllipse = new Ellipse { Width = innerR * 2, Height = innerR * 2, Fill = Brushes.White };
            Canvas.SetLeft(innerEllipse, cx - innerR);
            Canvas.SetTop(innerEllipse, cy - innerR);
            root.Children.Add(innerEllipse);
        }

        var legendY0 = cy + radius + 8;
        var legendX0 = Pad;
        var legendW = DesignW - Pad * 2;
        // The legend uses up to three columns; label i goes to column i % cols and row i / cols,
        // 20 units apart.
        var cols = Math.Max(1, Math.Min(data.Labels.Length, 3));
        var colW = legendW / cols;
        var rows = (int)Math.Ceiling((double)data.Labels.Length / cols);

        for (int i = 0; i < data.Labels.Length; i++)
        {
            var col = i % cols;
            var row = i / cols;
            var lx = legendX0 + col * colW;
            var ly = legendY0 + row * 20;
            var pct = total > 0 ? data.Values[i] / total * 100 : 0;

            var swatch = new Rectangle { Width = 10, Height = 10, RadiusX = 2, RadiusY = 2, Fill = new SolidColorBrush(palette[i % palette.Length]) };
            Canvas.SetLeft(swatch, lx);
            Canvas.SetTop(swatch, ly + 2);
            root.Children.Add(swatch);

            var lbl = new TextBlock
            {
                Text = $"{data.Labels[i]} ({pct:F1}%)",
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromRgb(60, 60, 60)),
                TextTrimming = TextTrimming.CharacterEllipsis,
                Width = colW - 18
            };
            Canvas.SetLeft(lbl, lx + 14);
            Canvas.SetTop(lbl, ly);
            root.Children.Add(lbl);
        }
    }

    private static System.Windows.Shapes.Path CreatePieSlice(Point center, double radius,
        double startDeg, double sweepDeg, Color fill)
    {
        // A full-circle arc would start and end at the same point, and an ArcSegment with equal
        // endpoints draws nothing, so a lone slice becomes a plain circle.
        if (sweepDeg >= 359.99)
        {
            var circle = new EllipseGeometry(center, radius, radius);
            return new System.Windows.Shapes.Path { Data = circle, Fill = new SolidColorBrush(fill), Stroke = Brushes.White, StrokeThickness = 2 };
        }

        var startRad = startDeg * Math.PI / 180;
        var endRad = (startDeg + sweepDeg) * Math.PI / 180;

        // Arc endpoints are found with cos and sin of the angles in radians, measured from the
        // centre.
        var start = new Point(center.X + radius * Math.Cos(startRad), center.Y + radius * Math.Sin(startRad));
        var end = new Point(center.X + radius * Math.Cos(endRad), center.Y + radius * Math.Sin(endRad));
        // The large-arc flag tells WPF which of the two possible arcs between the endpoints to
        // use; it must be set for sweeps past 180 degrees.
        var isLarge = sweepDeg > 180;

        var figure = new PathFigure { StartPoint = center, IsClosed = true, IsFilled = true };
        // The figure goes centre, arc start, arc end; IsClosed adds the edge back to the centre,
        // and the first radial edge is left unstroked.
        figure.Segments.Add(new LineSegment(start, isStroked: false));
        figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, isLarge, SweepDirection.Clockwise, true));

        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);

        return new System.Windows.Shapes.Path { Data = geometry, Fill = new SolidColorBrush(fill), Stroke = Brushes.White, StrokeThickness = 2 };
    }

    private static void BuildBar(Canvas root, ChartData data, Color[] palette, bool horizontal)
    {
        var chartX = Pad;
        var chartY = TitleH;
        var chartW = DesignW - Pad * 2;
        var chartH = DesignH - TitleH - Pad;
        // LINQ Max throws on an empty Values array. A non-positive maximum becomes 1, so
        // all-negative data yields negative lengths that MakeBar clamps to zero.
        var maxVal = data.Values.Max();
        if (maxVal <= 0) maxVal = 1;

        // Five intervals give six grid lines, labelled 0, 20%, 40% and so on up to maxVal.
        var gridLines = 5;
        // With the constants this gives Left 66, Top 36, Right 500 and Bottom 316, so the plot is
        // 434 wide and 280 high.
        var plotArea = new
        {
            Left = chartX + AxisLabelW,
            Top = chartY + 4,
            Right = chartX + chartW - 4,
            Bottom = chartY + chartH - AxisLabelH
        };
        var plotW = plotArea.Right - plotArea.Left;
        var plotH = plotArea.Bottom - plotArea.Top;

        for (int i = 0; i <= gridLines; i++)
        {
            var frac = (double)i / gridLines;
            var labelVal = maxVal * frac;

            if (horizontal)
            {
                var x = plotArea.Left + plotW * frac;
                AddGridLine(root, x, plotArea.Top, x, plotArea.Bottom);
                AddAxisLabel(root, FormatValue(labelVal), x, plotArea.Bottom + 2, HorizontalAlignment.Center, VerticalAlignment.Top);
            }
            else
            {
                var y = plotArea.Bottom - plotH * frac;
                AddGridLine(root, plotArea.Left, y, plotArea.Right, y);
                AddAxisLabel(root, FormatValue(labelVal), plotArea.Left - 4, y, HorizontalAlignment.Right, VerticalAlignment.Center);
            }
        }

        var axisColor = new SolidColorBrush(Color.FromRgb(180, 180, 180));
        root.Children.Add(MakeLine(plotArea.Left, plotArea.Top, plotArea.Left, plotArea.Bottom, axisColor, 1));
        root.Children.Add(MakeLine(plotArea.Left, plotArea.Bottom, plotArea.Right, plotArea.Bottom, axisColor, 1));

        var barCount = data.Values.Length;

        if (horizontal)
        {
            var barGap = 6;
            // Bar thickness is capped at TitleH (32). For example, with 4 bars (280 - 30) / 4 =
            // 62.5 is capped to 32, the bars span 146, and the block starts at y = 36 + (280 -
            // 146) / 2 = 103.
            var barThickness = Math.Min(TitleH, (plotH - (barCount + 1) * barGap) / barCount);
            var totalBarH = barCount * barThickness + (barCount - 1) * barGap;
            var startY = plotArea.Top + (plotH - totalBarH) / 2;

            for (int i = 0; i < barCount; i++)
            {
                var barLen = (data.Values[i] / maxVal) * plotW;
                var barY = startY + i * (barThickness + barGap);
                // Bars start one unit right of the axis so they do not cover the axis line.
                var bar = MakeBar(plotArea.Left + 1, barY, barLen, barThickness, palette[i % palette.Length]);
                bar.ToolTip = $"{data.Labels[i]}: {FormatValue(data.Values[i])}";
                AddHoverEffect(bar);
                root.Children.Add(bar);
                AddAxisLabel(root, data.Labels[i], plotArea.Left - 4, barY + barThickness / 2, HorizontalAlignment.Right, VerticalAlignment.Center);
            }
        }
        else
        {
            var barGap = 6;
            // Bar width is capped at AxisLabelW (50). For example, with 4 bars (434 - 30) / 4 =
            // 101 is capped to 50, the bars span 218, and the group starts at x = 66 + (434 - 218)
            // / 2 = 174.
            var barWidth = Math.Min(AxisLabelW, (plotW - (barCount + 1) * barGap) / barCount);
            var totalBarW = barCount * barWidth + (barCount - 1) * barGap;
            var startX = plotArea.Left + (plotW - totalBarW) / 2;

            for (int i = 0; i < barCount; i++)
            {
                var barHeight = (data.Values[i] / maxVal) * plotH;
                var barX = startX + i * (barWidth + barGap);
                // Canvas y grows downward, so each bar's top is the baseline minus its height.
                var barY = plotArea.Bottom - barHeight;
                var bar = MakeBar(barX, barY, barWidth, barHeight, palette[i % palette.Length]);
                bar.ToolTip = $"{data.Labels[i]}: {FormatValue(data.Values[i])}";
                AddHoverEffect(bar);
                root.Children.Add(bar);
                AddAxisLabel(root, data.Labels[i], barX + barWidth / 2, plotArea.Bottom + 2, HorizontalAlignment.Center, VerticalAlignment.Top);
            }
        }
    }

    private static void BuildLine(Canvas root, ChartData data, Color[] palette)
    {
        var chartX = Pad;
        var chartY = TitleH;
        var chartW = DesignW - Pad * 2;
        var chartH = DesignH - TitleH - Pad;
        var maxVal = data.Values.Max();
        var minVal = data.Values.Min();
        // Equal values would give a zero range, so the maximum is lifted by 1 to keep the scale
        // from dividing by zero.
        if (maxVal <= minVal) maxVal = minVal + 1;
        var range = maxVal - minVal;
        // The scale is widened by 10% of the range at each end, but never below 0 for non-negative
        // data. For example, 20..80 has a range of 60 and becomes 14..86.
        minVal = minVal < 0 ? minVal - range * 0.1 : Math.Max(0, minVal - range * 0.1);
        maxVal = maxVal + range * 0.1;

        var plotL = chartX + AxisLabelW;
        var plotT = chartY + 4;
        var plotR = chartX + chartW - 4;
        var plotB = chartY + chartH - AxisLabelH;
        var plotW = plotR - plotL;
        var plotH = plotB - plotT;

        var gridLines = 5;
        for (int i = 0; i <= gridLines; i++)
        {
            var frac = (double)i / gridLines;
            var val = minVal + (maxVal - minVal) * frac;
            var y = plotB - plotH * frac;

            AddGridLine(root, plotL, y, plotR, y);
            AddAxisLabel(root, FormatValue(val), plotL - 4, y, HorizontalAlignment.Right, VerticalAlignment.Center);
        }

        var axisColor = new SolidColorBrush(Color.FromRgb(180, 180, 180));
        root.Children.Add(MakeLine(plotL, plotT, plotL, plotB, axisColor, 1));
        root.Children.Add(MakeLine(plotL, plotB, plotR, plotB, axisColor, 1));

        var n = data.Values.Length;
        // A line chart uses only the first palette colour.
        var lineColor = palette[0];
        var fillBrush = new SolidColorBrush(lineColor);

        var points = new Point[n];
        for (int i = 0; i < n; i++)
        {
            // Points are spaced evenly across the plot width; a single value is placed at the
            // horizontal centre.
            var x = n > 1 ? plotL + (double)i / (n - 1) * plotW : plotL + plotW / 2;
            var y = plotB - (data.Values[i] - minVal) / (maxVal - minVal) * plotH;
            points[i] = new Point(x, y);
        }

        var polyline = new Polyline { Stroke = fillBrush, StrokeThickness = 2.5, StrokeLineJoin = PenLineJoin.Round };
        foreach (var p in points) polyline.Points.Add(p);
        root.Children.Add(polyline);

        // Dots are added after the polyline so they draw on top of it and carry the tooltips.
        for (int i = 0; i < n; i++)
        {
            var dot = new Ellipse { Width = 10, Height = 10, Fill = fillBrush, Stroke = Brushes.White, StrokeThickness = 2 };
            dot.ToolTip = $"{data.Labels[i]}: {FormatValue(data.Values[i])}";
            AddHoverEffect(dot);
            Canvas.SetLeft(dot, points[i].X - 5);
            Canvas.SetTop(dot, points[i].Y - 5);
            root.Children.Add(dot);
            AddAxisLabel(root, data.Labels[i], points[i].X, plotB + 2, HorizontalAlignment.Center, VerticalAlignment.Top);
        }
    }

    private static Color[] ResolvePalette(ChartData data)
    {
        // Each supplied string becomes one entry, so the palette length matches Colors, and
        // entries that fail to parse fall back as ParseHex does.
        if (data.Colors == null || data.Colors.Length == 0) return DefaultPalette;
        var colors = new Color[data.Colors.Length];
        for (int i = 0; i < data.Colors.Length; i++)
            colors[i] = ParseHex(data.Colors[i]);
        return colors;
    }

    private static Color ParseHex(string? hex)
    {
        // Only six-digit RRGGBB is accepted after leading '#' characters are stripped; any other
        // length, and null or blank input, returns the first default colour.
        if (string.IsNullOrWhiteSpace(hex)) return DefaultPalette[0];
        hex = hex.TrimStart('#');
        if (hex.Length == 6
            && byte.TryParse(hex.Substring(0, 2), NumberStyles.HexNumber, null, out var r)
            && byte.TryParse(hex.Substring(2, 2), NumberStyles.HexNumber, null, out var g)
            && byte.TryParse(hex.Substring(4, 2), NumberStyles.HexNumber, null, out var b))
        {
            return Color.FromRgb(r, g, b);
        }
        return DefaultPalette[0];
    }

    private static Rectangle MakeBar(double x, double y, double w, double h, Color fill)
    {
        // WPF rejects negative Width and Height, so sizes from negative values are clamped to
        // zero.
        var r = new Rectangle
        {
            Width = Math.Max(0, w),
            Height = Math.Max(0, h),
            Fill = new SolidColorBrush(fill),
            RadiusX = 3,
            RadiusY = 3
        };
        Canvas.SetLeft(r, x);
        Canvas.SetTop(r, y);
        return r;
    }

    private static Line MakeLine(double x1, double y1, double x2, double y2, Brush stroke, double thickness)
    {
        return new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = stroke, StrokeThickness = thickness };
    }

    private static void AddGridLine(Canvas canvas, double x1, double y1, double x2, double y2)
    {
        canvas.Children.Add(MakeLine(x1, y1, x2, y2, new SolidColorBrush(Color.FromRgb(230, 230, 230)), 1));
    }

    private static void AddAxisLabel(Canvas canvas, string text, double x, double y,
        HorizontalAlignment hAlign, VerticalAlignment vAlign)
    {
        // The label box is fixed at AxisLabelW wide and longer text is trimmed with an ellipsis,
        // so DesiredSize.Width is always 50 when positioning.
        var tb = new TextBlock
        {
            Text = text,
            FontSize = 10,
            Foreground = new SolidColorBrush(Color.FromRgb(120, 120, 120)),
            TextTrimming = TextTrimming.CharacterEllipsis,
            Width = AxisLabelW
        };
        tb.Measure(new Size(AxisLabelW, AxisLabelH));

        // Right and Center offset the anchor by the measured size; any other alignment leaves x as
        // the left edge.
        double left = hAlign switch
        {
            HorizontalAlignment.Right => x - tb.DesiredSize.Width,
            HorizontalAlignment.Center => x - tb.DesiredSize.Width / 2,
            _ => x
        };
        // Top places the text below y, Center centres it on y, and any other value puts its bottom
        // at y.
        double top = vAlign switch
        {
            VerticalAlignment.Top => y,
            VerticalAlignment.Center => y - tb.DesiredSize.Height / 2,
            _ => y - tb.DesiredSize.Height
        };

        Canvas.SetLeft(tb, left);
        Canvas.SetTop(tb, top);
        canvas.Children.Add(tb);
    }

    private static void AddHoverEffect(UIElement element)
    {
        // The handlers use the sender rather than a captured variable, and only change opacity,
        // dimming to 75% on hover and restoring on leave.
        element.MouseEnter += (s, e) => { if (s is FrameworkElement fe) fe.Opacity = 0.75; };
        element.MouseLeave += (s, e) => { if (s is FrameworkElement fe) fe.Opacity = 1; };
    }

    private static string FormatValue(double val)
    {
        // Values of 1,500,000 show as "1.5M", 2,340 as "2.3K", 12.0 as "12" and 3.14 as "3.1"; the
        // decimal separator follows the current culture.
        if (Math.Abs(val) >= 1_000_000)
            return $"{val / 1_000_000:0.#}M";
        if (Math.Abs(val) >= 1_000)
            return $"{val / 1_000:0.#}K";
        if (val == (int)val)
            return ((int)val).ToString();
        return val.ToString("0.#");
    }
}
