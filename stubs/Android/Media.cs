// Stand-in for Android.Graphics.Bitmap and Android.Media.MediaMetadataRetriever: bitmaps through
// SkiaSharp; the retriever reads duration and frame size from the MP4 header (mvhd/tkhd boxes) and
// gives a blank frame of that size. No video decoding.
using System.Buffers.Binary;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : IDisposable
    {
        internal SKBitmap Image { get; private set; }

        internal Bitmap(SKBitmap image) => Image = image;

        public int Width => Image.Width;
        public int Height => Image.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => new(src.Image.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest)));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var data = Image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);
            if (data == null)
                return false;
            data.SaveTo(stream);
            return true;
        }

        public void Recycle() => Image.Dispose();

        public void Dispose() => Recycle();

        public enum CompressFormat { Jpeg, Png }
    }
}

namespace Android.Media
{
    public enum MetadataKey { Duration = 9, VideoWidth = 18, VideoHeight = 19 }

    public enum Option { PreviousSync = 0, NextSync = 1, ClosestSync = 2, Closest = 3 }

    public class MediaMetadataRetriever
    {
        long durationMs = -1;
        int width, height;

        public void SetDataSource(string path)
        {
            var data = File.ReadAllBytes(path);
            if (!ReadBoxes(data, 0, data.Length))
                throw new ArgumentException("Not a video file: " + path);
        }

        /// <summary>
        /// Only duration, width and height are answered, and any other key gives null, while
        /// Android's retriever reports many more metadata fields.
        /// </summary>
        public string? ExtractMetadata(MetadataKey key) => key switch
        {
            MetadataKey.Duration when durationMs >= 0 => durationMs.ToString(),
            MetadataKey.VideoWidth when width > 0 => width.ToString(),
            MetadataKey.VideoHeight when height > 0 => height.ToString(),
            _ => null
        };

        /// <summary>A blank frame of the video's size, for times inside the video.</summary>
        public Graphics.Bitmap? GetFrameAtTime(long timeUs, Option option)
        {
            // The option is ignored and every frame is solid black, whereas Android decodes the
            // video frame nearest the time under the chosen option.
            if (width <= 0 || height <= 0 || timeUs < 0 || timeUs > durationMs * 1000)
                return null;
            var frame = new SKBitmap(width, height);
            frame.Erase(SKColors.Black);
            return new Graphics.Bitmap(frame);
        }

        /// <summary>
        /// Does nothing here; Android's Release frees the retriever's native resources.
        /// </summary>
        public void Release() { }

        bool ReadBoxes(byte[] d, int start, int end)
        {
            bool found = false;
            for (int pos = start; pos + 8 <= end;)
            {
                long size = BinaryPrimitives.ReadUInt32BigEndian(d.AsSpan(pos));
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int header = 8;
                if (size == 1 && pos + 16 <= end) { size = (long)BinaryPrimitives.ReadUInt64BigEndian(d.AsSpan(pos + 8)); header = 16; }
                else if (size == 0) size = end - pos;
                if (size < header || pos + size > end)
                    break;
                int body = pos + header;
                switch (type)
                {
                    case "moov": case "trak":
                        found |= ReadBoxes(d, body, (int)(pos + size));
                        break;
                    case "mvhd":
                        bool v1 = d[body] == 1;
                        uint scale = BinaryPrimitives.ReadUInt32BigEndian(d.AsSpan(body + (v1 ? 20 : 12)));
                        ulong duration = v1 ? BinaryPrimitives.ReadUInt64BigEndian(d.AsSpan(body + 24)) : BinaryPrimitives.ReadUInt32BigEndian(d.AsSpan(body + 16));
                        durationMs = scale == 0 ? 0 : (long)(duration * 1000 / scale);
                        found = true;
                        break;
                    case "tkhd":
                        int dims = body + (d[body] == 1 ? 88 : 76);
                        int w = (int)(BinaryPrimitives.ReadUInt32BigEndian(d.AsSpan(dims)) >> 16);
                        int h = (int)(BinaryPrimitives.ReadUInt32BigEndian(d.AsSpan(dims + 4)) >> 16);
                        if (w > 0 && h > 0) { width = w; height = h; }
                        break;
                }
                pos += (int)size;
            }
            return found;
        }
    }
}
