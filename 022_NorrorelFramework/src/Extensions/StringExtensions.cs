using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Punctuation that IsValidXmlTag allows after the first character, besides letters and
        /// digits.
        /// </summary>
        private static readonly char[] XmlValidNameChars = ".-_".ToCharArray();
        /// <summary>
        /// Filled by the static constructor with ASCII letters, digits and the underscore;
        /// ConvertToSafeName keeps only these characters.
        /// </summary>
        private static readonly char[] ValidNameChars;
        /// <summary>
        /// HTML entity for a zero width space, added by SurroundWithZws and stripped by RemoveZws;
        /// the markup is matched literally, so a zero width space character that has already been
        /// decoded is not removed.
        /// </summary>
        public const string zws = "&#8203;";

        /// <summary>
        /// This regex matches RFC‑5322-like email tokens made only of common local/domain characters.
        /// </summary>
        private static readonly Regex EmailPattern = new Regex(
            @"(?<![\w.+-])[\w.+-]+@[\w.-]+(?![\w.-])",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Builds the allowed-name table from the ASCII ranges 65–90 (A–Z) and 97–122 (a–z), the
        /// digits 0–9 and the underscore, so ValidNameChars holds 63 characters.
        /// </summary>
        static StringExtensions()
        {
            var upperCaseLetters = Enumerable.Range(65, 26).Select(i => (char)i).ToArray();
            var lowerCaseLetters = Enumerable.Range(97, 26).Select(i => (char)i).ToArray();
            var digits = Enumerable.Range(0, 10).Select(i => i.ToString()[0]).ToArray();
            var underscore = "_".ToArray();
            ValidNameChars = new StringBuilder()
                .Append(upperCaseLetters)
                .Append(lowerCaseLetters)
                .Append(digits)
                .Append(underscore)
                .ToString()
                .ToCharArray();
        }

        /// <summary>
        /// Repeats the string {numberOfRepeats} times
        /// </summary>
        /// <param name="name">String to be repeated (as enumerable)</param>
        /// <param name="numberOfRepeats">The number of times to repeat the string</param>
        /// <returns>An enumerable consisting of the repeated string</returns>
        public static IEnumerable<string> Repeat(this string name, int numberOfRepeats)
        {
            // Lazy: nothing is produced until the result is enumerated, and a count of zero gives
            // an empty sequence; Enumerable.Range throws at once for a negative count.
            return Enumerable.Range(0, numberOfRepeats).Select(x => name);
        }

        public static bool IsEqualTo(this string s1, string s2, System.StringComparison comparisonType = System.StringComparison.OrdinalIgnoreCase)
        {
            // By default the comparison is ordinal and ignores case, so "abc".IsEqualTo("ABC") is
            // true; string.Compare treats two nulls as equal and null as less than any string.
            return string.Compare(s1, s2, comparisonType) == 0;
        }

        public static bool IsEither(this string s1, params string[] ss)
        {
            // True when any candidate equals s1 under IsEqualTo's default comparison; once a match
            // is found, || skips the remaining comparisons, but Aggregate still walks the rest of
            // the array.
            return ss.Aggregate(false, (prevResult, x) => prevResult || x.IsEqualTo(s1));
        }

        public static string ConvertToUniqueSafeName(this string name, HashSet<string> existingNames)
        {
            var safeName = name.ConvertToSafeName();
            var safeNameEnumerable = safeName;
            var counter = 0;
            // Appends an increasing suffix until the name is free: for "my name" with a set
            // holding "myname" and "myname_1", the loop tries "myname_1" and then returns
            // "myname_2".
            while (existingNames.Contains(safeNameEnumerable))
                safeNameEnumerable = $"{safeName}_{++counter}";

            // Records the chosen name in the caller's set, so later calls that use the same set
            // skip it.
            existingNames.Add(safeNameEnumerable);
            return safeNameEnumerable;
        }

        public static string ConvertToSafeName(this string name)
        {
            // Null throws; an empty string passes and yields an empty name.
            if (name == null)
            {
                throw new NorrorelException(
                    NorrorelExceptionCode.ToRefactor,
                    "cannot have an empty name");
            }

            // Drops every character outside ValidNameChars rather than replacing it, so "a-b c!"
            // becomes "abc"; non-ASCII letters are dropped too.
            return new string(((IEnumerable<char>)name).Where(c => ValidNameChars.Contains(c)).ToArray());
        }

        public static bool IsValidXmlTag(this string code)
        {
            if (code == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Cannot have an empty Tag.");
            }

            // Single-character tags are rejected outright.
            if(code.Length == 1)
                return false;

            // Names that start with XML in any letter case are rejected, such as "xmlData" or
            // "XmlNode".
            if (code.Length >= 3 && code.Substring(0,3).ToUpper() == "XML")
                return false;

            if (code.Contains(" "))
                return false;

            // check for first character
            var firstCharacter = code.Substring(0, 1).ToUpper();
            // The first character must be a letter, so a tag that starts with a digit, '.', '-' or
            // '_' fails here.
            if (firstCharacter == "_" || !char.IsLetter(firstCharacter.ToCharArray()[0]))
                return false;

            // Every character may be a letter, a digit or one of XmlValidNameChars, and Unicode
            // letters and digits also pass; any other character, such as ':' or '/', fails the
            // tag.
            foreach (var character in code.ToCharArray())
            {
                if (!char.IsLetterOrDigit(character) && !XmlValidNameChars.Contains(character))
                    return false;
            }

            return true;
        }

        public static string RemoveUTF8Header(this string xml) //check if BOM is present
        {
            if (string.IsNullOrEmpty(xml))
                return xml;

            // Decoding the UTF-8 preamble bytes gives the byte order mark as a string, so the
            // check works on text that kept the mark after decoding.
            var bom = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());

            // Ordinal comparison is needed here, because a culture-aware StartsWith can treat the
            // mark as ignorable and match any string.
            if (xml.StartsWith(bom, StringComparison.Ordinal))
                xml = xml.Remove(0, bom.Length);
            return xml;
        }

        public static string Zip(this string s)
        {
            if (s == null)
                return null;
            // The UTF-8 bytes are gzip-compressed and then Base64-encoded, so the result is plain
            // text; Unzip(string) reverses each step.
            return Convert.ToBase64String(Zip(Encoding.UTF8.GetBytes(s)));
        }

        public static byte[] Zip(this byte[] bytesToEncode)
        {
            using var input = new MemoryStream(bytesToEncode);
            using var output = new MemoryStream();
            // The gzip stream is disposed in its own block before output is read, because disposal
            // writes the final compressed block and trailer; reading output earlier would give
            // incomplete data.
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                input.CopyTo(gzip);
            }
            return output.ToArray();
        }


        public static string Unzip(this string s)
        {
            if (s == null)
                return null;

            // Text that does not start with "H4" is returned as is, without attempting to decode
            // it as Base64.
            if (!s?.StartsWith("H4") ?? false)
                return s;

            try
            {
                var compressedBytes = Convert.FromBase64String(s);
                return Encoding.UTF8.GetString(Unzip(compressedBytes));
            }
            catch
            {
                // Any failure, whether the text is not valid Base64 or not valid gzip, returns the
                // input unchanged instead of throwing.
                return s;
            }
        }

        public static byte[] Unzip(this byte[]compressedBytes)
        {
            // Data whose first two bytes, read as one 16-bit value, differ from the gzip signature
            // value is returned unchanged, so callers can pass compressed and plain bytes alike.
            if (BitConverter.ToUInt16(compressedBytes, 0) != 35615)
            {
                // Not an gzip file skip
                return compressedBytes;
            }

            using var input = new MemoryStream(compressedBytes);
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            {
                gzip.CopyTo(output);
            }
            return output.ToArray();
        }

        public static int? ToNullableInt(this string s)
        {
            // Null, empty and non-numeric text, as well as values outside the int range, all give
            // null rather than throwing.
            if (int.TryParse(s, out var val))
            {
                return val;
            }

            return null;
        }

        /// <summary>
        /// Convert a string to a base type
        /// </summary>
        /// <param name="s">String to convert</param>
        /// <param name="t">Type to convert the string to</param>
        /// <returns>The string as the given type if conversion successful, else null</returns>
        public static object To(this string s, Type t)
        {
            try
            {
                // Uses the TypeDescriptor converter for t, so "42" with typeof(int) gives a boxed
                // 42; any exception, from finding the converter or from converting unparsable
                // text, yields null.
                return TypeDescriptor.GetConverter(t).ConvertFromString(s);
            }
            catch
            {
                return null;
            }
        }

        public static IList<int> ToIntList(this string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                // Null or blank input gives null, not an empty list.
                return null;
            }

            var result = new List<int>();
            // Items are parsed one by one and the first failure makes the whole result null: "1,
            // 2,3" gives [1,2,3] because int.TryParse accepts surrounding spaces, but "1,,3" gives
            // null because the empty item fails.
            foreach (var item in s.Split(','))
            {
                if (int.TryParse(item, out var value))
                {
                    result.Add(value);
                }
                else
                {
                    return null;
                }
            }

            return result;
        }

        /// Converts string with comma separated values to a list of enum values
        public static IList<T> ToEnumList<T>(this string s) where T : struct
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return null;
            }

            var result = new List<T>();
            foreach (var item in s.Split(','))
            {
                // Names match without regard to case, so "red,Blue" parses for an enum with Red
                // and Blue; Enum.TryParse also accepts numeric text, even for values T does not
                // define.
                if (Enum.TryParse(item, true, out T value))
                {
                    result.Add(value);
                }
                else
                {
                    return null;
                }
            }

            return result;
        }

        public static IList<long> ToInt64List(this string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return null;
            }

            var result = new List<long>();
            foreach (var item in s.Split(','))
            {
                // Same all-or-nothing rule as ToIntList, over the wider long range.
                if (Int64.TryParse(item, out Int64 value))
                {
                    result.Add(value);
                }
                else
                {
                    return null;
                }
            }

            return result;
        }


        public static bool IsNullOrEmpty(this string value)
        {
            return String.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !value.IsNullOrEmpty();
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return String.IsNullOrWhiteSpace(value);
        }

        public static bool IsNotNullOrWhiteSpace(this string value)
        {
            return !value.IsNullOrWhiteSpace();
        }

        public static string SeparatePascalCase(this string value)
        {
            Ensure.Argument.NotNullOrEmpty(value, nameof(value));
            // Puts a space before each ASCII capital and trims the leading space: "OrderLineItem"
            // becomes "Order Line Item", and "ABC" becomes "A B C".
            return Regex.Replace(value, "([A-Z])", " $1").Trim();
        }

        public static IEnumerable<string> SplitAndTrim(this string value, params char[] separators)
        {
            Ensure.Argument.NotNull(value, "source");
            // The input is trimmed, split with empty entries removed, and then each piece is
            // trimmed; a piece made only of spaces is not empty at split time, so "a, ,b" yields
            // "a", "" and "b".
            return value.Trim().Split(separators, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());
        }

        public static IEnumerable<string> TrimAll(this string[] values)
        {
            return values.Select(s => s.Trim());
        }

        public static string WithoutEmptyLines(this string value)
        {
            // In multiline mode, removes each run of whitespace-only lines together with the line
            // breaks after it, then trims both ends; lines that contain text keep their own
            // indentation.
            return Regex.Replace(value, @"^\s+$[\r\n]*", "", RegexOptions.Multiline).Trim();
        }

        public static bool Contains(this string source, string input, StringComparison comparison)
        {
            // An empty input counts as contained, because IndexOf finds it at position 0.
            return source.IndexOf(input, comparison) >= 0;
        }

        public static string Limit(this string source, int maxLength, string suffix = null)
        {
            // The suffix length is taken from the budget first, so the result including the suffix
            // fits maxLength: "Hello world" with maxLength 8 and "..." is cut to 5 characters and
            // returns "Hello...".
            if (suffix.IsNotNullOrEmpty())
                maxLength -= suffix.Length;

            if (source.Length <= maxLength)
                return source;
            
            // Trim runs after cutting, so a cut that ends in spaces returns fewer characters;
            // input that already fits gets no suffix.
            return source.Substring(0, maxLength).Trim() + (suffix ?? string.Empty);
        }

        /// <summary>
        /// Removes accent from the text
        /// </summary>
        /// <param name="value"></param> the value, user wants to remove accents from
        /// <returns></returns> returns a non accented text
        private static string RemoveAccent(string value)
        {
            byte[] tempBytes = Encoding.GetEncoding("Cyrillic").GetBytes(value);
            return Encoding.ASCII.GetString(tempBytes);
        }

        /// <summary>
        /// Format a string with json format unwraped
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FormatJson(this string str)
        {
            // Single pass over the input: indent is the current nesting depth and quoted tracks
            // whether the scan is inside a string literal, so brackets, commas and colons within
            // strings are copied without any layout.
            var indent = 0;
            var quoted = false;
            var sb = new StringBuilder();
            for (var i = 0; i < str.Length; i++)
            {
                var chr = str[i];
                switch (chr)
                {
                    case '{':
                    case '[':
                        sb.Append(chr);
                        if (!quoted)
                        {
                            sb.AppendLine();
                            // An opening bracket ends its line, and the next line is indented four
                            // spaces per nesting level.
                            Enumerable.Range(0, ++indent).ForEach(item => sb.Append("    "));
                        }
                        break;
                    case '}':
                    case ']':
                        if (!quoted)
                        {
                            sb.AppendLine();
                            // A closing bracket first lowers the depth and then starts a fresh
                            // line at the outer level.
                            Enumerable.Range(0, --indent).ForEach(item => sb.Append("    "));
                        }
                        sb.Append(chr);
                        break;
                    case '"':
                        sb.Append(chr);
                        var escaped = false;
                        var index = i;
                        // Counts the backslashes just before the quote: an odd count marks the
                        // quote as escaped, so it does not toggle quoted; \" stays inside the
                        // string while \\" ends it.
                        while (index > 0 && str[--index] == '\\')
                            escaped = !escaped;
                        if (!escaped)
                            quoted = !quoted;
                        break;
                    case ',':
                        sb.Append(chr);
                        if (!quoted)
                        {
                            sb.AppendLine();
                            Enumerable.Range(0, indent).ForEach(item => sb.Append("    "));
                        }
                        break;
                    case ':':
                        sb.Append(chr);
                        if (!quoted)
                            sb.Append(" ");
                        break;
                    default:
                        // Existing whitespace is copied as is, so input that is already formatted
                        // gains extra spacing rather than being normalised.
                        sb.Append(chr);
                        break;
                }
            }

            return sb.ToString();
        }


        public static string DescriptionOrNoDescription(this string description)
        {
            // Null or empty descriptions fall back to the translated no-description token.
            return !string.IsNullOrEmpty(description)
                       ? description
                       : NorrorelTranslateToken.NoDescription.TokenTranslatedValue;
        }

        public static string DescriptionOrNoDescriptionWithoutWhiteSpaces(this string description)
        {
            // Null passes through as null, empty or whitespace-only text becomes the translated
            // no-description token, and any other text is returned as is.
            return (description != null && string.IsNullOrWhiteSpace(description))
                       ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue
                       : description;
        }

        public static string CalculateMD5Hash(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            // Null or empty input has already returned null; the text is encoded as ASCII, so any
            // non-ASCII character becomes '?' before hashing.
            var inputBytes = Encoding.ASCII.GetBytes(s);
            byte[] hash;
            using (var md5 = MD5.Create())
            {
                hash = md5.ComputeHash(inputBytes);
            }

            var sb = new StringBuilder();
            for (var i = 0; i < hash.Length; i++)
            {
                // Each byte becomes two uppercase hex digits, giving a 32-character string for the
                // 16-byte MD5 digest.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static string NormalizeUserName(this string str)
        {
            // Culture-invariant lowering gives the same result under every current culture.
            return str.ToLowerInvariant();
        }

        public static string NormalizeCode(this string str)
        {
            return NormalizeDomainKeyForIgnoreCaseComparison(str).ToUpperInvariant();
        }

        public static string NormalizeDomainKey(this string str)
        {
            return NormalizeDomainKeyForIgnoreCaseComparison(str).ToUpperInvariant();
        }

        public static string NormalizeDomainKeyForIgnoreCaseComparison(this string str)
        {
            return str?.Replace('ı', 'i').Replace('İ', 'i');
        }

        public static string RemoveWhiteSpace(this string str)
        {
            // Removes newlines, carriage returns, backspace characters, tabs and spaces wherever
            // they occur; Trim then removes only other whitespace at the ends, such as
            // non-breaking spaces.
            return str?.Replace("\n", "").
                Replace("\r", "").
                Replace("\b", "").
                Replace("\t", "").
                Replace(" ", "").
                Trim();
        }

        public static string ConvertToXmlNodeName(this string str)
        {
            var nodeName = new StringBuilder();
            // Walks the input, turning '.' and '(' into '_', dropping spaces and ')', and
            // upper-casing a lowercase ASCII letter that follows '.', '(' or a space:
            // "Order.lineItem (net)" becomes "Order_LineItem_Net".
            for (var i = 0; i < str.Length; i++)
            {
                if (str[i] == '.' || str[i] == '(')
                {
                    nodeName.Append('_');
                    HandleNextCharacter(nodeName, ref i, str);
                }
                else if (str[i] == ' ')
                {
                    HandleNextCharacter(nodeName, ref i, str);
                }
                else if (str[i] != ')')
                {
                    nodeName.Append(str[i]);
                }
            }

            return nodeName.ToString();
        }

        /// <summary>
        /// If the next character is lowercase, make it uppercase and skip it
        /// </summary>
        private static void HandleNextCharacter(StringBuilder nodeName, ref int itr, string str)
        {
            // Only ASCII a–z counts as lowercase; on a match the index moves past that letter, so
            // the caller's loop does not append it a second time.
            if (itr + 1 < str.Length && str[itr + 1] >= 'a' && str[itr + 1] <= 'z')
            {
                itr++;
                nodeName.Append(str[itr].ToString().ToUpper());
            }
        }
        /// <summary>
        /// Gets list of sub strings of the input string specified.
        /// </summary>
        /// <param name="input">string input to fetch the sub strings from</param>
        /// <param name="start">Start string Match</param>
        /// <param name="end">End string to match</param>
        /// <returns>list of sub strings</returns>
        public static IEnumerable<string> GetMatchedSubStrings(this string input,
          string start, string end)
        {
            // Start and end are escaped, so they match literally, and the lazy group takes the
            // shortest text between each pair without overlap: "[a] and [b]" with "[" and "]"
            // gives "a" and "b". The dot does not cross line breaks, and the search runs only when
            // the result is enumerated.
            var r = new Regex(Regex.Escape(start) + "(.*?)" +
                      Regex.Escape(end));
            var matches = r.Matches(input);
            foreach (Match match in matches)
                yield return match.Groups[1].Value;
        }

        public static bool ContainsAny(this string @this, char[] chars)
        {
            return @this.IndexOfAny(chars) >= 0;
        }

        public static string AddIndent(this string @this, string indent)
        {
            // Prefixes the first line and re-inserts the indent after every \n or \r\n: "a\r\nb"
            // with "  " gives "  a\r\n  b"; a trailing line break leaves the indent at the very
            // end.
            return indent + Regex.Replace(@this, @"\r?\n", m => m.Groups[0] + indent);
        }

        public static string SurroundWithCharacters(this string input, string startCharacter, string endCharacter)
        {
            return startCharacter + input + endCharacter;
        }

        public static string GetLast(this string input, int amountOfCharacters)
        {
            // When the requested count reaches the length, the whole string is returned instead of
            // throwing.
            if (amountOfCharacters >= input.Length)
                return input;
            return input.Substring(input.Length - amountOfCharacters);
        }

        public static string Truncate(this string value, int maxLength)
        {
            // Null and strings no longer than maxLength are returned unchanged.
            return !(value?.Length > maxLength) ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Capitalizes each word if HasNounCapitalization is set, else just lower case
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToLowerWithUiLanguageCapitalization(this string input)
        {
            // A missing current UI language counts as having no noun capitalization, so the input
            // is simply lowercased invariantly.
            var hasNounCapitalization = NorrorelTranslateToken.CurrentUiLanguage?.HasNounCapitalization;
            if (string.IsNullOrWhiteSpace(input))
                return input;
            if (!hasNounCapitalization.GetValueOrDefault())
                return input.ToLowerInvariant();

            // Splits on single spaces, so runs of spaces survive as empty entries and are rejoined
            // unchanged; "hello WORLD" becomes "Hello World". ToUpper and ToLower here follow the
            // current culture.
            var words = input.Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                var s = words[i];
                if (!String.IsNullOrEmpty(s))
                {
                    // Capitalize first letter, and lower case remaining characters
                    words[i] = System.Char.ToUpper(s[0]) + s.Substring(1).ToLower();
                }
            }

            return string.Join(" ", words);
        }

        /// <summary>
        /// Surrounds the given string with zero width space entities.
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string SurroundWithZws(this string html)
        {
            return string.Concat(zws, html, zws);
        }

        public static string RemoveZws(this string structuredXml)
        {
            return structuredXml?.Replace(zws, string.Empty);
        }

        public static string SurroundWithExtractedStyleSpan(this string styleString, string textToWrap)
        {
            // Without a style or without text to wrap, the text comes back unwrapped.
            if (string.IsNullOrWhiteSpace(styleString) || string.IsNullOrWhiteSpace(textToWrap))
                return textToWrap;

            // Extract styling directives with a case-insensitive regex.
            var fontFamilyMatch = Regex.Match(styleString, @"font-family\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
            // Only the first declaration of each property is used, and its value ends at the next
            // semicolon.
            var fontFamily = fontFamilyMatch.Success ? fontFamilyMatch.Groups[1].Value.Trim() : null;

            var fontSizeMatch = Regex.Match(styleString, @"font-size\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
            var fontSize = fontSizeMatch.Success ? fontSizeMatch.Groups[1].Value.Trim() : null;

            // The lookbehind keeps names such as background-color from being read as color.
            var colorMatch = Regex.Match(styleString, @"(?<![\w-])color\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
            var color = colorMatch.Success ? colorMatch.Groups[1].Value.Trim() : null;

            var fontWeightMatch = Regex.Match(styleString, @"font-weight\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
            // Bold and italic need the exact words bold and italic, so a numeric weight such as
            // 700 is not treated as bold; underline only needs the word somewhere in the
            // text-decoration value.
            var isBold = fontWeightMatch.Success && fontWeightMatch.Groups[1].Value.Trim().Equals("bold", StringComparison.OrdinalIgnoreCase);

            var fontStyleMatch = Regex.Match(styleString, @"font-style\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
            var isItalic = fontStyleMatch.Success && fontStyleMatch.Groups[1].Value.Trim().Equals("italic", StringComparison.OrdinalIgnoreCase);

            var textDecorationMatch = Regex.Match(styleString, @"text-decoration\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
            var isUnderline = textDecorationMatch.Success && textDecorationMatch.Groups[1].Value.Trim().Contains("underline", StringComparison.OrdinalIgnoreCase);

            // Build a new inline style with inherited styles.
            var newStyleSb = new List<string>();
            // Double quotes in the font family become single quotes, because the value is placed
            // inside a double-quoted style attribute.
            if (!string.IsNullOrEmpty(fontFamily))
                newStyleSb.Add("font-family:" + fontFamily.Replace("\"", "'"));
            // We only copy inherited styles; font-weight and font-style are applied via tags below.
            if (!string.IsNullOrEmpty(fontSize))
                newStyleSb.Add("font-size:" + fontSize);
            if (!string.IsNullOrEmpty(color))
                newStyleSb.Add("color:" + color);

            // Create attributes and a mutable inner text variable.
            var inlineStyleAttribute = newStyleSb.Count > 0 ? " style=\"" + string.Join(";", newStyleSb) + "\"" : string.Empty;
            string innerText = textToWrap;

            // Apply formatting tags in nesting order.
            if (isBold)
                innerText = "<b>" + innerText + "</b>";
            // Tags wrap outward in the order bold, italic, underline, so all three together give
            // <u><i><b>text</b></i></u>.
            if (isItalic)
                innerText = "<i>" + innerText + "</i>";
            if (isUnderline)
                innerText = "<u>" + innerText + "</u>";

            // Style "color:red;font-weight:bold" with text "Hi" gives <span
            // style="color:red"><b>Hi</b></span>; when no property is copied, the span has no
            // style attribute.
            return $"<span{inlineStyleAttribute}>{innerText}</span>";
        }

        /// <summary>
        /// When we want to fetch a substring if the string is (way) too short
        /// </summary>
        public static string TryGetSubstring(this string input,
            int startIndex,
            int length)
        {
            // Returns an empty string when the range would run past the end: "abc" from 1 for 5
            // gives "" instead of throwing.
            if (input.Length < startIndex + length)
                return string.Empty;
            return input.Substring(startIndex, length);
        }

        /// <summary>
        /// Obfuscates an email address, leaving the first two and the last character of each part visible,
        /// and replacing every middle character with an asterisk.
        /// For example "johndoe@example.com" becomes "jo***e@ex***m".
        /// </summary>
        public static string ObfuscateEmail(this string email)
        {
            // Null becomes an empty string; empty or whitespace-only text is returned unchanged.
            if (string.IsNullOrWhiteSpace(email))
                return email ?? string.Empty;

            int atIndex = email.IndexOf('@');
            // Without an '@', or with it first or last, the address is returned unchanged;
            // otherwise the split happens at the first '@'.
            if (atIndex <= 0 || atIndex == email.Length - 1)
                return email;

            var localPart = email.Substring(0, atIndex);
            var domainPart = email.Substring(atIndex + 1);
            return ObfuscatePart(localPart) + "@" + ObfuscatePart(domainPart);
        }

        private static string ObfuscatePart(string part)
        {
            if (part.Length < 3)
                return part;

            // part was at least 3 characters so safe then to show 2 at start plus the last one
            return $"{part.Substring(0, 2)}***{part[part.Length - 1]}";
        }

        /// <summary>
        /// Obfuscates all valid email addresses within a text, leaving the original
        /// spacing and formatting intact. For instance, an input like
        /// "Email to johndoe@example.com and jane.doe@example.org please"
        /// will produce:
        /// "Email to jo***e@ex***m and ja***e@ex***g please"
        /// </summary>
        public static string ObfuscateEmailsInText(this string text)
        {
            // Null becomes an empty string, and empty text is returned as is.
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;

            return EmailPattern.Replace(text, match => ObfuscateEmail(match.Value));
        }
    }
}
