// Stand-in for CommunityToolkit.Maui's DrawingView: a signature pad that keeps every stroke and
// renders them to a PNG through SkiaSharp.
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Maui.Core;
using SkiaSharp;

namespace CommunityToolkit.Maui.Core
{
    public interface IDrawingLine
    {
        [JsonConverter(typeof(ColorJsonConverter))]
        Color LineColor { get; set; }
        float LineWidth { get; set; }
        ObservableCollection<PointF> Points { get; set; }
        int Granularity { get; set; }
        bool ShouldSmoothPathWhenDrawn { get; set; }
    }

    /// <summary>Stores a colour as its hex text, so saved strokes can be read back.</summary>
    public sealed class ColorJsonConverter : JsonConverter<Color>
    {
        public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => Color.FromArgb(reader.GetString() ?? "#FF000000");

        public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options)
            => writer.WriteStringValue(value.ToArgbHex(true));
    }
}

namespace CommunityToolkit.Maui.Core.Views
{
    public class DrawingLine : IDrawingLine
    {
        [JsonConverter(typeof(ColorJsonConverter))]
        public Color LineColor { get; set; } = Colors.Black;
        public float LineWidth { get; set; } = 5;
        public ObservableCollection<PointF> Points { get; set; } = [];
        public int Granularity { get; set; } = 5;
        public bool ShouldSmoothPathWhenDrawn { get; set; }
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class DrawingView : View
    {
        public ObservableCollection<IDrawingLine> Lines { get; set; } = [];

        /// <summary>Draws the lines on a background of the given size, scaled down to fit, as a PNG.</summary>
        public static Task<Stream> GetImageStream(IEnumerable<IDrawingLine> lines, Size imageSize, Brush? background)
        {
            var list = lines.Where(l => l.Points.Count > 0).ToList();
            if (list.Count == 0)
                throw new InvalidOperationException("No lines to draw.");

            var points = list.SelectMany(l => l.Points).ToList();
            float minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
            float spanX = Math.Max(1, points.Max(p => p.X) - minX), spanY = Math.Max(1, points.Max(p => p.Y) - minY);
            float width = (float)imageSize.Width, height = (float)imageSize.Height, margin = 10;
            float scale = Math.Min(1, Math.Min((width - 2 * margin) / spanX, (height - 2 * margin) / spanY));

            using var bitmap = new SKBitmap((int)width, (int)height);
            using (var canvas = new SKCanvas(bitmap))
            {
                var back = (background as SolidColorBrush)?.Color ?? Colors.Transparent;
                canvas.Clear(ToSk(back));
                foreach (var line in list)
                {
                    using var paint = new SKPaint
                    {
                        Color = ToSk(line.LineColor),
                        StrokeWidth = line.LineWidth,
                        Style = SKPaintStyle.Stroke,
                        StrokeCap = SKStrokeCap.Round,
                        IsAntialias = true
                    };
                    using var path = new SKPath();
                    // Points are joined by straight segments, and Granularity and
                    // ShouldSmoothPathWhenDrawn are ignored here. The toolkit smooths a line's
                    // path when ShouldSmoothPathWhenDrawn is set.
                    var mapped = line.Points.Select(p => new SKPoint(margin + (p.X - minX) * scale, margin + (p.Y - minY) * scale)).ToList();
                    path.MoveTo(mapped[0]);
                    foreach (var p in mapped.Skip(1))
                        path.LineTo(p);
                    if (mapped.Count == 1)
                        canvas.DrawPoint(mapped[0], paint);
                    else
                        canvas.DrawPath(path, paint);
                }
            }

            var stream = new MemoryStream();
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                data.SaveTo(stream);
            stream.Position = 0;
            return Task.FromResult<Stream>(stream);
        }

        static SKColor ToSk(Color c) => new((byte)(c.Red * 255), (byte)(c.Green * 255), (byte)(c.Blue * 255), (byte)(c.Alpha * 255));
    }
}
