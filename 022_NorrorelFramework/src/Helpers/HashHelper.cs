/*
 * Produces an MD5 fingerprint of byte arrays, and of images by first re-encoding the image as BMP
 * bytes; a null buffer or a null image yields an empty string instead of an exception.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace Norrorel.Framework.Helpers
{
    public static class HashHelper
    {
        public static string GetMd5Hash(byte[] buffer)
        {
            if (buffer == null) return string.Empty;

            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(buffer);

                // BitConverter gives dash-separated uppercase pairs, so stripping the dashes and
                // lowercasing leaves 32 hex characters.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        public static byte[] ImageToByteArray(Image image)
        {
            if (image == null)
                return null;

            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Bmp);
                return ms.ToArray();
            }
        }

        public static string ImageToHash(Image image)
        {
            return GetMd5Hash(HashHelper.ImageToByteArray(image));
        }

    }
}
