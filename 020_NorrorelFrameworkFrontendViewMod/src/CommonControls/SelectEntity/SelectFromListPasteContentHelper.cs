/*
 * Selects entries of a selection list whose codes appear in pasted tab-separated text, marks each
 * match as selected and returns the matched ids. When the text has several columns, the column
 * whose header cell equals the translated code field name is used; when it has one column, that
 * column is read directly.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity
{
	internal static class SelectFromListPasteContentHelper
	{
		public static List<int> SelectFromPastedClipboard<T>(string pasteContent, IEnumerable<SelectionValue<T>> selectionValues, IDialogProvider dialogProvider, ViewModelBase ownerViewModel, NorrorelDomainType norrorelDomainType) where T : class, IHasDisplayValue
		{
			string[,] array = pasteContent.ConvertToMatrix('\t');
			// A null matrix returns no selection, and so does content with only a single row.
			if (array == null || array.GetUpperBound(0) == 0)
			{
				return [];
			}
			string tokenTranslatedValue = NorrorelTranslateToken.Field_Code.TokenTranslatedValue;
			int num = 0;
			if (array.GetLength(1) > 1)
			{
				int? num2 = null;
				// Header matching ignores case and trailing whitespace; if several columns match,
				// the last one wins.
				for (int i = 0; i < array.GetLength(1); i++)
				{
					if (array[0, i]?.ToLowerInvariant().TrimEnd() == tokenTranslatedValue.ToLowerInvariant())
					{
						num2 = i;
					}
				}
				if (!num2.HasValue)
				{
					dialogProvider.ShowMessageBox(ownerViewModel, NorrorelTranslateToken.MsgBox_CannotPasteColumnHeaderNotFound.WithParams(tokenTranslatedValue), NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(norrorelDomainType.TranslateTokenPlural));
					return [];
				}
				num = num2.Value;
			}
			HashSet<string> copiedCodes = new HashSet<string>();
			// Every row is collected, row 0 included, lowercased and trimmed at the end.
			for (int j = 0; j < array.GetLength(0); j++)
			{
				copiedCodes.Add(array[j, num]?.ToLowerInvariant()?.TrimEnd());
			}
			// Code lookup prefers IHasCode, then falls back to a Code property read by reflection
			// (a non-string value gives null), and otherwise yields an empty string.
			Func<T, string> getCode = null;
			if (typeof(T).Is<IHasCode>())
			{
				getCode = (T o) => ((IHasCode)o).Code;
			}
			else
			{
				System.Reflection.PropertyInfo prop = typeof(T).GetProperty("Code");
				if (prop != null)
				{
					getCode = (T o) => prop.GetValue(o, null) as string;
				}
				else
				{
					getCode = (T _) => string.Empty;
				}
			}
			List<int> list = new List<int>();
			foreach (SelectionValue<T> selectionValue in selectionValues)
			{
				// Blocked values are skipped even when their code matches.
				if (selectionValue.IsSelectionNotBlocked && copiedCodes.Contains(getCode(selectionValue.Value)?.ToLowerInvariant()))
				{
					selectionValue.IsSelected = true;
					list.Add(selectionValue.Id);
				}
			}
			return list;
		}
	}
}
