using System;
using System.Text;

namespace Bestmix.Domain.Helpers
{
    public static class EncodingHelper
    {
        /// <summary>
        /// Convert a string in Unicode format to ASCII.
        /// </summary>
        /// <param name="value">The original unicode string.</param>
        /// <returns></returns>
        public static string ConvertUnicodeToASCII(string value)
        {
            // http://blogs.msdn.com/b/gdicommunity/archive/2009/03/26/6474201.aspx Original example
            Encoding asciiEncoding = Encoding.ASCII; // Local ASCII encoder
            Encoding unicodeEncoding = Encoding.Unicode; // Local unicode encoder

            // A null value throws ArgumentNullException here; an empty string yields an empty
            // result.
            byte[] unicodeBytes = unicodeEncoding.GetBytes(value); // Convert input string into unicode bytes.

            // Characters outside the ASCII range are replaced by the ASCII encoder's fallback
            // character ("?") rather than dropped, so the result keeps one char per UTF-16 code
            // unit of the input.
            byte[] asciiBytes = Encoding.Convert(unicodeEncoding, asciiEncoding, unicodeBytes); // Convert the unicode bytes into ascii bytes.

            char[] asciiCharacters = new char[Encoding.ASCII.GetCharCount(asciiBytes, 0, asciiBytes.Length)]; // Convert the ascii bytes back out to an ascii encoded string.
            asciiEncoding.GetChars(asciiBytes, 0, asciiBytes.Length, asciiCharacters, 0);
            string asciiString = new string(asciiCharacters);
            return asciiString;
        }
    
    }
}
