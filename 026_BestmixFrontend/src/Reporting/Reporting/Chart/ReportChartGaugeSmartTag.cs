/*
 * Editor view model for a gauge chart in the report designer. Each public property reads and
 * writes a value in the report item's property store through GetPropertyValue and
 * SetPropertyValue, sometimes under a different key such as GaugeFont or GaugeMinimum. The
 * constructor fills in defaults, then builds a form context field by field, binding each field to
 * one of these properties. Finally it makes this object the form's entity. Nutrient choices come
 * from the API once and are cached in _nutrients.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Reporting;
using DevExpress.Drawing;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Collections.Generic;
using System.Linq.Expressions;
using BaseControls = Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Reporting.Reporting.Chart
{
    /// <summary>
    /// this is the editor view model for the report diagram item
    /// </summary>
    /// <seealso cref="DevExpress.Xpf.Reports.UserDesigner.SmartTags.SmartTagViewModelBase" />
    public class ReportChartGaugeSmartTag : ReportChartSmartTagBase
    {
        /// <summary>
        /// The choices for this value are the binding expressions built from the report's data
        /// source in the constructor.
        /// </summary>
        public string? ReportBindingExpression
        {
            get => GetPropertyValue(nameof(ReportBindingExpression)) as string;
            set => SetPropertyValue(nameof(ReportBindingExpression), value);
        }

        public string? AnalysisBaseName
        {
            get => GetPropertyValue(nameof(AnalysisBaseName)) as string;
            set => SetPropertyValue(nameof(AnalysisBaseName), value);
        }

        public int? NutrientId
        {
            get => GetPropertyValue(nameof(NutrientId)) as int?;
            set => SetPropertyValue(nameof(NutrientId), value);
        }
        public int? LibaryId
        {
            get => GetPropertyValue(nameof(LibaryId)) as int?;
            set => SetPropertyValue(nameof(LibaryId), value);
        }

        public NorrorelFont Font
        {
            // Font and FontSize share one stored DXFont under GaugeFont. With nothing stored, the
            // name falls back to Times New Roman and the size to 10.
            get => new NorrorelFont((GetPropertyValue("GaugeFont") as DXFont)?.Name ?? "Times New Roman");
            // Keeps the current FontSize, so with Arial 12 stored, setting Font to Verdana stores
            // Verdana 12.
            set => SetPropertyValue("GaugeFont", new DXFont(value.FontName, FontSize));
        }
        public float FontSize
        {
            get => (GetPropertyValue("GaugeFont") as DXFont)?.Size ?? 10f;
            // Keeps the current font name but always stores Regular style, so setting 14 on a
            // stored Arial 12 gives Arial 14 Regular.
            set => SetPropertyValue("GaugeFont", new DXFont(Font.FontName, value, DXFontStyle.Regular));
        }

        public bool? ShowTarget
        {
            get => GetPropertyValue(nameof(ShowTarget)) as bool?;
            set => SetPropertyValue(nameof(ShowTarget), value);
        }
        public string? ShowConstraintsName
        {
            get => GetPropertyValue(nameof(ShowConstraintsName)) as string;
            set => SetPropertyValue(nameof(ShowConstraintsName), value);
        }
        public NorrorelColor WithinConstraintsColor
        {
            get => NorrorelColor.FromHexValueOrName(GetPropertyValue("WithinConstraintsColorName") as string);
            // Colors are stored as hex strings; a null color stores null.
            set => SetPropertyValue("WithinConstraintsColorName", value?.ToHexValue());
        }
        public NorrorelColor OutsideConstraintsColor
        {
            get => NorrorelColor.FromHexValueOrName(GetPropertyValue("OutsideConstraintsColorName") as string);
            set => SetPropertyValue("OutsideConstraintsColorName", value?.ToHexValue());
        }
        public double? Minimum
        {
            get => GetPropertyValue("GaugeMinimum") as double?;
            // Stored under GaugeMinimum; the form's lower-range field edits it.
            set => SetPropertyValue("GaugeMinimum", value);
        }
        public double? Maximum
        {
            get => GetPropertyValue("GaugeMaximum") as double?;
            set => SetPropertyValue("GaugeMaximum", value);
        }
        public NorrorelColor TargetColor
        {
            get => NorrorelColor.FromHexValueOrName(GetPropertyValue("TargetColorName") as string);
            set => SetPropertyValue("TargetColorName", value?.ToHexValue());
        }

        /// <summary>
        /// Nutrient list cache, filled by GetReferenceObjects on first use.
        /// </summary>
        private IList<ListNutrient>? _nutrients;

        public ReportChartGaugeSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel, builderServices)
        {
            var ctx = new NorrorelFormContext<ReportChartGaugeSmartTag>();

            InitializeBaseControls(ctx);

            // These defaults apply only when nothing is stored yet, so values already stored on
            // the report item are kept.
            if (AnalysisBaseName is null)
                AnalysisBaseName = BestmixFormulaNutrientValueType.OnProduct.Name;

            if (ShowConstraintsName is null)
                ShowConstraintsName = BestmixReportChartShowConstraints.None.Name;

            ctx.AddFieldTitle(NorrorelTranslateToken.Report_DataSource);

            // Builds the binding expressions for ReportRationAnalysisValue from the report's data
            // source. The as cast passes null when the data source is not a
            // NorrorelReportDataSource.
            var rationAnalysisBindings = ReportSmartTagHelper.CreateBindingExpressions<ReportRationAnalysisValue>(
                reportModel.DataSource as NorrorelReportDataSource);

            var reportBindingExpressionTypeCtx = new NorrorelGridContext<string>();
            // The rows are plain strings, so the single column shows each string itself through x
            // => x.
            reportBindingExpressionTypeCtx.AddFieldLabel(NorrorelTranslateToken.Value, x => x).WidthInStars = 1;

            reportBindingExpressionTypeCtx.LookupDisplayMember = "";
            reportBindingExpressionTypeCtx.LookupValueMember = "";
            reportBindingExpressionTypeCtx.ShowColumnHeaders = false;
            reportBindingExpressionTypeCtx.ShowAutoFilterRow = false;
            reportBindingExpressionTypeCtx.Items = rationAnalysisBindings;
            reportBindingExpressionTypeCtx.EmptyStatesManager.ViewSize = Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Hide;

            // The callback's assignment expression yields the new value, so the returned task
            // carries the value just stored.
            ctx.AddFieldLookupedit(
                NorrorelTranslateToken.Report_Databinding,
                x => x.ReportBindingExpression,
                reportBindingExpressionTypeCtx,
                DisplayWidth.Form,
                x => Task.FromResult(ReportBindingExpression = x));


            var enums = FormulaNutrientConstraintHelper.GetAll(false);
            ctx.AddFieldEnumLookup(BestmixToken.Field_AnalysisBase,
                x => x.AnalysisBaseName,
                enums,
                OnAnalysisBaseChanged,
                DisplayWidth.Auto);

            // The first call to GetReferenceObjects happens here, so constructing the tag waits
            // for the nutrient list. The lookup stores the chosen nutrient's Id in NutrientId.
            var referenceObjectCtx = CtxBuilder.CreateLookupEditContext(GetReferenceObjects()).WithLookupValueMember(x => x.Id);
            referenceObjectCtx.EmptyStatesManager.ViewSize = Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Hide;
            ctx.AddFieldLookupedit(
                BestmixDomainType.Nutrient.TranslateToken,
                x => x.NutrientId,
                referenceObjectCtx,
                DisplayWidth.Form,
                OnNutrientIdChanged);

            ctx.AddFieldTitle(NorrorelTranslateToken.Report_ChooseProperties);
            ctx.AddFieldCheckBox(BestmixToken.Report_ShowTarget, x => x.ShowTarget);

            ctx.AddFieldColorEdit(BestmixToken.Report_TargetColor, x => x.TargetColor);

            var constraints = BestmixReportChartShowConstraints.GetAll();
            ctx.AddFieldEnumLookup(BestmixToken.Report_ShowConstraints,
                      x => x.ShowConstraintsName,
                      constraints,
                      OnShowConstraintsChanged,
                      DisplayWidth.Auto);

            ctx.AddFieldColorEdit(BestmixToken.Report_WithinConstraintsColor, x => x.WithinConstraintsColor);
            ctx.AddFieldColorEdit(BestmixToken.Report_OutsideConstraintsColor, x => x.OutsideConstraintsColor);

            // These two fields edit the stored GaugeMinimum and GaugeMaximum values.
            ctx.AddFieldNumeric(BestmixToken.Report_LowerRange, x => x.Minimum, DisplayWidth.Auto);
            ctx.AddFieldNumeric(BestmixToken.Report_UpperRange, x => x.Maximum, DisplayWidth.Auto);

            ctx.AddFieldTitle(NorrorelTranslateToken.Report_GraphDesign);

            var librariesCtx = builderServices.GridContextBuilder.CreateLookupEditContext(GetTexts()).WithLookupValueMember(x => x.Id);
            // Choices come from GetTexts, and the selected entry's Id is stored in LibaryId. The
            // callback returns the stored value.
            ctx.AddFieldLookupedit(NorrorelTranslateToken.Report_Caption, x => x.LibaryId, librariesCtx, DisplayWidth.Form, libraryId =>
            {
                LibaryId = libraryId;
                return Task.FromResult(LibaryId);
            });

            // Font and size share one edit. Its callback writes only FontSize, which rebuilds the
            // stored font with the current name.
            ReportSmartTagHelper.AddFontAndSizeEdit(
                ctx,
                NorrorelTranslateToken.Report_Font,
                x => x.Font,
                x => x.FontSize,
                x => Task.FromResult(FontSize = (float)x.Value));

            // Makes this smart tag the object whose properties the form's bound fields read and
            // write.
            ctx.Entity = this;
            FormContext = ctx;
        }

        private async Task OnAnalysisBaseChanged(string arg)
        {
            // Only stores the chosen name; the returned task is complete once the assignment is
            // done.
            AnalysisBaseName = arg;
        }

        private Task OnNutrientIdChanged(int? nutrientId)
        {
            NutrientId = nutrientId;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fetches on the first call only: RunSync blocks the calling thread until the API returns
        /// the list, and ??= keeps it for later calls. If the API gives null, nothing is cached and
        /// the next call fetches again.
        /// </summary>
        private IList<ListNutrient> GetReferenceObjects()
        {
            return _nutrients ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListNutrient>());
        }

        private async Task OnShowConstraintsChanged(string arg)
        {
            // Stores the name of the chosen constraint display option.
            ShowConstraintsName = arg;
        }
    }
}
