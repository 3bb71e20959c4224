/*
 * Draws a ring chart of hour entries on a canvas, followed by a clock icon, a centre total and a
 * colour legend. Each entry's segment spans its share of the summed values. The centre number adds
 * only entries whose paramStr2 is "Y". Entries and DarkMode are bindable properties generated from
 * the two attributed fields, and Draw reads them afresh on every call.
 */
using System.Collections.Generic;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views.Drawables;

public partial class HoursChartDrawable : BindableObject, IDrawable
{
    [AutoBindable] private readonly List<HoursChartEntry> _entries;
    [AutoBindable] private readonly bool _darkMode;

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Dark mode swaps the colours: white strokes and text on a black background, or the
        // reverse.
        Color StrokeColor = DarkMode ? Colors.White : Colors.Black;

        Color BackgroundColor = DarkMode ? Colors.Black : Colors.White;
        canvas.FillColor = BackgroundColor;
        canvas.FillRectangle(dirtyRect);
        canvas.Font = Microsoft.Maui.Graphics.Font.DefaultBold;
        canvas.FontColor = StrokeColor;
        // With no entries, only the background is painted.
        if (Entries is null) return;

        canvas.StrokeColor = StrokeColor;
        canvas.StrokeSize = 20F;
        // Full base ring in the stroke colour, drawn underneath the coloured segments.
        canvas.DrawCircle(125, 150, 100);
        var entries = Entries;
        float startAngle = 0.0F;
        // The ring is scaled by all values, but the centre shows only the "Y" entries. For
        // example, 3 (Y) and 1 gives 270° and 90° segments and "3.00".
        var sum = entries.Where(c => c.paramStr2 == "Y").Select(d => d.Value).Sum();
        var max = entries.Select(d => d.Value).Sum();
        foreach (var data in entries)
        {
            // Zero-valued entries draw no segment but still get a legend row.
            if (data.Value == 0) continue;
            float sweepAngle = (float)(data.Value / max);
            var endAngle = startAngle + (360 * sweepAngle);
            canvas.StrokeColor = data.Color;
            // An entry holding the whole total gives 0 to 360, and 360 % 360 equals the start
            // angle, so a full circle is drawn in place of an empty arc.
            if (startAngle == endAngle % 360)
            {
                canvas.DrawCircle(125, 150, 100);
            }
            else
            {
                // The box 25,50,200,200 matches the circle centred at 125,150 with radius 100.
                canvas.DrawArc(25, 50, 200, 200, startAngle, endAngle, false, false);
            }

            startAngle = endAngle; // move the startAngle to the next segment
        }



        // Clock icon above the total: a filled disc with two hands in the background colour.
        var cx = 125;
        var cy = 110F;
        canvas.StrokeColor = StrokeColor;
        canvas.FillColor = StrokeColor;
        canvas.FillCircle(cx, cy, 20);
        canvas.StrokeColor = BackgroundColor;
        canvas.StrokeSize = 5F;
        canvas.StrokeLineCap = LineCap.Round;
        canvas.DrawLine(cx, cy, cx, cy - 10F);
        canvas.DrawLine(cx, cy, cx + 5, cy + 5);
        canvas.FontSize = 32;
        canvas.DrawString(String.Format("{0:0.00}", sum), 45F, 145F, 160, 40, HorizontalAlignment.Center, VerticalAlignment.Top);
        canvas.FontSize = 24;
        canvas.DrawString("Hours", 95F, 180F, dirtyRect.Width, dirtyRect.Height, HorizontalAlignment.Left, VerticalAlignment.Top);

        // Legend rows run from the top at 30-unit steps, each with a 20×20 swatch at x 250 and the
        // name beside it.
        float listStart = 0F;
        canvas.Font = Microsoft.Maui.Graphics.Font.Default;
        canvas.FontSize = 16;
        foreach (var data in entries)
        {
            canvas.StrokeSize = 0F;
            canvas.StrokeColor = data.Color;
            canvas.FillColor = data.Color;
            canvas.FillRectangle(250, listStart, 20, 20);
            canvas.DrawString(data.Name, 275, listStart, dirtyRect.Width, dirtyRect.Height, HorizontalAlignment.Left, VerticalAlignment.Top);
            listStart += 30F;
        }
    }

    public record HoursChartEntry(string Name, decimal Value, string paramStr2, Color Color);
}
