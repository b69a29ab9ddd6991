/*
 * Extension methods on IDataReader that read a column by position. They test for a database null
 * before calling the typed getter and return null, or a fallback for booleans, in that case.
 * GetCode, GetFormattedText and GetPlainText also reshape the text, and GetBinaryData copies a
 * blob into a new array.
 */
using System.Data;
using Norrorel.Framework.Helpers;

namespace Bestmix.Domain.DataMigration.Helpers
{
	public static class SqlDataReaderHelper
	{
		public static double? GetDoubleWithNullCheck(this IDataReader reader, int index)
		{
			return reader.IsDBNull(index) ? null : reader.GetDouble(index);
		}

		public static long? GetLongWithNullCheck(this IDataReader reader, int index)
		{
			return reader.IsDBNull(index) ? null : reader.GetInt64(index);
		}

		public static int? GetIntWithNullCheck(this IDataReader reader, int index)
		{
			return reader.IsDBNull(index) ? null : reader.GetInt32(index);
		}

		public static short? GetShortWithNullCheck(this IDataReader reader, int index)
		{
			return reader.IsDBNull(index) ? null : reader.GetInt16(index);
		}

		public static byte? GetByteWithNullCheck(this IDataReader reader, int index)
		{
			return reader.IsDBNull(index) ? null : reader.GetByte(index);
		}

		public static DateTime? GetDateTimeWithNullCheck(this IDataReader reader, int index)
		{
			return reader.IsDBNull(index) ? null : reader.GetDateTime(index);
		}

		public static bool GetBooleanWithNullCheck(this IDataReader reader, int index, bool fallback = false)
		{
			return reader.IsDBNull(index) ? fallback : reader.GetBoolean(index);
		}

		public static string GetStringWithNullCheck(this IDataReader reader, int index)
		{
			return reader.IsDBNull(index) ? null : reader.GetString(index);
		}

		public static object GetValueWithNullCheck(this IDataReader reader, int index)
		{

			return reader.IsDBNull(index) ? null : reader[index];
		}

		public static string GetCode(this IDataReader reader, int index)
		{
			if (reader.IsDBNull(index))
			{
				return null;
			}
			// Each double quote becomes two single quotes and trailing spaces are dropped, so A"B
			// followed by two spaces comes back as A''B.
			return reader.GetString(index).Replace("\"", "''").TrimEnd();
		}

		public static string GetFormattedText(this IDataReader reader, int index)
		{
			if (reader.IsDBNull(index))
			{
				return null;
			}

			var text = reader.GetString(index);

			// Only text that starts with the RTF header is converted; any other text is returned
			// exactly as read.
			if (text.StartsWith("{\\rtf1"))
			{
				text = HtmlHelper.GetHtmlFromRtf(text);
			}

			return text;
		}

		public static string GetPlainText(this IDataReader reader, int index)
		{
			if (reader.IsDBNull(index))
			{
				return null;
			}

			var text = reader.GetString(index);

			// Same RTF test as GetFormattedText, but the result is plain text instead of HTML.
			if (text.StartsWith("{\\rtf1"))
			{
				text = HtmlHelper.GetTextFromRtf(text);
			}

			return text;
		}

		public static byte[]? GetBinaryData(this IDataReader reader, int index)
		{
			if (reader.IsDBNull(index))
			{
				return null;
			}

			// Passing a null buffer makes GetBytes return the field length, which sizes the array
			// before the second call copies the bytes into it.
			var length = Convert.ToInt32(reader.GetBytes(index, 0, null, 0, 0));
			var buffer = new byte[length];
			reader.GetBytes(index, 0, buffer, 0, length);
			return buffer;
		}
	}
}
