/*
 * Smart-tag view model for the transposed loading sheet. It stores a step column width and five
 * flags by name in the base property store and edits them through a form built after the base
 * controls. Unlike the plain loading sheet it has no per-column material widths; each material
 * column is switched on or off with a flag.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet;

public class ReportLoadingSheetTransposedSmartTag : ReportSheetSmartTagBase
{
    /// <summary>
    /// Reads back null when no int is stored under this name, which leaves the numeric field empty.
    /// </summary>
    public int? ColumnStepWidth
    {
        get => GetPropertyValue("ColumnStepWidth") as int?;
        set => SetPropertyValue("ColumnStepWidth", value);
    }
    public bool? ScaleBold
    {
        get => GetPropertyValue("ScaleBold") as bool?;
        set => SetPropertyValue("ScaleBold", value);
    }
    public bool? ShowMaterialWeightOnDM
    {
        get => GetPropertyValue("ShowMaterialWeightOnDM") as bool?;
        set => SetPropertyValue("ShowMaterialWeightOnDM", value);
    }
    public bool? ShowCode
    {
        get => GetPropertyValue("ShowCode") as bool?;
        set => SetPropertyValue("ShowCode", value);
    }
    public bool? ShowDescription
    {
        get => GetPropertyValue("ShowDescription") as bool?;
        set => SetPropertyValue("ShowDescription", value);
    }
    public bool? ShowMaterialWeightAsFed
    {
        get => GetPropertyValue("ShowMaterialWeightAsFed") as bool?;
        set => SetPropertyValue("ShowMaterialWeightAsFed", value);
    }

    public ReportLoadingSheetTransposedSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel)
    {
        var form = new NorrorelFormContext<ReportLoadingSheetTransposedSmartTag>();
        this.InitializeBaseControls(form);
        // The form order differs from the property order: the on-DM weight checkbox is added last,
        // after the as-fed one, so it shows at the bottom.
        form.AddFieldNumericInt(BestmixToken.Report_ColumnStepWidth, x => x.ColumnStepWidth, DisplayWidth.Width150);
        form.AddFieldCheckBox(BestmixToken.Report_AccumulatedAmountsBold, x => x.ScaleBold);
        form.AddFieldCheckBox(BestmixToken.Report_ShowMaterialCode, x => x.ShowCode);
        form.AddFieldCheckBox(BestmixToken.Report_ShowMaterialDescription, x => x.ShowDescription);
        form.AddFieldCheckBox(BestmixToken.Report_ShowMaterialWeightAsFed, x => x.ShowMaterialWeightAsFed);
        form.AddFieldCheckBox(BestmixToken.Report_ShowMaterialWeightOnDM, x => x.ShowMaterialWeightOnDM);
        // The form is bound to this instance only after all fields exist, and then it is published
        // through FormContext.
        form.Entity = this;
        FormContext = form;
    }
}
