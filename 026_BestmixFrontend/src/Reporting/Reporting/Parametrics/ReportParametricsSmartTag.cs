/*
 * Smart-tag view model for the parametrics report. It derives directly from the designer's
 * SmartTagViewModelBase and holds its own FormContext. Decimal counts, widths and show flags are
 * stored by name and read back as nullable values, and the four colors convert between
 * NorrorelColor and System.Drawing.Color. All font settings share one stored Font value, so each
 * font setter rebuilds the whole DXFont from the changed part plus the others read through their
 * getters.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.Parametrics;

public class ReportParametricsSmartTag : SmartTagViewModelBase
{
    /// <summary>
    /// Holds the form built in the constructor; unlike the loading-sheet tags, which get
    /// FormContext from their base, this class declares it itself.
    /// </summary>
    public INorrorelFormContext FormContext { get; set; }
    public int? RowExtraWhiteSpace
    {
        get => GetPropertyValue("RowExtraWhiteSpace") as int?;
        set => SetPropertyValue("RowExtraWhiteSpace", value);
    }

    public int? NumberOfDecimalsForXaxis
    {
        get => GetPropertyValue("NumberOfDecimalsForXaxis") as int?;
        set => SetPropertyValue("NumberOfDecimalsForXaxis", value);
    }
    public int? NumberOfDecimalsForYaxis
    {
        get => GetPropertyValue("NumberOfDecimalsForYaxis") as int?;
        set => SetPropertyValue("NumberOfDecimalsForYaxis", value);
    }
    public int? NumberOfDecimalsForZaxis
    {
        get => GetPropertyValue("NumberOfDecimalsForZaxis") as int?;
        set => SetPropertyValue("NumberOfDecimalsForZaxis", value);
    }
    public int? ColumnSpacerWidth
    {
        get => GetPropertyValue("ColumnSpacerWidth") as int?;
        set => SetPropertyValue("ColumnSpacerWidth", value);
    }
    public int? ColumnValueWidth
    {
        get => GetPropertyValue("ColumnValueWidth") as int?;
        set => SetPropertyValue("ColumnValueWidth", value);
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
    public bool? ShowUnit
    {
        get => GetPropertyValue("ShowUnit") as bool?;
        set => SetPropertyValue("ShowUnit", value);
    }
    public bool? ShowBorders
    {
        get => GetPropertyValue("ShowBorders") as bool?;
        set => SetPropertyValue("ShowBorders", value);
    }
    public NorrorelFont Font
    {
        // Only the family name goes into NorrorelFont; size and style come from the separate
        // getters below. This getter expects Font to hold a DXFont, because the result of the as
        // cast is used directly.
        get => new((GetPropertyValue("Font") as DevExpress.Drawing.DXFont).Name);
        // Rebuilds the font with the new name and keeps the current size and the style made from
        // the bold, underline and italic getters.
        set => SetPropertyValue("Font", new DevExpress.Drawing.DXFont(value.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, FontItalic)));
    }
    public float FontSize
    {
        get => (GetPropertyValue("Font") as DevExpress.Drawing.DXFont).Size;
        // Example: with Arial 10 bold stored, setting 12 creates a DXFont of Arial, size 12, with
        // the style GetDXFontStyle(true, false, false) returns.
        set => SetPropertyValue("Font", new DevExpress.Drawing.DXFont(Font.FontName, value, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, FontItalic)));
    }
    public bool FontBold
    {
        get => (GetPropertyValue("Font") as DevExpress.Drawing.DXFont).Bold;
        // Each style setter changes one flag and passes the other two as currently stored, so
        // toggling bold keeps underline and italic.
        set => SetPropertyValue("Font", new DevExpress.Drawing.DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(value, FontUnderline, FontItalic)));
    }
    public bool FontUnderline
    {
        get => (GetPropertyValue("Font") as DevExpress.Drawing.DXFont).Underline;
        set => SetPropertyValue("Font", new DevExpress.Drawing.DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, value, FontItalic)));
    }
    public bool FontItalic
    {
        get => (GetPropertyValue("Font") as DevExpress.Drawing.DXFont).Italic;
        set => SetPropertyValue("Font", new DevExpress.Drawing.DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, value)));
    }
    public NorrorelColor HeaderBackgroundColor
    {
        // The as cast turns a missing or non-Color entry into null before it is converted.
        get => NorrorelColor.FromDrawingColor(GetPropertyValue("HeaderBackgroundColor") as System.Drawing.Color?);
        // A null color is stored as null through the null-conditional call rather than converted.
        set => SetPropertyValue("HeaderBackgroundColor", value?.ToDrawingColor());
    }
    public NorrorelColor SubHeaderBackgroundColor
    {
        get => NorrorelColor.FromDrawingColor(GetPropertyValue("SubHeaderBackgroundColor") as System.Drawing.Color?);
        set => SetPropertyValue("SubHeaderBackgroundColor", value?.ToDrawingColor());
    }
    public NorrorelColor AlternateRowColor
    {
        get => NorrorelColor.FromDrawingColor(GetPropertyValue("AlternateRowColor") as System.Drawing.Color?);
        set => SetPropertyValue("AlternateRowColor", value?.ToDrawingColor());
    }
    public NorrorelColor RowColor
    {
        get => NorrorelColor.FromDrawingColor(GetPropertyValue("RowColor") as System.Drawing.Color?);
        set => SetPropertyValue("RowColor", value?.ToDrawingColor());
    }

    public ReportParametricsSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel)
    {
        // Labels get 300 units of width, and the form's height is limited to 300.
        var form = new NorrorelFormContext<ReportParametricsSmartTag>()
        {
            LabelWidth = 300,
            MaxHeight = 300
        };
        // Fields appear in the order they are added, under two titles: decimal counts first, then
        // table design.
        form.AddFieldTitle(BestmixToken.Report_NumberOfDecimals);
        form.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimalsForXaxis, x => x.NumberOfDecimalsForXaxis, DisplayWidth.Width150);
        form.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimalsForYaxis, x => x.NumberOfDecimalsForYaxis, DisplayWidth.Width150);
        form.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimalsForZaxis, x => x.NumberOfDecimalsForZaxis, DisplayWidth.Width150);
        form.AddFieldTitle(NorrorelTranslateToken.Report_TableDesign);
        // The size callback writes through the FontSize setter, casting the editor value to float,
        // so the stored DXFont is rebuilt rather than a separate size being saved. The lambdas are
        // marked async but contain no await, so they run synchronously.
        form.AddFontAndSizeEdit<ReportParametricsSmartTag>(NorrorelTranslateToken.Report_Font, x => x.Font, x => x.FontSize, async x => FontSize = (float)x.Value);
        // Each style toggle goes through its property setter, which rebuilds the whole font with
        // the other two flags unchanged.
        form.AddBoldUnderlineItalic(x => x.FontBold, async x => FontBold = x, x => x.FontUnderline, async x => FontUnderline = x, x => x.FontItalic, async x => FontItalic = x);
        form.AddFieldColorEdit(NorrorelTranslateToken.Report_HeaderBackgroundColor, x => x.HeaderBackgroundColor);
        form.AddFieldColorEdit(BestmixToken.Report_SubHeaderBackgroundColor, x => x.SubHeaderBackgroundColor);
        form.AddFieldColorEdit(NorrorelTranslateToken.Report_AlternateRowColor, x => x.AlternateRowColor);
        form.AddFieldColorEdit(NorrorelTranslateToken.Report_RowColor, x => x.RowColor);
        form.AddFieldNumericInt(NorrorelTranslateToken.Report_RowExtraWhiteSpace, x => x.RowExtraWhiteSpace, DisplayWidth.Width150);
        form.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnSpacerWidth, x => x.ColumnSpacerWidth, DisplayWidth.Width150);
        form.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnValueWidth, x => x.ColumnValueWidth, DisplayWidth.Width150);
        form.AddFieldCheckBox(BestmixToken.Report_ShowCode, x => x.ShowCode);
        form.AddFieldCheckBox(BestmixToken.Report_ShowDescription, x => x.ShowDescription);
        form.AddFieldCheckBox(BestmixToken.Report_ShowUnit, x => x.ShowUnit);
        form.AddFieldCheckBox(NorrorelTranslateToken.Report_ShowBorders, x => x.ShowBorders);
        // Entity points the form at this instance so the field lambdas act on its properties;
        // FormContext is set only once the form is complete.
        form.Entity = this;
        FormContext = form;
    }
}
