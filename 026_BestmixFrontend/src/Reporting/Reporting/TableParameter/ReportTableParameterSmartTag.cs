/*
 * Serves as the report designer's smart-tag view model for a table item bound to a parameter,
 * exposing the item's stored settings as editable properties and building the form that edits
 * them. Every property reads and writes a named property of the underlying report item through
 * GetPropertyValue and SetPropertyValue, converting stored DXFont, Font and Color values to
 * NorrorelFont and NorrorelColor on each access. The constructor adds the form fields in display
 * order, binds them to these properties, then assigns this instance as the form's entity and
 * exposes the result as FormContext. The parameter list for the lookup is fetched once from the
 * API and cached for later calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using System.Drawing;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Reporting;
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using DevExpress.Drawing;
using Font = System.Drawing.Font;

namespace Bestmix.Frontend.Reporting.Reporting.TableParameter
{
    /// <summary>
    /// De view (smart tag) van een ReportTable.
    /// </summary>
    public class ReportTableParameterSmartTag : SmartTagViewModelBase
    {
        /// <summary>
        /// Assigned once, as the last step of the constructor, so it is null until construction has
        /// finished.
        /// </summary>
        public INorrorelFormContext FormContext { get; set; }

        #region properties

        /// <summary>
        /// The "as string" cast yields null when no binding is stored or the stored value is not a
        /// string.
        /// </summary>
        public string ReportBindingExpression { get => GetPropertyValue(nameof(ReportBindingExpression)) as string; set => SetPropertyValue(nameof(ReportBindingExpression), value); }

        /// <summary>
        /// Receives the Id of the ListParameter picked in the parameter lookup, or null when
        /// nothing is stored.
        /// </summary>
        public int? ParameterId { get => GetPropertyValue(nameof(ParameterId)) as int?; set => SetPropertyValue(nameof(ParameterId), value); }

        public int? ColumnSpacerWidth { get => GetPropertyValue(nameof(ColumnSpacerWidth)) as int?; set => SetPropertyValue(nameof(ColumnSpacerWidth), value); }

        public int? ColumnValueWidth { get => GetPropertyValue(nameof(ColumnValueWidth)) as int?; set => SetPropertyValue(nameof(ColumnValueWidth), value); }

        public bool? ShowBorders { get => GetPropertyValue(nameof(ShowBorders)) as bool?; set => SetPropertyValue(nameof(ShowBorders), value); }

        /// <summary>
        /// The main font is stored as a DXFont and read without "?.", so the getter throws if no
        /// DXFont is stored. The setter passes only the new name and the current size, without a
        /// style argument.
        /// </summary>
        public NorrorelFont Font { get => new NorrorelFont((GetPropertyValue(nameof(Font)) as DXFont).Name); set => SetPropertyValue(nameof(Font), new DXFont(value.FontName, FontSize)); }

        /// <summary>
        /// Writing the size rebuilds the whole DXFont under the single "Font" key from the current
        /// name, the new size and the current bold, underline and italic flags, which are read
        /// before the write.
        /// </summary>
        public float FontSize { get => (GetPropertyValue(nameof(Font)) as DXFont).Size; set => SetPropertyValue(nameof(Font), new DXFont(Font.FontName, value, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, FontItalic))); }

        /// <summary>
        /// Each style setter passes its new value in its own position and the other two current
        /// flags to GetDXFontStyle. For example, setting bold to true while underline is false and
        /// italic is true passes (true, false, true).
        /// </summary>
        public bool FontBold { get => (GetPropertyValue(nameof(Font)) as DXFont).Bold; set => SetPropertyValue(nameof(Font), new DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(value, FontUnderline, FontItalic))); }

        public bool FontUnderline { get => (GetPropertyValue(nameof(Font)) as DXFont).Underline; set => SetPropertyValue(nameof(Font), new DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, value, FontItalic))); }

        public bool FontItalic { get => (GetPropertyValue(nameof(Font)) as DXFont).Italic; set => SetPropertyValue(nameof(Font), new DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, value))); }

        /// <summary>
        /// The getter uses "?." so a column without a font yields a NorrorelFont with a null name
        /// instead of throwing. The setter builds the font from the name and the current size only,
        /// without passing a style.
        /// </summary>
        public NorrorelFont ColumnFont { get => new NorrorelFont((GetPropertyValue(nameof(ColumnFont)) as Font)?.Name); set => SetPropertyValue(nameof(ColumnFont), new Font(value.FontName, ColumnFontSize)); }

        /// <summary>
        /// Column font properties follow the same pattern as the main font but use
        /// System.Drawing.Font and GetFontStyle, and the getters fall back to a size of 9.75 when
        /// no column font is stored.
        /// </summary>
        public float ColumnFontSize { get => (GetPropertyValue(nameof(ColumnFont)) as Font)?.Size ?? 9.75f; set => SetPropertyValue(nameof(ColumnFont), new Font(ColumnFont.FontName, value, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, ColumnFontItalic))); }

        /// <summary>
        /// When no column font is stored, all three style getters return false.
        /// </summary>
        public bool ColumnFontBold { get => (GetPropertyValue(nameof(ColumnFont)) as Font)?.Bold ?? false; set => SetPropertyValue(nameof(ColumnFont), new Font(ColumnFont.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(value, ColumnFontUnderline, ColumnFontItalic))); }

        public bool ColumnFontUnderline { get => (GetPropertyValue(nameof(ColumnFont)) as Font)?.Underline ?? false; set => SetPropertyValue(nameof(ColumnFont), new Font(ColumnFont.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, value, ColumnFontItalic))); }

        public bool ColumnFontItalic { get => (GetPropertyValue(nameof(ColumnFont)) as Font)?.Italic ?? false; set => SetPropertyValue(nameof(ColumnFont), new Font(ColumnFont.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, value))); }

        /// <summary>
        /// Index font settings are kept under their own key "IndexFont" and behave exactly like the
        /// column font properties, including the 9.75 size fallback.
        /// </summary>
        public NorrorelFont IndexFont { get => new NorrorelFont((GetPropertyValue(nameof(IndexFont)) as Font)?.Name); set => SetPropertyValue(nameof(IndexFont), new Font(value.FontName, IndexFontSize)); }

        public float IndexFontSize { get => (GetPropertyValue(nameof(IndexFont)) as Font)?.Size ?? 9.75f; set => SetPropertyValue(nameof(IndexFont), new Font(IndexFont.FontName, value, ReportSmartTagHelper.GetFontStyle(IndexFontBold, IndexFontUnderline, IndexFontItalic))); }

        public bool IndexFontBold { get => (GetPropertyValue(nameof(IndexFont)) as Font)?.Bold ?? false; set => SetPropertyValue(nameof(IndexFont), new Font(IndexFont.FontName, IndexFontSize, ReportSmartTagHelper.GetFontStyle(value, IndexFontUnderline, IndexFontItalic))); }

        public bool IndexFontUnderline { get => (GetPropertyValue(nameof(IndexFont)) as Font)?.Underline ?? false; set => SetPropertyValue(nameof(IndexFont), new Font(IndexFont.FontName, IndexFontSize, ReportSmartTagHelper.GetFontStyle(IndexFontBold, value, IndexFontItalic))); }

        public bool IndexFontItalic { get => (GetPropertyValue(nameof(IndexFont)) as Font)?.Italic ?? false; set => SetPropertyValue(nameof(IndexFont), new Font(IndexFont.FontName, IndexFontSize, ReportSmartTagHelper.GetFontStyle(IndexFontBold, IndexFontUnderline, value))); }

        /// <summary>
        /// Colours are kept as nullable System.Drawing.Color in the report item and converted to
        /// and from NorrorelColor on every access. Assigning null clears the stored colour.
        /// </summary>
        public NorrorelColor HeaderBackgroundColor { get => NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(HeaderBackgroundColor)) as Color?); set => SetPropertyValue(nameof(HeaderBackgroundColor), value?.ToDrawingColor()); }

        /// <summary>
        /// Uses the same nullable Color conversion as HeaderBackgroundColor, under its own key.
        /// </summary>
        public NorrorelColor AlternateRowColor { get => NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(AlternateRowColor)) as Color?); set => SetPropertyValue(nameof(AlternateRowColor), value?.ToDrawingColor()); }

        public NorrorelColor RowColor { get => NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(RowColor)) as Color?); set => SetPropertyValue(nameof(RowColor), value?.ToDrawingColor()); }
        /// <summary>
        /// The nullable flags read as null when the report item has no value for them. The check
        /// boxes below bind to them directly, without user-edit callbacks.
        /// </summary>
        public bool? InsertWhitespaceBelowTable { get => GetPropertyValue(nameof(InsertWhitespaceBelowTable)) as bool?; set => SetPropertyValue(nameof(InsertWhitespaceBelowTable), value); }

        public bool? RowsKeepTogether { get => GetPropertyValue(nameof(RowsKeepTogether)) as bool?; set => SetPropertyValue(nameof(RowsKeepTogether), value); }

        public bool? RepeatHeaders { get => GetPropertyValue(nameof(RepeatHeaders)) as bool?; set => SetPropertyValue(nameof(RepeatHeaders), value); }
        public bool? UnderlineHeader { get => GetPropertyValue(nameof(UnderlineHeader)) as bool?; set => SetPropertyValue(nameof(UnderlineHeader), value); }

        /// <summary>
        /// The nullable heights and widths read as null when unset. They are edited by the numeric
        /// fields at the end of the constructor.
        /// </summary>
        public int? RowHeight { get => GetPropertyValue(nameof(RowHeight)) as int?; set => SetPropertyValue(nameof(RowHeight), value); }
        public int? ColumnHeight { get => GetPropertyValue(nameof(ColumnHeight)) as int?; set => SetPropertyValue(nameof(ColumnHeight), value); }
        public int? RowExtraWhiteSpace { get => GetPropertyValue(nameof(RowExtraWhiteSpace)) as int?; set => SetPropertyValue(nameof(RowExtraWhiteSpace), value); }
        #endregion

        #region functions

        /// <summary>
        /// Resolved from the current application on every access rather than stored.
        /// </summary>
        private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

        #endregion

        #region extra

        /// <summary>
        /// Stays null until GetReferenceObjects is first called.
        /// </summary>
        private IList<ListParameter> _parameters;
        /// <summary>
        /// "??=" fetches the list only while the cache is null, blocking synchronously on the API
        /// call through AsyncHelpers.RunSync. Because the constructor calls this, creating the
        /// smart tag waits for the fetch. If the API returns null, the cache stays null and the
        /// next call fetches again.
        /// </summary>
        public IList<ListParameter> GetReferenceObjects() => _parameters ??= AsyncHelpers.RunSync(async () =>
                                                                                                 await ApiClient.GetListObjects<ListParameter>());

        #endregion

        public ReportTableParameterSmartTag(XtraReportDiagramItem reportModel,
                                            IBuilderServices builderServices,
                                            IApplicationServices appServices) : base(reportModel)
        {
            // The form context starts without an entity. The entity is assigned only after all
            // fields have been added.
            var builder = new NorrorelFormContext<ReportTableParameterSmartTag>(null) {
                LabelWidth = 300,
                MaxHeight = 300
            };

            #region report

            builder.AddFieldTitle(NorrorelTranslateToken.Report_DataSource);
            // The data source is cast with "as", so a data source of another type is passed to the
            // helper as null.
            var reportBindings = ReportSmartTagHelper.CreateBindingExpressions<ParameterValue>(reportModel.DataSource as NorrorelReportDataSource);
            var reportBindingContext = new NorrorelGridContext<string>();
            // The single column shows each binding string itself (x => x) and fills the full width
            // through its star width of 1.
            reportBindingContext.AddFieldLabel(NorrorelTranslateToken.Value, x => x).WidthInStars = 1;
            reportBindingContext.LookupDisplayMember = nameof(ParameterValue.Value);
            reportBindingContext.LookupValueMember = nameof(ReportBindingExpression);
            reportBindingContext.ShowColumnHeaders = false;
            reportBindingContext.ShowAutoFilterRow = false;
            reportBindingContext.Items = reportBindings;
            reportBindingContext.EmptyStatesManager.ViewSize = Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Default;

            // The callback assigns the chosen expression to the property. Task.FromResult then
            // wraps the assigned value, because a C# assignment evaluates to that value.
            builder.AddFieldLookupedit(NorrorelTranslateToken.Report_Databinding, x => x.ReportBindingExpression, reportBindingContext, displayWidth: DisplayWidth.Normal, onFieldUserEdited: switchBindingExpression => Task.FromResult(ReportBindingExpression = switchBindingExpression));
            builder.AddFieldTitle(BestmixDomainType.Parameter.TranslateToken);
            // The lookup runs over the cached parameter list, and its value member is Id, so
            // ParameterId receives the chosen parameter's Id.
            var parameterBuilder = builderServices.GridContextBuilder.CreateLookupEditContext(GetReferenceObjects()).WithLookupValueMember(x => x.Id);
            // The fixed filter limits the lookup to parameters whose DataTypeName equals the table
            // data type's name.
            parameterBuilder.FixedFilter = new NorrorelFilter<ListParameter>(x => x.DataTypeName, NorrorelFilterOperator.EqualTo, NorrorelDataType.Table.Name);
            builder.AddFieldLookupedit(BestmixDomainType.Parameter.TranslateToken, x => x.ParameterId, parameterBuilder, DisplayWidth.Auto, onFieldUserEdited: parameterId => Task.FromResult(ParameterId = parameterId));
            #endregion

            #region design

            builder.AddFieldTitle(NorrorelTranslateToken.Report_TableDesign);
            // The size callback casts the edited value to float before assigning FontSize, which
            // rewrites the stored font.
            ReportSmartTagHelper.AddFontAndSizeEdit<ReportTableParameterSmartTag>(builder, NorrorelTranslateToken.Report_Font, x => x.Font, x => x.FontSize, x => Task.FromResult(FontSize = (float)x.Value));
            ReportSmartTagHelper.AddBoldUnderlineItalic<ReportTableParameterSmartTag>(builder, x => x.FontBold, x => Task.FromResult(FontBold = x), x => x.FontUnderline, x => Task.FromResult(FontUnderline = x), x => x.FontItalic, x => Task.FromResult(FontItalic = x));
            // Index and column font editors are wired the same way as the main font, each through
            // its own size and style setters.
            ReportSmartTagHelper.AddFontAndSizeEdit<ReportTableParameterSmartTag>(builder, NorrorelTranslateToken.Report_IndexFont, x => x.IndexFont, x => x.IndexFontSize, x => Task.FromResult(IndexFontSize = (float)x.Value));
            ReportSmartTagHelper.AddBoldUnderlineItalic<ReportTableParameterSmartTag>(builder, x => x.IndexFontBold, x => Task.FromResult(IndexFontBold = x), x => x.IndexFontUnderline, x => Task.FromResult(IndexFontUnderline = x), x => x.IndexFontItalic, x => Task.FromResult(IndexFontItalic = x));
            ReportSmartTagHelper.AddFontAndSizeEdit<ReportTableParameterSmartTag>(builder, NorrorelTranslateToken.Report_ColumnFont, x => x.ColumnFont, x => x.ColumnFontSize, x => Task.FromResult(ColumnFontSize = (float)x.Value));
            ReportSmartTagHelper.AddBoldUnderlineItalic<ReportTableParameterSmartTag>(builder, x => x.ColumnFontBold, x => Task.FromResult(ColumnFontBold = x), x => x.ColumnFontUnderline, x => Task.FromResult(ColumnFontUnderline = x), x => x.ColumnFontItalic, x => Task.FromResult(ColumnFontItalic = x));
            // The colour editors bind straight to the NorrorelColor properties. Clearing a colour
            // therefore stores null through the setter.
            builder.AddFieldColorEdit(NorrorelTranslateToken.Report_HeaderBackgroundColor, x => x.HeaderBackgroundColor, DisplayWidth.Normal);
            builder.AddFieldColorEdit(NorrorelTranslateToken.Report_AlternateRowColor, x => x.AlternateRowColor, DisplayWidth.Normal);
            builder.AddFieldColorEdit(NorrorelTranslateToken.Report_RowColor, x => x.RowColor, DisplayWidth.Normal);
            builder.AddFieldCheckBox(NorrorelTranslateToken.Report_InsertWhitespaceBelowTable, x => x.InsertWhitespaceBelowTable);
            builder.AddFieldCheckBox(NorrorelTranslateToken.Report_KeepTogether, x => x.RowsKeepTogether);
            builder.AddFieldCheckBox(NorrorelTranslateToken.Report_RepeatHeadersOnEachPage, x => x.RepeatHeaders);
            // Any change to ShowBorders clears UnderlineHeader if it was true, whether borders are
            // being switched on or off. The callback returns true.
            builder.AddFieldCheckBox(NorrorelTranslateToken.Report_ShowBorders, x => x.ShowBorders, showBordersCheckBoxValue =>
            {
                ShowBorders = showBordersCheckBoxValue;
                if (UnderlineHeader ?? false)
                    UnderlineHeader = false;
                return Task.FromResult(true);
            });
            // UnderlineHeader is read-only whenever ShowBorders is true. Together with the
            // callback above, turning borders on clears the header underline and locks it, while
            // turning them off clears it but leaves it editable.
            builder.AddFieldCheckBox(NorrorelTranslateToken.Report_UnderlineHeader, x => x.UnderlineHeader).WithDynamicIsReadOnly(() => (bool)ShowBorders);
            // The numeric fields bind directly to the nullable integer properties, with no
            // user-edit callbacks.
            builder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnHeight, x => x.ColumnHeight, DisplayWidth.Small);
            builder.AddFieldNumericInt(NorrorelTranslateToken.Report_RowHeight, x => x.RowHeight, DisplayWidth.Small);
            builder.AddFieldNumericInt(NorrorelTranslateToken.Report_RowExtraWhiteSpace, x => x.RowExtraWhiteSpace, DisplayWidth.Small);
            builder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnValueWidth, x => x.ColumnValueWidth, DisplayWidth.Small);
            builder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnSpacerWidth, x => x.ColumnSpacerWidth, DisplayWidth.Small);

            #endregion

            // Setting the entity last makes every field added above read from and write to this
            // smart tag's properties.
            builder.Entity = this;

            // Exposes the finished form so the smart tag view can render it.
            FormContext = builder;
        }
    }
}
