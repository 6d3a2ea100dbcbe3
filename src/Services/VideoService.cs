/*
 * Reads a video's length and saves a JPEG thumbnail from one of its frames using Android's
 * MediaMetadataRetriever. Each method creates its own retriever and releases it in a finally
 * block.
 */
using Android.Graphics;
using Android.Media;

namespace telbevo.Services
{
    public class VideoService
    {
        public double GetVideoDuration(string path)
        {
#pragma warning disable CA1416
            var metaRetriever = new MediaMetadataRetriever();
            try
            {
                metaRetriever.SetDataSource(path);

                // The duration metadata is milliseconds held as text, so "90500" becomes 90.5
                // seconds.
                if (double.TryParse(metaRetriever.ExtractMetadata(MetadataKey.Duration), out double milliseconds))
                {
                    return milliseconds / 1000;
                }
                // double.MinValue tells the caller the duration could not be read or parsed.
                return double.MinValue;
            }
            finally
            {
                // The retriever is released on every path.
                metaRetriever.Release();
            }
#pragma warning restore CA1416
        }
        /// <summary>
        /// midpoint is given in seconds; the method returns true only once the file has been
        /// written, and any exception makes it return false.
        /// </summary>
        public bool ExtractVideoThumbnail(string path, double midpoint, string thumbPath, int thumbSize)
        {
            bool isSaved = false;
#pragma warning disable CA1416,CA1422
            var metaRetriever = new MediaMetadataRetriever();
            try
            {
                metaRetriever.SetDataSource(path);
                // Seconds become microseconds, so 2.5 turns into 2,500,000; ClosestSync takes the
                // nearest sync frame rather than the exact time.
                var retrieved = metaRetriever.GetFrameAtTime((long)(midpoint * 1000 * 1000), Option.ClosestSync);

                if (retrieved != null)
                {
                    // The height is fixed at thumbSize and the width follows the aspect ratio: a
                    // 1920x1080 frame with thumbSize 200 gives a ratio of about 1.78 and a width
                    // of 355 after truncation.
                    var ratio = retrieved.Width / (float)retrieved.Height;
                    var width = (int)(thumbSize * ratio);

                    var scaled = Bitmap.CreateScaledBitmap(retrieved, width, thumbSize, true);
                    retrieved.Recycle();

                    if (scaled != null)
                    {
                        // FileMode.Create replaces any existing file at thumbPath; JPEG quality is
                        // 90.
                        using (var fileStream = new FileStream(thumbPath, FileMode.Create))
                        {
                            scaled.Compress(Bitmap.CompressFormat.Jpeg, 90, fileStream);
                        }
                        isSaved = true;
                    }
                }
            }
#pragma warning restore CA1416,CA1422
            catch
            {
                //Unable to save thumbnail
            }
            finally
            {
                // The retriever is released on every path.
                metaRetriever.Release();
            }
            return isSaved;
        }
    }
}
