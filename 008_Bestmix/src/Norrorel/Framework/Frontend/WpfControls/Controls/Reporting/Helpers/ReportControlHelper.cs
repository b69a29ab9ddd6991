/*
 * Extension and static helpers for building DevExpress report tables from domain objects. Cell and
 * row builders give every table the same borders, padding, fixed-height trimming and alternating
 * row colours. Value readers resolve a report property name to the real field through the class
 * metadata before reading it. GetReportData walks bracketed binding paths such as "[A].[B]" to
 * reach nested collections, then flattens two nested levels into ReportTableRow objects for the
 * table reports. The remaining helpers validate bindings by appending message rows, convert page
 * space between report units, and do the step arithmetic for repeated column tables.
 */
using DevExpress.Drawing;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Reporting.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Reports.Table;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.XtraReports.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Globalization;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Drawing;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers
{
    public static class ReportControlHelper
    {
        /// <summary>
        /// Single-colour shortcut: the same colour goes to both colour parameters with row index 0,
        /// so the alternating-colour logic has nothing to switch between.
        /// </summary>
        public static void AddHeaderCell(this XRTableRow datarow, string text, int width, int? height, Color headerBackgroundColor, System.Drawing.Font font,
                        TextAlignment textAlignment = TextAlignment.MiddleCenter, bool firstRow = true, bool firstColumn = true, bool showBorders = true, bool underlineHeader = false)
        {
            AddHeaderCell(datarow, text, width, height, 0, headerBackgroundColor, headerBackgroundColor, font, textAlignment, firstRow, firstColumn, showBorders, underlineHeader);
        }

        public static void AddHeaderCell(this XRTableRow datarow, string text, int width, int? height, int rowIndex, Color rowColor, Color alternateRowColor,
                        System.Drawing.Font font, TextAlignment textAlignment = TextAlignment.MiddleCenter, bool firstRow = true, bool firstColumn = true, 
                        bool showBorders = true, bool underlineHeader = false)
        {
            // Centred text gets no padding; any other alignment gets 5 units left and right. Word
            // wrap is on only when no fixed height is given.
            var headerCell = new XRTableCell
            {
                Text = text,
                Width = width,
                TextAlignment = textAlignment,
                Padding = textAlignment == TextAlignment.MiddleCenter ? new PaddingInfo(0, 0, 0, 0) : new PaddingInfo(5, 5, 0, 0),
                Borders = GetBorderSides(firstRow, firstColumn, showBorders, underlineHeader),
                WordWrap = height == null
            };
            // Even indices, including 0, take alternateRowColor and odd indices take rowColor. Row
            // 0 is therefore painted with the alternate colour.
            if (IsEven(rowIndex))
                headerCell.BackColor = alternateRowColor;
            else headerCell.BackColor = rowColor;

            // A fixed height turns the cell into a single clipped line: text is cut with an
            // ellipsis and the cell can neither grow nor shrink to fit it.
            if (height != null)
            {
                headerCell.Height = (int)height;
                headerCell.TextTrimming = DXStringTrimming.EllipsisCharacter;
                headerCell.CanShrink = false;
                headerCell.CanGrow = false;
            }

            if (font != null)
                headerCell.Font = font;

            datarow.Cells.Add(headerCell);
        }

        /// <summary>
        /// Every bordered cell draws its right and bottom edges. Only the first row adds the top
        /// edge and only the first column adds the left edge, so neighbouring cells never draw a
        /// shared line twice. For example, firstRow false and firstColumn true gives Right | Bottom
        /// | Left. Underline takes precedence over showBorders and yields only a bottom line.
        /// </summary>
        public static BorderSide GetBorderSides(bool firstRow, bool firstColumn, bool showBorders, bool underline)
        {
            if (underline)
                return BorderSide.Bottom;
            else
                if (!showBorders)
                    return BorderSide.None;
                else
                    if (firstRow && firstColumn)
                    return BorderSide.Right | BorderSide.Bottom | BorderSide.Left | BorderSide.Top;
                else
                    if (firstRow)
                    return BorderSide.Right | BorderSide.Bottom | BorderSide.Top;
                else
                    if (firstColumn)
                    return BorderSide.Right | BorderSide.Bottom | BorderSide.Left;
                else
                    return BorderSide.Right | BorderSide.Bottom;
        }

        /// <summary>
        /// Zero width returns without adding a cell, so callers can pass a spacer width of 0 to
        /// switch spacers off.
        /// </summary>
        public static void AddSpacerCell(this XRTableRow datarow, int width, int? height = null, bool underline = false)
        {
            // Don't add spacer cell when width is 0
            if (width == 0)
                return;

            var cell = new XRTableCell
            {
                Width = width,
                Borders = underline ? BorderSide.Bottom : BorderSide.None
            };
            // A given height pins the spacer to exactly that height. CheckHeaderRepeating uses
            // this to fill the rest of a page.
            if (height != null)
            {
                cell.Height = (int)height;
                cell.CanShrink = false;
                cell.CanGrow = false;
            }
            datarow.Cells.Add(cell);
        }

        /// <summary>
        /// Delegates to the full overload with bold false, so the given font is applied as is.
        /// </summary>
        public static void AddValueCell(this XRTableRow datarow, string? text, int width, int? height, int rowExtraWhiteSpace, int rowIndex, System.Drawing.Font font, Color rowColor, Color alternateRowColor
                                , bool firstRow = true, bool firstColumn = true, bool showBorders = true)
        {
            datarow.AddValueCell(text, width, height, rowExtraWhiteSpace, font, false, rowIndex, rowColor, alternateRowColor, firstRow, firstColumn, showBorders);
        }

        /// <summary>
        /// Delegates with a null font and bold false, so the cell keeps its default font.
        /// </summary>
        public static void AddValueCell(this XRTableRow datarow, string? text, int width, int? height, int rowExtraWhiteSpace, int rowIndex, Color rowColor, Color alternateRowColor
                                , bool firstRow = true, bool firstColumn = true, bool showBorders = true)
        {
            datarow.AddValueCell(text, width, height, rowExtraWhiteSpace, null, false, rowIndex, rowColor, alternateRowColor, firstRow, firstColumn, showBorders);
        }

        public static void AddValueCell(this XRTableRow datarow, string? text, int width, int? height, int rowExtraWhiteSpace, System.Drawing.Font? font, bool bold, int rowIndex, Color rowColor, Color alternateRowColor
                        , bool firstRow = true, bool firstColumn = true, bool showBorders = true)
        {
            // Values are right-aligned with 5 units of right padding. rowExtraWhiteSpace is split
            // over top and bottom by integer division: 5 gives 2 and 2, and 1 gives 0 and 0.
            var cell = new XRTableCell()
            {
                Text = text,
                Width = width,
                TextAlignment = TextAlignment.MiddleRight,
                Padding = new PaddingInfo(0, 5, rowExtraWhiteSpace / 2, rowExtraWhiteSpace / 2),
                Borders = GetBorderSides(firstRow, firstColumn, showBorders, false),
                WordWrap = height == null
            };

            // Bold builds a new font from the family and size of the given font, or from the
            // cell's current font when none is given. Any other style of the source font is
            // replaced by plain bold.
            if (bold)
            {
                if (font == null)
                    font = cell.Font;
                cell.Font = new System.Drawing.Font(font.FontFamily, font.Size, System.Drawing.FontStyle.Bold);
            }
            else if (font != null)
                cell.Font = font;

            if (IsEven(rowIndex))
                cell.BackColor = alternateRowColor;
            else cell.BackColor = rowColor;

            if (height != null)
            {
                cell.Height = (int)height;
                cell.TextTrimming = DXStringTrimming.EllipsisCharacter;
                cell.CanShrink = false;
                cell.CanGrow = false;
            }
            datarow.Cells.Add(cell);
        }

        /// <summary>
        /// A null number gives null text rather than an empty string, which leaves the cell empty.
        /// </summary>
        public static string? FormatNumber(double? number, int decimals)
        {
            return number == null ? null : FormatNumber((double)number, decimals);
        }

        public static string FormatNumber(double number, int decimals)
        {
            var ci = CultureInfo.CurrentCulture;
            // The precision is appended after a zero, so 2 decimals gives "N02". The standard "N"
            // format reads that as two decimal places with group separators in the current
            // culture. The value is rounded with the Round extension before formatting.
            var format = $"N0{decimals}";
            return number.Round(decimals).ToString(format, ci);
        }

        /// <summary>
        /// A single cell holding one space makes the row render as blank space of the requested
        /// height. CanGrow false and a 6-point font keep it from taking more height than given.
        /// </summary>
        public static void AddSpacerRow(this XRTableRowCollection Rows, int height)
        {
            // Create table row.
            XRTableRow spacerRow = new XRTableRow
            {
                Borders = BorderSide.None,
                Height = height,
                KeepTogether = false
            };
            spacerRow.CanGrow = false;
            spacerRow.Font = new DXFont(spacerRow.Font.Name, 6f);
            spacerRow.Cells.Add(new XRTableCell { Text = " " });
            Rows.Add(spacerRow);
        }

        public static double? ToDoubleOrNull(this object? row, string fieldName)
        {
            double? value = null;
            if (!string.IsNullOrEmpty(row.ToString(fieldName)))
                value = Convert.ToDouble(row.GetReportPropertyValue(fieldName).ToString());
            return value;
        }

        public static double? ToDouble(this object? row, string? fieldName)
        {
            if (fieldName == null)
                return null;

            double value = 0;
            if (!string.IsNullOrEmpty(row.ToString(fieldName)))
            {
                try
                {
                    value = Convert.ToDouble(row.GetReportPropertyValue(fieldName).ToString());
                }
                catch (Exception)
                {
                }
            }
            return value;
        }

        /// <summary>
        /// An empty or missing value reads as false. Other text must be a valid Boolean string, or
        /// Convert.ToBoolean throws.
        /// </summary>
        public static bool ToBoolean(this object? row, string fieldName)
        {
            if (!string.IsNullOrEmpty(row.ToString(fieldName)))
                return Convert.ToBoolean(row.GetReportPropertyValue(fieldName).ToString());
            else
                return false;
        }

        /// <summary>
        /// An empty or missing value reads as 0. Non-numeric text makes Convert.ToInt32 throw.
        /// </summary>
        public static int ToInt32(this object? row, string fieldName)
        {
            if (!string.IsNullOrEmpty(row.ToString(fieldName)))
                return Convert.ToInt32(row.GetReportPropertyValue(fieldName).ToString());
            else
                return 0;
        }

        /// <summary>
        /// Object.ToString takes no arguments, so calls like row.ToString(fieldName) resolve to
        /// this extension. They return the report value as text, or null when the name, the mapping
        /// or the value is missing.
        /// </summary>
        public static string? ToString(this object? row, string? fieldName, int languageId = 0)
        {
            if (fieldName == null)
                return null;

            return row.GetReportPropertyValue(fieldName, languageId)?.ToString();
        }

        /// <summary>
        /// The name passed in is a report property name, not a CLR property name. GetFieldName maps
        /// it to the real field through the row type's class info, and an unknown name gives null.
        /// </summary>
        public static object? GetReportPropertyValue(this object? row, string? reportProperty, int languageId = 0)
        {
            if (reportProperty == null)
                return null;

            string? fieldName = row.GetFieldName(reportProperty);

            if (fieldName == null)
                return null;

            // Doubles and language 0 return the raw value. Anything else is passed through
            // GetVisualValue for the given language, which is how language-dependent values get
            // their display text.
            if (languageId == 0 || row.GetPropertyValue(fieldName)?.GetType() == typeof(double))
                return row.GetPropertyValue(fieldName);
            else
                return row.GetPropertyValue(fieldName).GetVisualValue(languageId);
        }

        /// <summary>
        /// The row must be non-null here, because GetType is called on it after the null-forgiving
        /// operator.
        /// </summary>
        private static string? GetFieldName(this object? row, string reportProperty)
        {
            return row!.GetType().GetClassInfo()?.GetReportProperty(reportProperty)?.FieldName;
        }

        private static bool IsEven(this int value)
        {
            return value % 2 == 0;
        }

        /// <summary>
        /// The usable body height is the page height less the top and bottom margins and the page
        /// header and footer bands. It is then divided by the dpi factor to bring it into
        /// hundredths of an inch.
        /// </summary>
        public static int TotalAvailableVerticalSpace(this XtraReport report)
        {
            double dpiFactor = getDpiFactor(report);

            var pageHeaderBand = report.Bands.FirstOrDefault(x => x is PageHeaderBand);
            var pageFooterBand = report.Bands.FirstOrDefault(x => x is PageFooterBand);

            var maxAvailableVerticalSpace = report.PageHeight - report.Margins.Top - report.Margins.Bottom - GetBandHeight(pageHeaderBand) - GetBandHeight(pageFooterBand);

            // Converting to DevExpress report units
            return (int)(maxAvailableVerticalSpace / dpiFactor);
        }

        /// <summary>
        /// The top offset and the report header band are subtracted after conversion, using the
        /// same dpi factor as the total. Both terms are therefore in hundredths of an inch.
        /// </summary>
        public static int CurrentAvailableVerticalSpace(this XtraReport report, int top)
        {
            // Calculations are done with the 'Geometric Unit' unit type, while the final Page is expected to be built with 1/100 of an inch unit type. 
            // We need to converted the calculated result to this 1/100 of an inch type, by using the Report Unit (use ReportUnit property.)
            var reportHeaderBand = report.Bands.FirstOrDefault(x => x is ReportHeaderBand);

            // Converting to DevExpress report unit for Total
            var dpiFactor = getDpiFactor(report);

            // Return available vertical space
            return report.TotalAvailableVerticalSpace() - (int)((top + GetBandHeight(reportHeaderBand)) / dpiFactor);
        }

        public static int GetPageWidth(this XtraReport report, int Left)
        {
            // Calculations are done with the 'Geometric Unit' unit type, while the final Page is expected to be built with 1/100 of an inch unit type. 
            // We need to converted the calculated result to this 1/100 of an inch type, by using the Report Unit (use ReportUnit property.)

            // Converting from DevExpress report units to given report units
            var dpiFactor = getDpiFactor(report);

            // Both edges are divided by the factor separately before subtracting, then truncated.
            // With a factor of 2.54, a Right of 2540 and a Left of 254 give 1000 - 100 = 900.
            return (int)(report.Right / dpiFactor - Left / dpiFactor);
        }

        /// <summary>
        /// This is the ratio of the report unit's dpi to that of hundredths of an inch. A report
        /// already in hundredths gives 1, while a report whose unit has 254 dpi gives 2.54.
        /// Dividing by it converts report units to hundredths of an inch.
        /// </summary>
        private static double getDpiFactor(XtraReport report)
        {
            //converting to DevExpress report unit for Total
            return report.ReportUnit.ToDpi() / ReportUnit.HundredthsOfAnInch.ToDpi();
        }

        private static int GetBandHeight(Band? band)
        {
            // A missing band, or a band with no controls, counts as zero height whatever its
            // Height property says.
            if ((band?.Controls.Count ?? 0) == 0) return 0;

            return band!.Height;
        }

        /// <summary>
        /// A sheet prints only with its materials, its step values and a range from, till and step;
        /// without them one message row tells that the data binding is missing.
        /// </summary>
        public static bool ValidateData<T>(ReportFormulaComposition? materials, ValuesContainer<T>? stepValues, XRTableRowCollection rows, double? from, double? till, double? step) where T : StepValuesKey
        {
            if (materials != null && stepValues != null && from.HasValue && till.HasValue && step.HasValue)
                return true;

            // The message row has a single cell with the translated text, and false tells the
            // caller not to build the table.
            var row0 = new XRTableRow();
            row0.Cells.Add(new XRTableCell
            {
                Text = NorrorelTranslateToken.Report_DataBindingMissing.TokenTranslatedValue
            });
            rows.Add(row0);
            return false;
        }

        public static bool ValidateData(List<object>? reportDataTable, XRTableRowCollection rows, IEnumerable<TableFieldInfo> mandatoryFields, IEnumerable<TableFieldInfo> optionalFields, List<CalculatedField> calculatedFields)
        {
            // A null data table is the only case that produces the missing-binding message. An
            // empty list is accepted without checking any field.
            if (reportDataTable == null)
            {
                var row0 = new XRTableRow();
                row0.Cells.Add(new XRTableCell
                {
                    Text = NorrorelTranslateToken.Report_DataBindingMissing.TokenTranslatedValue
                });
                rows.Add(row0);
                return false;
            }

            if (!reportDataTable.Any())
                return true;

            // Check all mandatory fields
            var firstRow = reportDataTable.First();
            // Only the type of the first row is checked, on the assumption that every row has the
            // same type.
            var result = true;

            // The validation call sits to the left of "&& result", so each field is still checked,
            // and gets its own message row, after an earlier failure.
            mandatoryFields.ForEach(x => result = ValidateMandatoryField(rows, firstRow, x, calculatedFields) && result);
            optionalFields.ForEach(x => result = ValidateOptionalField(rows, firstRow, x, calculatedFields) && result);

            return result;
        }

        private static bool ValidateMandatoryField(XRTableRowCollection rows, object row, TableFieldInfo fieldInfo, List<CalculatedField> calculatedFields)
        {
            // Because && binds tighter than ||, a mandatory field fails when its name is blank. It
            // also fails when the name is neither a report property of the row type nor the
            // DisplayName of a calculated field.
            if (string.IsNullOrWhiteSpace(fieldInfo.FieldName)
               || row.GetType().GetClassInfo().GetReportProperty(fieldInfo.FieldName) == null && !calculatedFields.Any(x => x.DisplayName == fieldInfo.FieldName))
            {
                var row1 = new XRTableRow();
                row1.Cells.Add(new XRTableCell
                {
                    Text = string.Format(NorrorelTranslateToken.Report_InvalidMandatoryFields.TokenTranslatedValue, fieldInfo.FieldToken.TokenTranslatedValue, fieldInfo.FieldName)
                });
                rows.Add(row1);
                return false;
            }

            return true;
        }

        private static bool ValidateOptionalField(XRTableRowCollection rows, object row, TableFieldInfo fieldInfo, List<CalculatedField> calculatedFields)
        {
            // The optional rule is the mandatory rule without the blank case: an empty name
            // passes, and only a named field that cannot be resolved adds a message.
            if (!string.IsNullOrWhiteSpace(fieldInfo.FieldName)
               && row.GetType().GetClassInfo().GetReportProperty(fieldInfo.FieldName) == null && !calculatedFields.Any(x => x.DisplayName == fieldInfo.FieldName))
            {
                var row1 = new XRTableRow();
                row1.Cells.Add(new XRTableCell
                {
                    Text = string.Format(NorrorelTranslateToken.Report_InvalidOptionalFields.TokenTranslatedValue, fieldInfo.FieldToken, fieldInfo.FieldName)
                });
                rows.Add(row1);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when no text has the given id. Otherwise the description is resolved for
        /// the requested language.
        /// </summary>
        public static string? GetCaptionText<TText>(this IList<TText> texts, int? captionId, int languageId) where TText : ListObjects.IListObjectWithCodeDesc
        {
            var caption = texts.FirstOrDefault(x => x.Id == captionId);
            return caption?.Description.GetText(languageId);
        }

        /// <summary>
        /// Builds every bracketed binding path, such as "[A]" or "[A].[B]", that reaches a
        /// collection within two collection levels. Report designers can offer these as data
        /// tables.
        /// </summary>
        public static List<string>? CreateBindingExpressions(NorrorelReportDataSource ds)
        {
            if (ds == null)
                return null;

            var bindingExpressions = new List<string>();
            foreach (var item in ds.PropertyTypes)
            {
                var col = $"[{item.Key}]";

                // For a top-level collection, its element type is searched with secondLevel true,
                // and "[Key]" itself is added only when that element type holds a further
                // collection. For example, a key "[A]" whose elements have a collection property
                // "B" adds "[A].[B]" first and then "[A]".
                if (item.Value.Is<IEnumerable<object>>())
                {
                    var elementType = GetCollectionType(item.Value);
                    if (elementType != null)
                    {
                        var col1 = SearchForMatchingCollection(col, ds.ForDomainTypeName!, elementType, bindingExpressions, true);
                        if (col1)
                            bindingExpressions.Add(col);
                    }
                }
                else
                    SearchForMatchingCollection(col, ds.ForDomainTypeName!, item.Value, bindingExpressions);
            }
            return bindingExpressions;
        }

        /// <summary>
        /// For a generic type the first type argument is taken, so List&lt;X&gt; gives X. Otherwise
        /// the IEnumerable&lt;&gt; argument is looked up through GetGenericTypeArgumentFor, and
        /// null means no element type was found.
        /// </summary>
        public static Type? GetCollectionType(Type l)
        {
            Type? elementType;
            if (l.GetGenericArguments().Any())
                elementType = l.GetGenericArguments()[0];
            else
                elementType = l.GetGenericTypeArgumentFor(typeof(IEnumerable<>));

            return elementType;
        }

        /// <summary>
        /// Only report properties flagged as usable for rows or columns are walked. The return
        /// value tells whether t has at least one collection property with a known element type.
        /// </summary>
        private static bool SearchForMatchingCollection(string prefix, string forDomainTypeName, Type t, List<string> matches, bool secondLevel = false)
        {
            bool colFound = false;
            var cols = t.GetClassInfo()?.GetReportProperties(forDomainTypeName, ReportPropertyAttribute.ShowReportProperty.IsRow | ReportPropertyAttribute.ShowReportProperty.IsColumn | ReportPropertyAttribute.ShowReportProperty.IsRowOrColumn);
            if (cols.IsNullOrEmpty())
                return false;

            foreach (var propInfo in cols!)
            {
                var col = $"{prefix}.[{propInfo.ReportPropertyName}]";

                if (propInfo.FieldPropInfo.PropertyType.Is<IEnumerable<object>>())
                {
                    // MultiLanguageText is excluded here even though it passes the enumerable
                    // check, so it is never treated as a nested table.
                    if (propInfo.FieldPropInfo.PropertyType != typeof(MultiLanguageText))
                    {
                        var elementType = GetCollectionType(propInfo.FieldPropInfo.PropertyType);
                        if (elementType != null)
                        {
                            // At the second level a collection path is added directly. At the
                            // first level it is added only if its element type leads to another
                            // collection, which keeps the search at most two collection levels
                            // deep per path.
                            if (secondLevel || SearchForMatchingCollection(col, forDomainTypeName, elementType, matches, true))
                                matches.Add(col);

                            colFound = true;
                        }
                    }
                }
                else
                    SearchForMatchingCollection(col, forDomainTypeName, propInfo.FieldPropInfo.PropertyType, matches);
            }

            return colFound;
        }

        /// <summary>
        /// Resolves a path like "[A].[B]" against the first item of the data source. A null data
        /// source or empty path gives null, and a null value at the top gives an empty list.
        /// </summary>
        public static IEnumerable<object>? GetReportData(this NorrorelReportDataSource ds, string? bindingPath)
        {
            if (ds == null || bindingPath.IsNullOrEmpty())
                return null;

            var list = new List<object>();
            var dataChunks = bindingPath!.SplitDataTables();
            var masterBindingProperty = dataChunks[0];
            var propertyType = ds.PropertyTypes.Where(x => x.Key == masterBindingProperty);

            if (propertyType != null)
            {
                var d = ds.FirstOrDefault()?.GetValueForKey(masterBindingProperty);
                if (d != null)
                {
                    if (d is IEnumerable<object> dd)
                    {
                        // A single-part path returns the whole top-level collection. Longer paths
                        // continue from its first element only, so deeper collections are always
                        // read from the first parent.
                        if (dataChunks.Count() <= 1)
                            return dd;
                        else
                            return SearchForReportData(dd.FirstOrDefault(), dataChunks, 1);
                    }
                    else
                        return SearchForReportData(d, dataChunks, 1);
                }
            }

            return list;
        }

        /// <summary>
        /// Descends one path part per call starting at index. Reaching the end of the path, or a
        /// null parent, gives an empty list. A part that cannot be mapped to a field, or a null
        /// value, gives null. Only a collection at the last part is returned as data.
        /// </summary>
        private static IEnumerable<object>? SearchForReportData(object? parentObject, string[] bindingProperties, int index)
        {
            if (parentObject == null || index >= bindingProperties.Count())
                return new List<object>();

            var prop = bindingProperties[index];
            var fieldName = parentObject.GetType().GetClassInfo().GetReportProperty(prop)?.FieldName;
            if (fieldName != null)
            {
                var d = parentObject.GetPropertyValue(fieldName);
                if (d != null)
                {
                    // Collections met before the last part are entered through their first
                    // element. For "[A].[B].[C]", B is read from the first A and C from B or from
                    // B's first element.
                    if (d is IEnumerable<object> dd)
                    {
                        if (index == bindingProperties.Count() - 1)
                            return dd;
                        else
                            return SearchForReportData(dd.FirstOrDefault(), bindingProperties, ++index);
                    }
                    else
                        return SearchForReportData(d, bindingProperties, ++index);
                }
            }
            return null;
        }

        public static List<ReportTableRow> GetReportData(
                                        List<CalculatedField> calculatedFields,
                                        NorrorelReportDataSource norrorelReportDataSource, string rowDataTable, string columnDataTable, string valueDataTable,
                                        string rowField1, string rowField2, string rowField3, string rowField4, string rowField5, string rowField6,
                                        string rowSort, string rowFilter,
                                        string columnField1, string columnField2, string columnField3, string columnField4, string columnField5, string columnField6,
                                        string columnSort, string columnFilter,
                                        string valueA, string valueB,
                                        string totalField1A, string totalField2A, string totalField3A, string totalField1B, string totalField2B, string totalField3B,
                                        string rowTotalField, 
                                        string advancedRowFilter, string advancedColumnFilter, int languageId, int numberOfDecimals)
        {
            var list = new List<ReportTableRow>();

            // The row and column data tables could be at different levels, we need to determine the level 1 and level 2 tables
            var isRows = rowDataTable.Length <= columnDataTable.Length;
            var level1DataTable = isRows ? rowDataTable : columnDataTable;
            // When the value table is the outer table, values and totals are read from the level 1
            // item, not from the level 2 item.
            var onlyOneDataTable = level1DataTable == valueDataTable;
            var level1AdvancedFilter = isRows ? advancedRowFilter : advancedColumnFilter;
            var level2AdvancedFilter = isRows ? advancedColumnFilter : advancedRowFilter;

            // Get the level 1 data table, the data table that contains both the level 2 data table and the value data table
            var level1Data = GetReportData(norrorelReportDataSource, level1DataTable) ?? new List<object>();

            // Create lambda expression for given advanced level 1 filter
            Delegate? level1ExpressionFilter = GetExpression(level1AdvancedFilter, level1Data);

            // A null from GetReportData was replaced by an empty list above, so this loop simply
            // produces no rows in that case.
            foreach (var lvl1Data in level1Data!)
            {
                // Apply the level 1 advanced filter
                if (!level1AdvancedFilter.IsNullOrEmpty())
                {
                    // Apply the lambda expression
                    var applyLevel1Filter = (bool)level1ExpressionFilter!.DynamicInvoke(lvl1Data);
                    if (!applyLevel1Filter)
                        continue; // go to the next level 1 data
                }

                // Get the lvl1 data
                var rf1 = GetFieldValue(calculatedFields, isRows, rowField1, columnField1, rowDataTable, columnDataTable, lvl1Data, languageId, numberOfDecimals).Item1;
                var rf2 = GetFieldValue(calculatedFields, isRows, rowField2, columnField2, rowDataTable, columnDataTable, lvl1Data, languageId, numberOfDecimals).Item1;
                var rf3 = GetFieldValue(calculatedFields, isRows, rowField3, columnField3, rowDataTable, columnDataTable, lvl1Data, languageId, numberOfDecimals).Item1;
                var rf4 = GetFieldValue(calculatedFields, isRows, rowField4, columnField4, rowDataTable, columnDataTable, lvl1Data, languageId, numberOfDecimals).Item1;
                var rf5 = GetFieldValue(calculatedFields, isRows, rowField5, columnField5, rowDataTable, columnDataTable, lvl1Data, languageId, numberOfDecimals).Item1;
                var rf6 = GetFieldValue(calculatedFields, isRows, rowField6, columnField6, rowDataTable, columnDataTable, lvl1Data, languageId, numberOfDecimals).Item1;
                var rs = GetFieldValue(calculatedFields, isRows, rowSort, columnSort, rowDataTable, columnDataTable, lvl1Data, languageId, numberOfDecimals).Item1;
                // Sort values are read twice: Item1 is the display text and Item2 is the raw
                // double, used for numeric sorting when the value is a number.
                var rsn = GetFieldValue(calculatedFields, isRows, rowSort, columnSort, rowDataTable, columnDataTable, lvl1Data, languageId, numberOfDecimals).Item2;
                var rf = GetFieldValue(calculatedFields, isRows, rowFilter, columnFilter, rowDataTable, columnDataTable, lvl1Data, languageId, numberOfDecimals).Item1;
                var id = GetRowId(lvl1Data);
                // The level 2 collection is the last part of the level 2 table's path read from
                // each level 1 item. For "[A].[B]" that is property B. A level 1 item where it is
                // not a collection contributes no rows.
                var columnTotalColumnName = (isRows ? columnDataTable : rowDataTable).SplitDataTables().LastOrDefault();
                var columnRow = GetReportPropertyValue(lvl1Data, columnTotalColumnName!);

                if (columnRow is IEnumerable<object> level2Data)
                {
                    // Create lambda expression for given advanced level 2 filter
                    Delegate? level2ExpressionFilter = GetExpression(level2AdvancedFilter, level2Data);

                    foreach (var lvl2Data in level2Data)
                    {
                        // Apply the level 2 advanced filter
                        if (!level2AdvancedFilter.IsNullOrEmpty())
                        {
                            // Apply the lambda expression
                            var applyLevel2Filter = (bool)level2ExpressionFilter!.DynamicInvoke(lvl2Data);
                            if (!applyLevel2Filter)
                                continue; // go to the next level 2 data
                        }

                        // Set the lvl 2 data
                        var cf1 = GetFieldValue(calculatedFields, isRows, columnField1, rowField1, columnDataTable, rowDataTable, lvl2Data, languageId, numberOfDecimals).Item1;
                        var cf2 = GetFieldValue(calculatedFields, isRows, columnField2, rowField2, columnDataTable, rowDataTable, lvl2Data, languageId, numberOfDecimals).Item1;
                        var cf3 = GetFieldValue(calculatedFields, isRows, columnField3, rowField3, columnDataTable, rowDataTable, lvl2Data, languageId, numberOfDecimals).Item1;
                        var cf4 = GetFieldValue(calculatedFields, isRows, columnField4, rowField4, columnDataTable, rowDataTable, lvl2Data, languageId, numberOfDecimals).Item1;
                        var cf5 = GetFieldValue(calculatedFields, isRows, columnField5, rowField5, columnDataTable, rowDataTable, lvl2Data, languageId, numberOfDecimals).Item1;
                        var cf6 = GetFieldValue(calculatedFields, isRows, columnField6, rowField6, columnDataTable, rowDataTable, lvl2Data, languageId, numberOfDecimals).Item1;
                        var cs = GetFieldValue(calculatedFields, isRows, columnSort, rowSort, columnDataTable, rowDataTable, lvl2Data, languageId, numberOfDecimals).Item1;
                        var csn = GetFieldValue(calculatedFields, isRows, columnSort, rowSort, columnDataTable, rowDataTable, lvl2Data, languageId, numberOfDecimals).Item2;
                        var cf = GetFieldValue(calculatedFields, isRows, columnFilter, rowFilter, columnDataTable, rowDataTable, lvl2Data, languageId, numberOfDecimals).Item1;
                        var id1 = GetRowId(lvl2Data);

                        // Only possible when one of the two group fields is data table 1.
                        var valueData = onlyOneDataTable ? lvl1Data : lvl2Data;

                        // Add row to the list
                        var row = new ReportTableRow()
                        {
                            RowField1 = isRows ? rf1 : cf1,
                            RowField2 = isRows ? rf2 : cf2,
                            RowField3 = isRows ? rf3 : cf3,
                            RowField4 = isRows ? rf4 : cf4,
                            RowField5 = isRows ? rf5 : cf5,
                            RowField6 = isRows ? rf6 : cf6,
                            RowSort = isRows ? rs : cs,
                            RowSortNumerical = isRows ? rsn : csn,
                            RowFilter = isRows ? rf : cf,
                            RowId = isRows ? id : id1,
                            ColumnField1 = isRows ? cf1 : rf1,
                            ColumnField2 = isRows ? cf2 : rf2,
                            ColumnField3 = isRows ? cf3 : rf3,
                            ColumnField4 = isRows ? cf4 : rf4,
                            ColumnField5 = isRows ? cf5 : rf5,
                            ColumnField6 = isRows ? cf6 : rf6,
                            ColumnSort = isRows ? cs : rs,
                            ColumnSortNumerical = isRows ? csn : rsn,
                            ColumnFilter = isRows ? cf : rf,
                            ColumnId = isRows ? id1 : id,
                            ValueA = GetCalculatedOrReportValue(calculatedFields, valueDataTable, valueA, lvl2Data, valueData, languageId),
                            ValueB = GetCalculatedOrReportValue(calculatedFields, valueDataTable, valueB, lvl2Data, valueData, languageId),
                            Total1A = valueData.ToDouble(totalField1A),
                            Total2A = valueData.ToDouble(totalField2A),
                            Total3A = valueData.ToDouble(totalField3A),
                            Total1B = valueData.ToDouble(totalField1B),
                            Total2B = valueData.ToDouble(totalField2B),
                            Total3B = valueData.ToDouble(totalField3B),
                            RowTotal = valueData.ToDouble(rowTotalField)
                        };

                        list.Add(row);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// A calculated field takes priority. If it yields null or none matches, the report
        /// property of valueRow is read instead.
        /// </summary>
        private static object? GetCalculatedOrReportValue(List<CalculatedField> calculatedFields, string valueDataTable, string value, object level2Row, object valueRow, int languageId)
        {
            var d = level2Row.GetCalculatedValue(calculatedFields, valueDataTable, value);
            return d ?? valueRow.GetReportPropertyValue(value, languageId);
        }

        private static object? GetCalculatedValue(this object? level2Row, List<CalculatedField> calculatedFields, string valueDataTable, string value)
        {
            if (calculatedFields == null || calculatedFields.Count() == 0)
                return null;

            // Brackets are stripped so the table path matches the calculated field's DataMember:
            // "[A].[B]" becomes "A.B". A calculated field applies only when both that path and its
            // DisplayName match.
            var fieldPath = Regex.Replace(valueDataTable, @"[\[\]]", "");
            var cfield = calculatedFields
                .FirstOrDefault(x => x.DataMember == fieldPath && x.DisplayName == value);

            if (cfield == null || cfield.Expression == null)
                return null;

            var propDesc = Bestmix.Reporting.Helpers.ListBindingHelper.GetListItemProperties(level2Row);

            // The expression refers to report property names. Each "[ReportPropertyName]" is
            // rewritten to "[FieldName]" so the DevExpress evaluator can read the real properties.
            // The rewritten text is stored back on the CalculatedField object, so it persists in
            // the shared list for later rows.
            var metaModelFieldInfos = level2Row!.GetType().GetClassInfo().GetAllFieldInfos().Where(x => x.ReportPropertyName != null);
            foreach (var metaModelFieldInfo in metaModelFieldInfos)
                cfield.Expression = cfield.Expression.Replace($"[{metaModelFieldInfo.ReportPropertyName}]", $"[{metaModelFieldInfo.FieldName}]");

            var exp = new ExpressionEvaluator(propDesc, CriteriaOperator.Parse(cfield.Expression));
            var value1 = exp.Evaluate(level2Row);
            return value1;
        }

        /// <summary>
        /// A DevExpress criteria string is parsed, converted to a Dynamic LINQ where clause, and
        /// compiled into a lambda over one parameter named x. Its type is taken from the first
        /// item. An empty filter or empty data gives null.
        /// </summary>
        private static Delegate? GetExpression(string level1AdvancedFilter, IEnumerable<object> level1Data)
        {
            Delegate? expressionFilter = null;
            if (level1AdvancedFilter.IsNotNullOrEmpty() && level1Data.Any())
            {
                var predicate = CriteriaOperator.TryParse(level1AdvancedFilter);
                var parameter = Expression.Parameter(level1Data.FirstOrDefault()?.GetType(), "x");
                // The generated clause uses "x_" prefixes; turning them into "x." makes them
                // member accesses on the lambda parameter.
                var filter = CriteriaToWhereClauseHelper.GetDynamicLinqWhere(predicate).Replace("x_", "x.");
                expressionFilter = System.Linq.Dynamic.Core.DynamicExpressionParser
                                .ParseLambda(new[] { parameter }!, (Type?)null, filter).Compile();
            }
            return expressionFilter;
        }

        /// <summary>
        /// The calculated-or-report value is read from the same object for both roles. A double
        /// comes back as formatted text together with the raw number, and anything else as plain
        /// text with a null number.
        /// </summary>
        private static (string?, double?) GetFieldValue(List<CalculatedField> calculatedFields, bool IsRows, string rowField, string columnField, string rowDataTable, string columnDataTable, object row, int languageId, int numberOfDecimals)
        {
            double? number = null;
            var field = IsRows ? rowField : columnField;
            var dataTable = IsRows ? rowDataTable : columnDataTable;
            var value = GetCalculatedOrReportValue(calculatedFields, dataTable, field, row, row, languageId);

            if (value?.GetType() == typeof(double))
            {
                number = (double?)value;
                return (FormatNumber(number, numberOfDecimals), number);
            }
            return (value?.ToString(), number);
        }

        private static string[] SplitDataTables(this string s)
        {
            // Removes all brackets and splits on dots, so "[A].[B]" gives {"A", "B"}.
            return s.Replace(@"[", "").Replace(@"]", "").Split('.');
        }

        /// <summary>
        /// The id comes from IHasId when the row implements it. Otherwise the first domain key
        /// field is converted with Convert.ToInt32. If neither exists, the result is 0.
        /// </summary>
        public static int GetRowId(this object row)
        {
            int? retval = (row as IHasId)?.Id;
            if (retval == null)
            {
                var mvf = row.GetType().GetClassInfo().GetAllFieldInfos().FirstOrDefault(x => x.IsDomainKeyField);
                if (mvf != null)
                    retval = Convert.ToInt32(row.GetPropertyValue(mvf.FieldName));
            }
            if (retval == null)
                return 0;

            return retval.Value;
        }

        public static int GetReportLanguageId(this XtraReportBase report)
        {
            // Data sources that do not implement IHasLanguageId fall back to language 1.
            return (report.DataSource as IHasLanguageId)?.LanguageId ?? 1;
        }

        /// <summary>
        /// Integer division drops any partial column. A page of 1000 with a 200-wide label column
        /// and 90 + 10 per repeated column gives 800 / 100 = 8.
        /// </summary>
        public static int GetNumberOfColumnRepeats(int pageWidth, int columnWidth, int columnValueWidth, int columnSpacerWidth)
        {
            // Calculate the number of column repeats for vertical (multi) tables, based on column width, ...
            return (pageWidth - columnWidth) / (columnValueWidth + columnSpacerWidth);
        }

        /// <summary>
        /// Rounds up so the last partial table still prints. For example, 20 steps at 8 columns per
        /// table gives ceil(2.5) = 3 tables.
        /// </summary>
        public static int GetNumberOfTableRepeats(int numberOfSteps, int numberOfColumnRepeats)
        {
            return (int)Math.Ceiling((double)numberOfSteps / (double)numberOfColumnRepeats);
        }

        /// <summary>
        /// The inverse of GetNumberOfColumnRepeats: 200 + (90 + 10) * 8 = 1000.
        /// </summary>
        public static int GetTableControlWidth(int columnWidth, int columnValueWidth, int columnSpacerWidth, int numberOfColumnRepeats)
        {
            return columnWidth + (columnValueWidth + columnSpacerWidth) * numberOfColumnRepeats;
        }

        public static void CheckHeaderRepeating(this XRTable subTable, int currentAvailableVerticalSpace, int? rowHeight, int? columnHeight, int columnSpacerWidth, bool repeatHeaders, Action resetCurrentAvailableVerticalSpace, Action buildHeader)
        {
            // The break happens once the remaining space cannot fit another row. A null rowHeight
            // makes the comparison false, so no break is ever made.
            if (currentAvailableVerticalSpace <= rowHeight)
            {
                if (currentAvailableVerticalSpace > columnHeight)
                {
                    // If header is 1 line, add a spacer line when repeating header to make A header row and table border part (flagging hyphens fix in Xtraprinting)
                    var headerRow = new XRTableRow() { KeepTogether = true, CanGrow = false, CanShrink = false };
                    // The spacer cell is given the remaining height, so the next rows start on a
                    // new page.
                    headerRow.AddSpacerCell(columnSpacerWidth, currentAvailableVerticalSpace);
                    subTable.Rows.Add(headerRow);
                }

                // The space is reset before buildHeader runs, so a repeated header is placed
                // against the fresh page's space.
                resetCurrentAvailableVerticalSpace();

                if (repeatHeaders)
                    buildHeader();
            }
        }

        /// <summary>
        /// Summary cells are always bold, built from the given font's family and size. That font
        /// must not be null.
        /// </summary>
        public static void AddSummaryCell(this XRTableRow datarow, string text, int width, int? height, System.Drawing.Font font, bool firstRow, bool firstColumn, bool showBorders)
        {
            var cell = new XRTableCell
            {
                Text = text,
                Width = width,
                TextAlignment = TextAlignment.MiddleRight,
                Padding = new PaddingInfo(0, 5, 0, 0),
                Borders = GetBorderSides(firstRow, firstColumn, showBorders, false),
                Font =  new System.Drawing.Font(font.FontFamily, font.Size, System.Drawing.FontStyle.Bold),
                WordWrap = height == null
            };

            if (height != null)
            {
                cell.Height = (int)height;
                cell.TextTrimming = DXStringTrimming.EllipsisCharacter;
                cell.CanShrink = false;
                cell.CanGrow = false;
            }
            datarow.Cells.Add(cell);
        }

        /// <summary>
        /// Checks whether the step at index initialStep + columnRepeater lies past till in the
        /// step's direction. For example, from 0, step 5, till 12 and index 3 gives 15 &gt; 12, so
        /// a spacer is needed. Any null input makes both comparisons false, so no spacer is added.
        /// </summary>
        public static bool FillWithSpacer(double? from, double? till, double? step, int initialStep, int columnRepeater)
        {
            // Calculate the step value for the table right before the 
            var stepValue = CalculateStepValue(from, step, initialStep, columnRepeater);

            if ((step > 0 && stepValue > till) || (step < 0 && stepValue < till))
                return true;
            else
                return false;
        }

        /// <summary>
        /// For example, from 10, step -2, initialStep 4 and columnRepeater 1 gives 10 + 5 * -2 = 0.
        /// If any of from or step is null, the result is null.
        /// </summary>
        public static double? CalculateStepValue(double? from, double? step, int initialStep, int columnRepeater)
        {
            // Calculate the step value for the table right before the 
            var stepValue = from + (initialStep + columnRepeater) * step;
            return stepValue;
        }

        /// <summary>
        /// A null value produces an empty cell. Other values are formatted with FormatNumber using
        /// the given decimals.
        /// </summary>
        public static void AddValueCell(this XRTableRow datarow, double? value, int decimals, int width, int? height, int rowExtraWhiteSpace, int rowIndex, Color rowColor, Color alternateRowColor
                                        , bool firstRow, bool firstColumn, bool showBorders)
        { 
            datarow.AddValueCell(value != null ? FormatNumber((double)value, decimals) : null,
                                 width, height, rowExtraWhiteSpace, rowIndex, rowColor, alternateRowColor, firstRow, firstColumn, showBorders);
        }

        public static void AddValueCell(this XRTableRow datarow, double? value, int decimals, int width, int? height, int rowExtraWhiteSpace, System.Drawing.Font? font, bool bold, int rowIndex, Color rowColor, Color alternateRowColor
                                        , bool firstRow, bool firstColumn, bool showBorders)
        {
            datarow.AddValueCell(value != null ? FormatNumber((double)value, decimals) : null,
                                 width, height, rowExtraWhiteSpace, font, bold, rowIndex, rowColor, alternateRowColor, firstRow, firstColumn, showBorders);
        }

        public static int GetMaterialHeaderWidth(bool withColumnSpacerWidth, int columnSpacerWidth, int columnMaterialWeightWidthAsFed, int columnMaterialWeightWidthOnDM, int columnMaterialCodeWidth, int columnMaterialDescriptionWidth)
        {
            // 'Material code' + 'Material name' + leave column + 'Weight in kg' + 'Weight in %'
            // The height for description column must be higher so add columnSpacerWidth to text columns
            var spacer = withColumnSpacerWidth ? columnSpacerWidth : 0;
            // The spacer is counted with the weight columns only when requested. For example,
            // widths 60 + 60 + 10 for the weights, plus 80 code and 200 description, give 410.
            var weight = columnMaterialWeightWidthAsFed + columnMaterialWeightWidthOnDM + spacer; // leave column width set to zero (is not showing anyway)
            var work = columnMaterialCodeWidth + columnMaterialDescriptionWidth + weight;
            return work;
        }

        public static int GetNumberOfSteps(double from, double till, double step)
        {
            // Counting uses absolute values, so the direction of from, till and step does not
            // matter. For example, 0 to 1 in steps of 0.05 gives 20 intervals and 21 steps.
            double range = Math.Abs(till - from);
            double numStepsDouble = range / Math.Abs(step);
            // Without the rounding, 0.8 to 1 in steps of 0.2 gives 0.9999999999999998, which
            // floors to 0 and yields 1 step. Rounded to 9 decimals it becomes 1, giving the
            // expected 2 steps.
            int numSteps = (int)Math.Floor(numStepsDouble.Round(9)) + 1; // Round because IEEE double rounding (ex. 1-0.95=0.050000000000000044 where 1-0.8 = 0.19999999999999996)
            return numSteps; // Also works with step being positive and from > till (5, -3, -1)
        }

        /// <summary>
        /// For example, from 10 till 0 with step 2 returns -2. Equal bounds, a step already
        /// pointing the right way, or any null input return the step unchanged.
        /// </summary>
        public static double? NormalizeStep(double? from, double? till, double? step)
        {
            // Make the step point from 'from' towards 'till'
            if ((from > till && step > 0) || (from < till && step < 0))
                // Reverse step
                step *= -1;

            return step;
        }

        public static string GetMainHeaderText(BestmixLoadingSheetCompositionBy compositionBy)
        {
            // Only the number-of-animals and batch-weight modes have a header text. Any other
            // value throws NotImplementedException.
            if (compositionBy == BestmixLoadingSheetCompositionBy.NumberOfAnimals)
                return BestmixToken.Report_NumberOfAnimals.TokenTranslatedValue;
            else
                if (compositionBy == BestmixLoadingSheetCompositionBy.BatchWeight)
                return BestmixToken.Report_BatchWeight.TokenTranslatedValue;
            else
                throw new NotImplementedException();
        }

        public static IEnumerable<Formula>? GetRationsFromReportDataSource(NorrorelReportDataSource ds)
        {
            // Looks only at the first data source item and returns the first of its values that is
            // a List<Ration>, or null if none is.
            return ds[0].Select(x => x.Value).OfType<List<Ration>>().FirstOrDefault();
        }

        /// <summary>
        /// Only works if the formula is not inside a collection.
        /// </summary>
        public static Formula? GetFormulaFromReportDataSource(NorrorelReportDataSource ds)
        {
            // Only the first item's direct values are searched. A Formula held inside a collection
            // is not found, and null is returned.
            return ds[0].Select(x => x.Value).FirstOrDefault(x => x is Formula) as Formula;
        }

        public static LibraryValue? GetFormulaLibraryValue(NorrorelReportDataSource ds, int libraryId)
        {
            // Returns null when there is no formula, when it has no library values, or when
            // GetLibraryValue finds nothing for the given id.
            return GetFormulaFromReportDataSource(ds)?.LibraryValues?.GetLibraryValue(libraryId);
        }

        public static List<GeneralConstraint> GetGeneralConstraints()
        {
            var generalConstraints = new List<GeneralConstraint>();

            // Use da enums
            BestmixFormulaGeneralConstraintType.GetAll().ForEach(x => generalConstraints.Add(new GeneralConstraint(x.Name)));

            return generalConstraints;
        }
    }
}
