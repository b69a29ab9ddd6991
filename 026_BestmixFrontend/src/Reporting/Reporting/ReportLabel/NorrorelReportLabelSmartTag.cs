/*
 * Smart tag view model for a report label. The constructor builds a form context with an
 * indentation title and a spin field for NumberOfPixelsToIndent, then makes this object the form's
 * entity so edits reach its properties. Object and Level read and write the label's Text and Level
 * bindings, while the indent is kept as a plain property value.
 */
using System.Linq.Expressions;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.Reporting.Reporting.ReportLabel;

public class NorrorelReportLabelSmartTag : SmartTagViewModelBase
{
    public INorrorelFormContext FormContext
    {
        get;
        set;
    }

    public NorrorelReportLabelSmartTag(XtraReportDiagramItem reportModel) : base(reportModel)
    {
        // Largest indent offered by the spin field, passed after the lower value 0.
        var maxOffset = 100;
        var formContext = new NorrorelFormContext<NorrorelReportLabelSmartTag>();
        
        //Indenteren
        formContext.AddFieldTitle(NorrorelTranslateToken.Report_Indentation);

        formContext.AddFieldNumericSpin(NorrorelTranslateToken.Report_NumberOfPixelsToIndent, x => x.NumberOfPixelsToIndent, DisplayWidth._150,
            0, maxOffset, 5);

        formContext.Entity = this;

        FormContext = formContext;
    }

    public string Object
    {
        get
        {
            return GetBindingValue("Text") as string;
        }
        set
        {
            SetBindingValue("Text", value);
        }
    }

    public string Level
    {
        get
        {
            return GetBindingValue("Level") as string;
        }
        set
        {
            SetBindingValue("Level", value);
        }
    }

    public int? NumberOfPixelsToIndent
    {
        get
        {
            // The as int? cast turns a missing or non-int value into null, so the spin field shows
            // no value instead of failing.
            return GetPropertyValue("NumberOfPixelsToIndent") as int?;
        }
        set
        {
            SetPropertyValue("NumberOfPixelsToIndent", value);
        }
    }
}
