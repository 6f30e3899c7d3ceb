/*
 * Two extension methods. The first encodes an Image as JPEG bytes, re-encoding at quality steps of
 * 5 through a ToJpeg overload that takes a quality value until the result fits a byte limit. The
 * second makes a deep copy by serializing to JSON with Newtonsoft.Json and deserializing back into
 * T.
 */
using EldaTo.Log;
using EldaTo.Toolbox;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace VelteRa.Common
{
    /// <summary>
    /// Kiegészítő metódusok
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Convert to Jpeg
        /// </summary>
        /// <param name="image">Source image</param>
        /// <param name="maxSize">Maximum size of the result</param>
        /// <returns>Jpeg as bytearray</returns>
        public static byte[] ToJpeg(this Image image, int maxSize = 0)
        {
            // A null image gives null, and the catch below also turns any exception into null, so
            // callers see one result for both cases.
            if (image == null)
                return null;

            try
            {
                long songQuality = 100;
                MemoryStream source = null;

                do
                {
                    source = new MemoryStream();
                    // At quality 100 the image is saved with the default JPEG encoder settings;
                    // lower qualities are first produced by the quality overload and then saved.
                    if (songQuality == 100)
                        image.Save(source, ImageFormat.Jpeg);
                    else
                        image.ToJpeg(songQuality).Save(source, ImageFormat.Jpeg);
                    Log.Add("Image converted to jpeg with {0}% quality.", songQuality);
                    // A maxSize of 0 or less means no limit, so the first encoding is kept. With
                    // maxSize 50000 and an 80000-byte result, the stream is disposed and the loop
                    // retries at 95, then 90, and so on.
                    if (maxSize > 0 && source.Length > maxSize)
                    {
                        source.Dispose();
                        source = null;
                        songQuality -= 5;

                        // After the attempts at 100, 95, …, 5 all exceed the limit, quality
                        // reaches 0 and null is returned rather than the smallest JPEG found.
                        if (songQuality == 0)
                            return null;
                    }
                }
                while (source == null);

                var result = source.ToArray();
                Log.Add("Jpeg saved to result array, its size is {0} bytes.", result.Length.ToString("N0"));

                source.Dispose();
                source = null;

                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Deepcopy objektum készítése
        /// </summary>
        /// <typeparam name="T">Objektum típusa</typeparam>
        /// <param name="source">Forrás objektum</param>
        /// <returns>Deepcopy objektum</returns>
        public static T Clone<T>(this T source)
        {
            // Only what Newtonsoft.Json serializes with default settings survives the copy; a null
            // source round-trips through "null" back to null.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(source));
        }
    }
}
