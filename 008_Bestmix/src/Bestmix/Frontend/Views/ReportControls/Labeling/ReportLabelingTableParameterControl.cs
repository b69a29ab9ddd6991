/*
 * Renders one table parameter from a label's product data as a DevExpress report table. On each
 * print pass OnBeforePrint clears the rows and calls InitializeData to find the table parameter
 * matching ParameterId in the report's LabelDataSource. GetColumnsToPrint then combines the stored
 * column settings with that parameter's cells into ColumnToPrint entries, which ReportTableBuilder
 * lays out with the designer-set styling. Column settings live in ParameterSettings and are
 * persisted as JSON; when none exist, defaults for every sub-parameter are created on first print.
 * _tableParameter is shared state that InitializeData sets and the column helpers read, so
 * InitializeData must run before them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Bestmix.Domain.Blobs.Reporting;
using Bestmix.Domain.Dtos.Labeling;
using Norrorel.Framework;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Bestmix.Reporting.Helpers;
using DevExpress.Utils;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.Utils.Serializing;


namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    [ToolboxItem(true), DisplayName("Table parameter control"), XRToolboxSubcategory(-1, 20)]
    public class ReportLabelingTableParameterControl : XRTable
    {
        /// <summary>
        /// Backing field for UnderlineHeader, kept separately so the setter can also switch borders
        /// off.
        /// </summary>
        private bool _underlineHeader;

        /// <summary>
        /// Table parameter matched by ParameterId in the current data source; reset and looked up
        /// again on every print, and null when nothing matches.
        /// </summary>
        private LabelTableParameter _tableParameter;

        /// <summary>
        /// Designer defaults; the three fonts start as the control's base Font converted to
        /// System.Drawing.Font, so they follow the base font as it is at construction.
        /// </summary>
        public ReportLabelingTableParameterControl()
        {
            HeaderBackgroundColor = Color.DarkGray;
            ColumnSpacerWidth = 0;
            RowColor = Color.Transparent;
            AlternateRowColor = Color.Transparent;
            IndexTextColor = Color.Black;
            ShowBorders = true;
            RepeatHeaders = false;
            HeaderRowHeight = 30;
            DataRowHeight = 30;
            HeaderFont = (Font) Font;
            IndexFont = (Font) Font;
            ShowTableTitle = true;
            TableTitleFont = (Font) Font;
        }

        /// <summary>
        /// Selects which entry of TableParameterValues this control prints; when no entry matches,
        /// OnBeforePrint leaves the table without rows.
        /// </summary>
        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Parameter id")]
        public int? ParameterId { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Header background color")]
        public Color HeaderBackgroundColor { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Width spacer")]
        public int ColumnSpacerWidth { get; set; }

        /// <summary>
        /// Passes straight through to the base font and shows it in the Table Design category; it
        /// is also the last fallback for the title, header and data fonts in OnBeforePrint.
        /// </summary>
        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Font")]
        public override DevExpress.Drawing.DXFont Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Index font")]
        public Font IndexFont { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Index text color")]
        public Color IndexTextColor { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Column header font")]
        public Font HeaderFont { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Main header font")]
        public Font TableTitleFont { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Row color")]
        public Color RowColor { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Alternate row color")]
        public Color AlternateRowColor { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Show borders")]
        public virtual bool ShowBorders { get; set; }

        /// <summary>
        /// Turning underlining on also sets ShowBorders to false, but turning it off leaves
        /// ShowBorders unchanged, so borders must be switched back on separately.
        /// </summary>
        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Underline header")]
        public virtual bool UnderlineHeader
        {
            get { return _underlineHeader; }
            set
            {
                _underlineHeader = value;

                if (_underlineHeader)
                {
                    ShowBorders = false;
                }
            }
        }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Repeat headers on each page")]
        public virtual bool RepeatHeaders { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Allow text wrapping")]
        public virtual bool AllowTextWrapping { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Allow header wrapping")]
        public virtual bool AllowHeaderWrapping { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Header row height")]
        public virtual int HeaderRowHeight { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Data row height")]
        public virtual int DataRowHeight { get; set; }

        [XtraSerializableProperty, Category("Table Design"), Browsable(true), Bindable(false), DisplayName("Show table title")]
        public virtual bool ShowTableTitle { get; set; }

        #region ParameterSettings
        /// <summary>
        /// Per-column display settings (visibility, header, width, order); these are stored through
        /// PersistedParameterSettings rather than directly.
        /// </summary>
        public List<TableParameterSmartTagSetting> ParameterSettings { get; set; }

        /// <summary>
        /// JSON round trip of ParameterSettings for the saved layout; a null string restores null,
        /// which makes GetColumnsToPrint build default settings again.
        /// </summary>
        [XtraSerializableProperty]
        public string PersistedParameterSettings
        {
            get => ParameterSettings?.ToJson();
            set => ParameterSettings = value != null ? value.FromJson<List<TableParameterSmartTagSetting>>() : null;
        }
        #endregion

        /// <summary>
        /// Language used for parameter and unit descriptions, resolved from the owning report.
        /// </summary>
        private int GetLanguageId()
            => ReportControlHelper.GetReportLanguageId(Report);

        protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBeforePrint(e);

            // Removes rows from the previous pass or the designer, so rows never accumulate across
            // prints.
            Rows.Clear();

            // Must run before _tableParameter is read below.
            InitializeData();

            if (_tableParameter == null)
            {
                return;
            }

            // Font fallbacks: the title uses TableTitleFont, then HeaderFont, then the base Font;
            // the header uses HeaderFont, then the base Font.
            var tableSettings = new ReportTableSettings
            {
                TableTitleText = _tableParameter.ParameterDescription.GetText(GetLanguageId()),
                ShowTableTitle = ShowTableTitle,
                TableTitleFont = TableTitleFont ?? HeaderFont ?? (Font)Font,
                HeaderBackgroundColor = HeaderBackgroundColor,
                ColumnSpacerWidth = ColumnSpacerWidth,
                RowColor = RowColor,
                AlternateRowColor = AlternateRowColor,
                DataRowHeight = DataRowHeight,
                HeaderRowHeight = HeaderRowHeight,
                Font = (Font)Font,
                ShowBorders = ShowBorders,
                HeaderFont = HeaderFont ?? (Font)Font,
                AllowHeaderWrapping = AllowHeaderWrapping,
                AllowTextWrapping = AllowTextWrapping,
                RepeatHeaders = RepeatHeaders,
                UnderlineHeader = UnderlineHeader
            };

            var tableBuilder = new ReportTableBuilder(this, tableSettings);

            var columnParameters = GetColumnsToPrint();

            // With no visible column that has values, BuildTable is skipped entirely and the table
            // keeps no rows.
            if (!columnParameters.Any())
            {
                return;
            }

            tableBuilder.BuildTable(columnParameters);
        }

        /// <summary>
        /// Clears the previous parameter first, so a stale table is not reused after the data
        /// changes. It stays null when the data source is not a LabelDataSource or has no product
        /// data or values; when several entries share the id, the first one wins.
        /// </summary>
        public void InitializeData()
        {
            _tableParameter = null;

            var data = (Report.DataSource as LabelDataSource)
                        ?.ProductData
                        ?.TableParameterValues;

            if (data is not null)
            {
                _tableParameter = data.FirstOrDefault(x => x.ParameterId == ParameterId);
            }
        }

        /// <summary>
        /// Yields columns in setting Order, skipping hidden settings, settings whose sub-parameter
        /// is absent from the data, and sub-parameters that have no cells.
        /// </summary>
        private List<ColumnToPrint> GetColumnsToPrint()
        {
            if (_tableParameter == null)
            {
                return new List<ColumnToPrint>();
            }
            
            var columnParameters = new List<ColumnToPrint>();

            // Defaults are written back to ParameterSettings, so later prints reuse them and
            // PersistedParameterSettings returns them.
            if (ParameterSettings == null)
            {
                // no settings stored - create default
                ParameterSettings = new List<TableParameterSmartTagSetting>();

                // order++ runs inside the lazy Select and AddRange enumerates it once, so three
                // sub-parameters get Order 0, 1 and 2 in their source order.
                var order = 0;
                var newSettings = _tableParameter.Parameters
                    .Select(x => x.ParameterId)
                    .Select(id => new TableParameterSmartTagSetting
                    {
                        ParameterId = id,
                        ShowParameter = true,
                        ShowColumnHeader = true,
                        ColumnWidth = 70,
                        Order = order++
                    });

                ParameterSettings.AddRange(newSettings);
            }

            // OrderBy is stable, so settings with equal Order keep their list order.
            foreach (var setting in ParameterSettings.OrderBy(x => x.Order))
            {
                if (!setting.ShowParameter)
                {
                    continue;
                }

                // SingleOrDefault throws if two sub-parameters share an id; a setting whose id is
                // absent returns null and is skipped.
                var parameter = _tableParameter.Parameters.SingleOrDefault(x => x.ParameterId == setting.ParameterId);

                if (parameter == null)
                {
                    continue;
                }

                var columnParameter = new ColumnToPrint
                {
                    FormattedValues = GetFormattedValuesForParameterColumn(parameter)
                };

                // A column with no cells is dropped even when its setting shows it.
                if (columnParameter.FormattedValues.IsNullOrEmpty())
                {
                    continue;
                }

                // When ShowColumnHeader is off, the header text is an empty string rather than
                // null.
                columnParameter.HeaderText = setting.ShowColumnHeader ? GetParameterHeaderText(parameter) : string.Empty;
                columnParameter.Width = setting.ColumnWidth;
                // Index columns use IndexFont and IndexTextColor; all other columns use the base
                // Font and ForeColor.
                columnParameter.Font = parameter.IsIndex ? IndexFont : (Font)Font;
                columnParameter.TextColor = parameter.IsIndex ? IndexTextColor : ForeColor;
                columnParameter.Alignment = Norrorel.Framework.NorrorelEnums.NorrorelAlignment.Left;

                columnParameters.Add(columnParameter);
            }

            return columnParameters;
        }

        /// <summary>
        /// Returns one string per cell of this sub-parameter, sorted by RowIndex; rows line up
        /// across columns by position in the list, not by the RowIndex value.
        /// </summary>
        private List<string> GetFormattedValuesForParameterColumn(LabelTableParameterParameter columnParameter)
        {
            var formattedValues = new List<string>();

            // Boolean columns are recognised by comparing the data type name.
            var isBool = columnParameter.ParameterDataTypeName == Norrorel.Framework.NorrorelEnums.NorrorelDataType.Bool.Name;

            foreach (var cell in _tableParameter.Cells.Where(x => x.ParameterId == columnParameter.ParameterId).OrderBy(x => x.RowIndex))
            {
                formattedValues.Add(isBool ? GetBoolFormatted(cell.ValueFormatted) : cell.ValueFormatted);
            }

            return formattedValues;
        }

        private string GetParameterHeaderText(LabelTableParameterParameter parameter)
        {
            var headerText = parameter.ParameterDescription.GetText(GetLanguageId());

            if (parameter.ParameterUnitId.HasValue)
            {
                headerText += " - " + parameter.ParameterUnitDescription.GetText(GetLanguageId());
            }

            return headerText;
        }

        /// <summary>
        /// Maps the string form of true ("True") to a check mark and anything else, including
        /// "False" or null, to an empty string; the comparison is case-sensitive, so "true" also
        /// yields an empty string.
        /// </summary>
        internal static string GetBoolFormatted(string value)
            => value == true.ToString() ? "✓" : "";
    }
}
