/*
 * Makes a worksheet name from any title: a title over 31 characters keeps only its first 31, then
 * each of : \ / ? * [ ] and apostrophe becomes '_', so only truncation changes the length.
 */
using Norrorel.Framework.Reporting;
using DevExpress.XtraRichEdit.API.Native;
using System.Runtime;
using System.Text;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
	public static class NorrorelSpreadSheetHelper
	{
		internal static string CreateValidWorksheetName(string name)
		{
			StringBuilder builder;
			// A null name throws here.
			if (name.Length <= 31)
			{
				builder = new StringBuilder(name);
			}
			else
			{
				builder = new StringBuilder(name, 0, 31, 31);
			}
			for (int i = 0; i < builder.Length; i++)
			{
				if (builder[i] == ':' || builder[i] == '\\' || builder[i] == '/' || builder[i] == '?' || builder[i] == '*' || builder[i] == '[' || builder[i] == ']')
				{
					builder[i] = '_';
				}
				else if (builder[i] == '\'')
				{
					// Apostrophes become '_' characters; they are not removed, so the length
					// stays the same.
					builder[i] = '_';
				}
			}
			return builder.ToString();
		}
	}
}
