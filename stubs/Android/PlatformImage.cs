// Stand-in for Microsoft.Maui.Graphics.Platform.PlatformImage, which the phone's graphics library
// provides: a decoded picture held as a SkiaSharp bitmap. The net10.0 Microsoft.Maui.Graphics has a
// PlatformImage of the same name that throws PlatformNotSupportedException, so this one sits in the
// global namespace, which name lookup searches before the app's using directives.
using SkiaSharp;

public class PlatformImage : Microsoft.Maui.Graphics.IImage
{
    readonly SKBitmap bitmap;

    PlatformImage(SKBitmap bitmap) => this.bitmap = bitmap;

    public static Microsoft.Maui.Graphics.IImage FromStream(Stream stream, ImageFormat format = ImageFormat.Png)
        => new PlatformImage(SKBitmap.Decode(stream) ?? throw new InvalidDataException("Not an image."));

    public float Width => bitmap.Width;
    public float Height => bitmap.Height;

    public Microsoft.Maui.Graphics.IImage Downsize(float maxWidthOrHeight, bool disposeOriginal = false)
        => Downsize(maxWidthOrHeight, maxWidthOrHeight, disposeOriginal);

    public Microsoft.Maui.Graphics.IImage Downsize(float maxWidth, float maxHeight, bool disposeOriginal = false)
    {
        var scale = Math.Min(1f, Math.Min(maxWidth / Width, maxHeight / Height));
        return Resize(Width * scale, Height * scale, ResizeMode.Stretch, disposeOriginal);
    }

    /// <summary>
    /// The resizeMode argument is ignored here. The bitmap is always stretched to exactly the
    /// rounded size, at least 1 by 1, whereas Maui's PlatformImage fits or fills the requested box
    /// when asked to.
    /// </summary>
    public Microsoft.Maui.Graphics.IImage Resize(float width, float height, ResizeMode resizeMode = ResizeMode.Fit, bool disposeOriginal = false)
    {
        var size = new SKImageInfo(Math.Max(1, (int)Math.Round(width)), Math.Max(1, (int)Math.Round(height)));
        var resized = new PlatformImage(bitmap.Resize(size, new SKSamplingOptions(SKFilterMode.Linear)));
        if (disposeOriginal)
            Dispose();
        return resized;
    }

    public void Save(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
    {
        var skFormat = format switch
        {
            ImageFormat.Jpeg => SKEncodedImageFormat.Jpeg,
            ImageFormat.Gif => SKEncodedImageFormat.Gif,
            ImageFormat.Bmp => SKEncodedImageFormat.Bmp,
            ImageFormat.Tiff => throw new NotSupportedException("TIFF"),
            _ => SKEncodedImageFormat.Png
        };
        using var data = bitmap.Encode(skFormat, (int)Math.Clamp(quality * 100, 0, 100));
        data.SaveTo(stream);
    }

    public Task SaveAsync(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
    {
        Save(stream, format, quality);
        return Task.CompletedTask;
    }

    public Microsoft.Maui.Graphics.IImage ToPlatformImage() => this;

    public void Draw(ICanvas canvas, RectF dirtyRect) => canvas.DrawImage(this, dirtyRect.X, dirtyRect.Y, dirtyRect.Width, dirtyRect.Height);

    public void Dispose() => bitmap.Dispose();
}
