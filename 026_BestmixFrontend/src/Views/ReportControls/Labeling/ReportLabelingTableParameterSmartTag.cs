/*
 * Serves as the view model for a smart tag in the DevExpress report designer, where the user picks
 * a table-typed parameter and sets how its table is drawn. The constructor loads the parameter
 * list once and finds the currently selected table parameter. It then makes ParameterSettings
 * match that table's columns before building the form, because the form adds one group of fields
 * per setting. Picking another parameter in the lookup runs the same sync and replaces FormContext
 * with a new form. Every property is read and written by name through the base class's
 * GetPropertyValue and SetPropertyValue. Each font property rebuilds the whole font from its
 * current parts.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Reporting;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Drawing;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    /// <summary>
    /// Exposes the designer element's table settings as typed properties so the generic form
    /// builder can bind editors to them with lambda expressions.
    /// </summary>
    public class ReportLabelingTableParameterSmartTag : SmartTagViewModelBase
    {
        private readonly XtraReportDiagramItem _reportModel;
        private readonly IGridContextBuilder _ctxBuilder;
        /// <summary>
        /// Cache of every ListParameter from the API. It stays null until the first call to
        /// GetReferenceObjects.
        /// </summary>
        private IList<ListParameter> _parameters;

        /// <summary>
        /// Resolved from the current application on each access, not captured at construction.
        /// </summary>
        private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

        /// <summary>
        /// Replaced whenever the selected parameter changes, so any holder of the old instance
        /// keeps the old form.
        /// </summary>
        public INorrorelFormContext FormContext { get; set; }

        public ReportLabelingTableParameterSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel)
        {
            _reportModel = reportModel;
            _ctxBuilder = builderServices.GridContextBuilder;

            // ParameterId is read from the element before anything else. If nothing is selected or
            // the id is not in the list, parameter is null and the sync below clears all settings.
            var parameter = GetReferenceObjects().SingleOrDefault(x => x.Id == ParameterId);
            // This must run before CreateFormContext, because the form builds one field group per
            // ParameterSettings entry and would otherwise show stale or missing columns.
            SyncParameterSettingsWithTableParameter(parameter?.TableData);
            FormContext = CreateFormContext(_reportModel, _ctxBuilder, parameter);
        }

        public object Entity { get; set; }

        /// <summary>
        /// Blocks on the API call the first time only. Later calls reuse the cached list, so this
        /// instance never sees parameters added on the server after that.
        /// </summary>
        public IList<ListParameter> GetReferenceObjects() => _parameters ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListParameter>());

        /// <summary>
        /// Builds the form in a fixed sequence: the parameter lookup, then the table design
        /// options, then one indented group per parameter setting. Entity is set to this instance
        /// so every binding lambda reads and writes this object.
        /// </summary>
        private NorrorelFormContext<ReportLabelingTableParameterSmartTag> CreateFormContext(XtraReportDiagramItem reportModel, IGridContextBuilder ctxBuilder, ListParameter parameter)
        {
            // Passed unchanged as 1 to each order spin editor. It is never incremented.
            var autoCounter = 1;
            // Indents sub-options so they sit under the heading or field they belong to.
            var generalIndentation = 25;

            var leftEditWidth = 300;

            var ctx = new NorrorelFormContext<ReportLabelingTableParameterSmartTag>(null)
            {
                LabelWidth = 300,
                MaxHeight = 300
            };

            ctx.AddFieldTitle(BestmixToken.UiLabel_TableParameter);
            var paramLookupCtx = _ctxBuilder.CreateLookupEditContext(GetReferenceObjects())
                .WithLookupValueMember(x => x.Id);

            // Limits the lookup to parameters whose data type name equals the Table type, so only
            // table parameters can be chosen.
            paramLookupCtx.FixedFilter = new NorrorelFilter<ListParameter>(x => x.DataTypeName, NorrorelFilterOperator.EqualTo, NorrorelDataType.Table.Name);

            // OnParameterIdChanged handles the new selection instead of a plain binding, because a
            // new table needs resynced settings and a rebuilt form.
            ctx.AddFieldLookupedit(BestmixDomainType.Parameter.TranslateToken, (ReportLabelingTableParameterSmartTag x) => x.ParameterId, paramLookupCtx, (Norrorel.Framework.Enums.DisplayWidth)leftEditWidth, OnParameterIdChanged);

            ctx.AddFieldTitle(NorrorelTranslateToken.Report_TableDesign);
            ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_ShowTableTitle, x => x.ShowTableTitle);

            // The size callback writes through the property setter. The cast turns the editor's
            // value into the float that the font constructor needs, and the setter keeps the
            // current name and style.
            ReportSmartTagHelper.AddFontAndSizeEdit(ctx, NorrorelTranslateToken.Report_TableTitleFont, x => x.TableTitleFont, x => x.TableTitleFontSize, x => Task.FromResult(TableTitleFontSize = (float)x.Value));
            ReportSmartTagHelper.AddBoldUnderlineItalic(ctx, x => x.TableTitleFontBold, x => Task.FromResult(TableTitleFontBold = x), x => x.TableTitleFontUnderline, x => Task.FromResult(TableTitleFontUnderline = x), x => x.TableTitleFontItalic, x => Task.FromResult(TableTitleFontItalic = x));

            ReportSmartTagHelper.AddFontAndSizeEdit(ctx, NorrorelTranslateToken.Report_DataFont, x => x.Font, x => x.FontSize, x => Task.FromResult(FontSize = (float)x.Value));
            ReportSmartTagHelper.AddBoldUnderlineItalic(ctx, x => x.FontBold, x => Task.FromResult(FontBold = x), x => x.FontUnderline, x => Task.FromResult(FontUnderline = x), x => x.FontItalic, x => Task.FromResult(FontItalic = x));

            ReportSmartTagHelper.AddFontAndSizeEdit(ctx, NorrorelTranslateToken.Report_IndexFont, x => x.IndexFont, x => x.IndexFontSize, x => Task.FromResult(IndexFontSize = (float)x.Value));
            ReportSmartTagHelper.AddBoldUnderlineItalic(ctx, x => x.IndexFontBold, x => Task.FromResult(IndexFontBold = x), x => x.IndexFontUnderline, x => Task.FromResult(IndexFontUnderline = x), x => x.IndexFontItalic, x => Task.FromResult(IndexFontItalic = x));
            ctx.AddFieldColorEdit(NorrorelTranslateToken.Report_TextColor, x => x.IndexTextColor, (Norrorel.Framework.Enums.DisplayWidth)leftEditWidth).WithIndentation(generalIndentation);

            ReportSmartTagHelper.AddFontAndSizeEdit(ctx, NorrorelTranslateToken.Report_ColumnFont, x => x.ColumnFont, x => x.ColumnFontSize, x => Task.FromResult(ColumnFontSize = (float)x.Value));
            ReportSmartTagHelper.AddBoldUnderlineItalic(ctx, x => x.ColumnFontBold, x => Task.FromResult(ColumnFontBold = x), x => x.ColumnFontUnderline, x => Task.FromResult(ColumnFontUnderline = x), x => x.ColumnFontItalic, x => Task.FromResult(ColumnFontItalic = x));

            ctx.AddFieldColorEdit(NorrorelTranslateToken.Report_HeaderBackgroundColor, x => x.HeaderBackgroundColor, (Norrorel.Framework.Enums.DisplayWidth)leftEditWidth);
            ctx.AddFieldColorEdit(NorrorelTranslateToken.Report_AlternateRowColor, x => x.AlternateRowColor, (Norrorel.Framework.Enums.DisplayWidth)leftEditWidth);
            ctx.AddFieldColorEdit(NorrorelTranslateToken.Report_RowColor, x => x.RowColor, (Norrorel.Framework.Enums.DisplayWidth)leftEditWidth);

            ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_RepeatHeadersOnEachPage, x => x.RepeatHeaders);
            // The custom callback stores the new ShowBorders value and clears UnderlineHeader
            // whenever it was true, whether borders are being switched on or off.
            ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_ShowBorders, x => x.ShowBorders, task =>
            {
                ShowBorders = task;

                if (UnderlineHeader == true)
                    UnderlineHeader = false;
                return Task.FromResult(true);
            });
            // Underline Header is locked while borders are shown. The cast unboxes ShowBorders, so
            // it expects that value to be set.
            ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_UnderlineHeader, x => x.UnderlineHeader).WithDynamicIsReadOnly(() => (bool)ShowBorders);

            ctx.AddFieldNumericInt(NorrorelTranslateToken.Report_HeaderRowHeight, x => x.HeaderRowHeight, DisplayWidth.TwoMicro);
            ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_WrapText, x => x.AllowHeaderWrapping).WithIndentation(generalIndentation);

            ctx.AddFieldNumericInt(NorrorelTranslateToken.Report_DataRowHeight, x => x.DataRowHeight, DisplayWidth.TwoMicro);
            ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_WrapText, x => x.AllowTextWrapping).WithIndentation(generalIndentation);

            ctx.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnSpacerWidth, x => x.ColumnSpacerWidth, DisplayWidth.TwoMicro);

            ctx.AddFieldTitle(BestmixDomainType.Parameter.TranslateTokenPlural);

            // Groups appear in Order sequence, but each binding uses the entry's position in the
            // unsorted list. For example, with A at index 0 (Order 2) and B at index 1 (Order 1),
            // B's group is shown first and bound to index 1.
            foreach (var setting in ParameterSettings.OrderBy(x => x.Order))
            {
                // The index is captured in a fresh local on each pass, so each group's lambdas
                // point at their own entry.
                var index = ParameterSettings.IndexOf(setting);
                ctx.AddFieldLabel(setting.Parameter.DisplayToken);
                ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_ShowParameter, x => x.ParameterSettings[index].ShowParameter).WithIndentation(generalIndentation);
                // Changing one order value renumbers all other entries through
                // ParameterOrderChanged, which keeps the orders distinct.
                ctx.AddFieldNumericSpin(NorrorelTranslateToken.Report_Order, x => x.ParameterSettings[index].Order, Norrorel.Framework.Enums.DisplayWidth.TwoMicro, autoCounter, null, 1, true, _ => ParameterOrderChanged(setting)).WithIndentation(generalIndentation);
                ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_ShowColumnHeader, x => x.ParameterSettings[index].ShowColumnHeader).WithIndentation(generalIndentation);
                ctx.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnWidth, x => x.ParameterSettings[index].ColumnWidth, DisplayWidth.TwoMicro).WithIndentation(generalIndentation);
            }

            // Set last, after all fields have been added, so the bindings resolve against this
            // smart tag.
            ctx.Entity = this;
            return ctx;
        }

        /// <summary>
        /// Leaves the changed setting at its new Order and numbers the rest from 1 upward in their
        /// old order, skipping the changed value. Example: A=1, B=2, C=3 and C is set to 1; the
        /// others sort as A, B; autoId 1 matches and becomes 2, so A=2 and B=3. FormContext is not
        /// rebuilt here.
        /// </summary>
        private Task ParameterOrderChanged(TableParameterSmartTagSetting changedSetting)
        {
            // OrderBy buffers and sorts all other entries on the first MoveNext, so assigning
            // Order inside the loop does not change the iteration sequence.
            var otherParameters = ParameterSettings.Where(x => x != changedSetting).OrderBy(y => y.Order);

            var autoId = 1;
            foreach (var parameter in otherParameters)
            {
                // Skips the number held by the changed setting. If that number is above the count
                // of others, no skip happens and they simply get 1 to n.
                if (autoId == changedSetting.Order) autoId++;

                parameter.Order = autoId++;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the chosen id, resyncs the settings and swaps in a new form. Settings whose
        /// column ids also appear in the new table keep their values, because the sync matches
        /// entries by ParameterId.
        /// </summary>
        private Task OnParameterIdChanged(int? parameterId)
        {
            ParameterId = parameterId;
            var parameter = GetReferenceObjects().SingleOrDefault(x => x.Id == ParameterId);
            SyncParameterSettingsWithTableParameter(parameter?.TableData);
            FormContext = CreateFormContext(_reportModel, _ctxBuilder, parameter);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This property and the plain ones below forward to a same-named property of the element.
        /// Nullable results come from the "as" casts when the stored value is missing or of another
        /// type.
        /// </summary>
        public int? ParameterId
        {
            get => GetPropertyValue(nameof(ParameterId)) as int?;
            set => SetPropertyValue(nameof(ParameterId), value);
        }
        public int? ColumnSpacerWidth
        {
            get => GetPropertyValue(nameof(ColumnSpacerWidth)) as int?;
            set => SetPropertyValue(nameof(ColumnSpacerWidth), value);
        }
        public bool? ShowBorders
        {
            get => GetPropertyValue(nameof(ShowBorders)) as bool?;
            set => SetPropertyValue(nameof(ShowBorders), value);
        }

        /// <summary>
        /// The data font is stored as a DXFont, unlike the other fonts here, which use
        /// System.Drawing.Font. The getter exposes only the name, and the setter rebuilds the font
        /// with the current size and style.
        /// </summary>
        public NorrorelFont Font
        {
            get => new((GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Name);
            set => SetPropertyValue(nameof(Font),
                new DevExpress.Drawing.DXFont(
                    value.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, FontItalic)));
        }
        /// <summary>
        /// Each part of the data font is written by building a new DXFont from the other current
        /// parts. For example, setting FontBold to true on Arial 10 italic produces DXFont(Arial,
        /// 10, bold and italic).
        /// </summary>
        public float FontSize
        {
            get => (GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Size;
            set => SetPropertyValue(nameof(Font),
                new DevExpress.Drawing.DXFont(Font.FontName, value, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, FontItalic)));
        }
        public bool FontBold
        {
            get => (GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Bold;
            set => SetPropertyValue(nameof(Font), new DevExpress.Drawing.DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(value, FontUnderline, FontItalic)));
        }
        public bool FontUnderline
        {
            get => (GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Underline;
            set => SetPropertyValue(nameof(Font), new DevExpress.Drawing.DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, value, FontItalic)));
        }
        public bool FontItalic
        {
            get => (GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Italic;
            set => SetPropertyValue(nameof(Font), new DevExpress.Drawing.DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, value)));
        }

        /// <summary>
        /// The column font is kept under the element property named "HeaderFont". If no font is
        /// stored, the getters fall back to size 9.75 and false for every style flag.
        /// </summary>
        public NorrorelFont ColumnFont
        {
            get => new((GetPropertyValue("HeaderFont") as Font)?.Name);
            // Uses GetFontStyle instead of GetDXFontStyle, because this value is a
            // System.Drawing.Font.
            set => SetPropertyValue("HeaderFont", new Font(value.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, ColumnFontItalic)));
        }
        public float ColumnFontSize
        {
            get => (GetPropertyValue("HeaderFont") as Font)?.Size ?? 9.75f;
            set => SetPropertyValue("HeaderFont", new Font(ColumnFont.FontName, value, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, ColumnFontItalic)));
        }
        public bool ColumnFontBold
        {
            get => (GetPropertyValue("HeaderFont") as Font)?.Bold ?? false;
            set => SetPropertyValue("HeaderFont", new Font(ColumnFont.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(value, ColumnFontUnderline, ColumnFontItalic)));
        }
        public bool ColumnFontUnderline
        {
            get => (GetPropertyValue("HeaderFont") as Font)?.Underline ?? false;
            set => SetPropertyValue("HeaderFont", new Font(ColumnFont.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, value, ColumnFontItalic)));
        }
        public bool ColumnFontItalic
        {
            get => (GetPropertyValue("HeaderFont") as Font)?.Italic ?? false;
            set => SetPropertyValue("HeaderFont", new Font(ColumnFont.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, value)));
        }

        /// <summary>
        /// Works like the column font, under the element property named IndexFont, with the same
        /// 9.75 and false defaults.
        /// </summary>
        public NorrorelFont IndexFont
        {
            get => new((GetPropertyValue(nameof(IndexFont)) as Font)?.Name);
            set => SetPropertyValue(nameof(IndexFont), new Font(value.FontName, IndexFontSize, ReportSmartTagHelper.GetFontStyle(IndexFontBold, IndexFontUnderline, IndexFontItalic)));
        }
        public float IndexFontSize
        {
            get => (GetPropertyValue(nameof(IndexFont)) as Font)?.Size ?? 9.75f;
            set => SetPropertyValue(nameof(IndexFont), new Font(IndexFont.FontName, value, ReportSmartTagHelper.GetFontStyle(IndexFontBold, IndexFontUnderline, IndexFontItalic)));
        }
        public bool IndexFontBold
        {
            get => (GetPropertyValue(nameof(IndexFont)) as Font)?.Bold ?? false;
            set => SetPropertyValue(nameof(IndexFont), new Font(IndexFont.FontName, IndexFontSize, ReportSmartTagHelper.GetFontStyle(value, IndexFontUnderline, IndexFontItalic)));
        }
        public bool IndexFontUnderline
        {
            get => (GetPropertyValue(nameof(IndexFont)) as Font)?.Underline ?? false;
            set => SetPropertyValue(nameof(IndexFont), new Font(IndexFont.FontName, IndexFontSize, ReportSmartTagHelper.GetFontStyle(IndexFontBold, value, IndexFontItalic)));
        }
        public bool IndexFontItalic
        {
            get => (GetPropertyValue(nameof(IndexFont)) as Font)?.Italic ?? false;
            set => SetPropertyValue(nameof(IndexFont), new Font(IndexFont.FontName, IndexFontSize, ReportSmartTagHelper.GetFontStyle(IndexFontBold, IndexFontUnderline, value)));
        }
        /// <summary>
        /// Converts between NorrorelColor and System.Drawing.Color. Assigning null stores null.
        /// </summary>
        public NorrorelColor IndexTextColor
        {
            get => NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(IndexTextColor)) as Color?);
            set => SetPropertyValue(nameof(IndexTextColor), value?.ToDrawingColor());
        }

        /// <summary>
        /// Works like the column font, under the element property named TableTitleFont, with the
        /// same defaults.
        /// </summary>
        public NorrorelFont TableTitleFont
        {
            get => new((GetPropertyValue(nameof(TableTitleFont)) as Font)?.Name);
            set => SetPropertyValue(nameof(TableTitleFont), new Font(value.FontName, TableTitleFontSize, ReportSmartTagHelper.GetFontStyle(TableTitleFontBold, TableTitleFontUnderline, TableTitleFontItalic)));
        }
        public float TableTitleFontSize
        {
            get => (GetPropertyValue(nameof(TableTitleFont)) as Font)?.Size ?? 9.75f;
            set => SetPropertyValue(nameof(TableTitleFont), new Font(TableTitleFont.FontName, value, ReportSmartTagHelper.GetFontStyle(TableTitleFontBold, TableTitleFontUnderline, TableTitleFontItalic)));
        }
        public bool TableTitleFontBold
        {
            get => (GetPropertyValue(nameof(TableTitleFont)) as Font)?.Bold ?? false;
            set => SetPropertyValue(nameof(TableTitleFont), new Font(TableTitleFont.FontName, TableTitleFontSize, ReportSmartTagHelper.GetFontStyle(value, TableTitleFontUnderline, TableTitleFontItalic)));
        }
        public bool TableTitleFontUnderline
        {
            get => (GetPropertyValue(nameof(TableTitleFont)) as Font)?.Underline ?? false;
            set => SetPropertyValue(nameof(TableTitleFont), new Font(TableTitleFont.FontName, TableTitleFontSize, ReportSmartTagHelper.GetFontStyle(TableTitleFontBold, value, TableTitleFontItalic)));
        }
        public bool TableTitleFontItalic
        {
            get => (GetPropertyValue(nameof(TableTitleFont)) as Font)?.Italic ?? false;
            set => SetPropertyValue(nameof(TableTitleFont), new Font(TableTitleFont.FontName, TableTitleFontSize, ReportSmartTagHelper.GetFontStyle(TableTitleFontBold, TableTitleFontUnderline, value)));
        }

        /// <summary>
        /// These three colours use the same conversion as IndexTextColor, each under its own
        /// property name.
        /// </summary>
        public NorrorelColor HeaderBackgroundColor
        {
            get => NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(HeaderBackgroundColor)) as Color?);
            set => SetPropertyValue(nameof(HeaderBackgroundColor), value?.ToDrawingColor());
        }
        public NorrorelColor AlternateRowColor
        {
            get => NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(AlternateRowColor)) as Color?);
            set => SetPropertyValue(nameof(AlternateRowColor), value?.ToDrawingColor());
        }
        public NorrorelColor RowColor
        {
            get => NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(RowColor)) as Color?);
            set => SetPropertyValue(nameof(RowColor), value?.ToDrawingColor());
        }

        public bool? RepeatHeaders
        {
            get => GetPropertyValue(nameof(RepeatHeaders)) as bool?;
            set => SetPropertyValue(nameof(RepeatHeaders), value);
        }
        public bool? UnderlineHeader
        {
            get => GetPropertyValue(nameof(UnderlineHeader)) as bool?;
            set => SetPropertyValue(nameof(UnderlineHeader), value);
        }
        public bool? AllowTextWrapping
        {
            get => GetPropertyValue(nameof(AllowTextWrapping)) as bool?;
            set => SetPropertyValue(nameof(AllowTextWrapping), value);
        }
        public bool? AllowHeaderWrapping
        {
            get => GetPropertyValue(nameof(AllowHeaderWrapping)) as bool?;
            set => SetPropertyValue(nameof(AllowHeaderWrapping), value);
        }
        public int? HeaderRowHeight
        {
            get => GetPropertyValue(nameof(HeaderRowHeight)) as int?;
            set => SetPropertyValue(nameof(HeaderRowHeight), value);
        }
        public int? DataRowHeight
        {
            get => GetPropertyValue(nameof(DataRowHeight)) as int?;
            set => SetPropertyValue(nameof(DataRowHeight), value);
        }
        public bool? ShowTableTitle
        {
            get => GetPropertyValue(nameof(ShowTableTitle)) as bool?;
            set => SetPropertyValue(nameof(ShowTableTitle), value);
        }
        /// <summary>
        /// Holds one entry per column of the selected table parameter. The sync and reorder code
        /// change the entries and list in place, not by assigning a new list.
        /// </summary>
        public List<TableParameterSmartTagSetting> ParameterSettings { get => GetPropertyValue(nameof(ParameterSettings)) as List<TableParameterSmartTagSetting>; set => SetPropertyValue(nameof(ParameterSettings), value); }

        /// <summary>
        /// Makes ParameterSettings match the table's column ids. New ids get default entries
        /// ordered after the current maximum, and entries for ids no longer in the table are
        /// removed. Example: existing {5: Order 1, 7: Order 2} and table ids {7, 9}; 9 gets Order 3
        /// and 5 is dropped, leaving {7: 2, 9: 3}. Remaining orders are not renumbered, so gaps can
        /// stay.
        /// </summary>
        private void SyncParameterSettingsWithTableParameter(ParameterTableData tableData)
        {
            // Assigns a new empty list through the setter when the element has none, so the calls
            // below always have a list.
            ParameterSettings ??= new List<TableParameterSmartTagSetting>();
            if (tableData == null)
            {
                // With no table selected, every setting is dropped, so the form shows no parameter
                // groups.
                ParameterSettings.Clear();
                return;
            }
            var parameterIdsThatNeedSetting = tableData.ParameterIds.Select(x => x.ParameterId).ToHashSet();
            // This query and the Except below are lazy. OrderBy in AddRange buffers them all
            // before the first insert, so the list does not change while they are read.
            var parameterIdsThatAlreadyHaveSetting = ParameterSettings.Select(x => x.ParameterId);

            var parameterIdsThatMissingSetting = parameterIdsThatNeedSetting.Except(parameterIdsThatAlreadyHaveSetting);
            // New entries continue after the highest existing Order, or start at 1 when the list
            // is empty.
            var autoOrder = ParameterSettings.Any() ? ParameterSettings.Max(x => x.Order) + 1 : 1;
            // New columns are shown with a header and width 70 by default. autoOrder is captured
            // and incremented once per created entry.
            var newParameterSettings = parameterIdsThatMissingSetting.Select(id => new TableParameterSmartTagSetting { ParameterId = id, ShowParameter = true, ShowColumnHeader = true, ColumnWidth = 70, Order = autoOrder++ });
            ParameterSettings.AddRange(newParameterSettings.OrderBy(x => x.Order));

            // Runs after adding, so only entries whose ids are absent from the current table are
            // removed.
            ParameterSettings.RemoveAll(setting => !parameterIdsThatNeedSetting.Contains(setting.ParameterId));
        }
    }
}
