/*
 * Smart-tag view model for the loading sheet, with a bold flag and four column widths as nullable
 * properties. Each property is read and written by name through the base property store. The
 * constructor adds the base controls first and these sheet-specific fields after them, so the
 * specific fields appear below the shared ones.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet;
public class ReportLoadingSheetSmartTag : ReportSheetSmartTagBase
{
    public bool? ScaleBold
    {
        // The as cast yields null when the stored value is missing or is not a bool, so the
        // checkbox shows it as unset.
        get => GetPropertyValue("ScaleBold") as bool?;
        set => SetPropertyValue("ScaleBold", value);
    }
    public int? ColumnMaterialCodeWidth
    {
        get => GetPropertyValue("ColumnMaterialCodeWidth") as int?;
        set => SetPropertyValue("ColumnMaterialCodeWidth", value);
    }
    public int? ColumnMaterialDescriptionWidth
    {
        get => GetPropertyValue("ColumnMaterialDescriptionWidth") as int?;
        set => SetPropertyValue("ColumnMaterialDescriptionWidth", value);
    }
    public int? ColumnMaterialWeightWidthAsFed
    {
        get => GetPropertyValue("ColumnMaterialWeightWidthAsFed") as int?;
        set => SetPropertyValue("ColumnMaterialWeightWidthAsFed", value);
    }
    public int? ColumnMaterialWeightWidthOnDM
    {
        get => GetPropertyValue("ColumnMaterialWeightWidthOnDM") as int?;
        set => SetPropertyValue("ColumnMaterialWeightWidthOnDM", value);
    }

    public ReportLoadingSheetSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel)
    {
        // Entity points the form at this instance, whose properties the field lambdas read and
        // write. FormContext is assigned only after the form is complete.
        var form = new NorrorelFormContext<ReportLoadingSheetSmartTag>();
        this.InitializeBaseControls(form);
        form.AddFieldCheckBox(BestmixToken.Report_AccumulatedAmountsBold, x => x.ScaleBold);
        form.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialCodeWidth, x => x.ColumnMaterialCodeWidth, DisplayWidth.Width150);
        form.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialDescriptionWidth, x => x.ColumnMaterialDescriptionWidth, DisplayWidth.Width150);
        form.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialWeightWidthAsFed, x => x.ColumnMaterialWeightWidthAsFed, DisplayWidth.Width150);
        form.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialWeightWidthOnDM, x => x.ColumnMaterialWeightWidthOnDM, DisplayWidth.Width150);
        form.Entity = this;
        FormContext = form;
    }
}
