/*
 * Base rich-text report control for label layout components. Serialized ids pick a layout
 * component, nutrient, allergen and claim sets, a language and parameters. At run time the
 * component is fetched from the report's LabelDataSource through its list-object retriever, and
 * its description becomes the control's text. Subclasses can turn the control's font, colors and
 * alignment into a LabelStyle, and load HTML content, which is converted to RTF.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Helpers;
using DevExpress.Utils.Serializing;
using DevExpress.XtraReports.UI;
using System.ComponentModel;


namespace Bestmix.Reporting.Common
{
  /// <summary>
  /// The selection ids are nullable so an unset choice is null; they are shown and serialized with
  /// the layout but not offered for data binding.
  /// </summary>
  public class ReportLayoutControlBase : XRRichText
  {
    [DisplayName("LayoutComponentId")]
    [Category("LayoutComponent")]
    [Browsable(true)]
    [Bindable(false)]
    [XtraSerializableProperty]
    public int? LayoutComponentId { get; set; }

    [DisplayName("NutrientSetId")]
    [Category("NutrientSet")]
    [Browsable(true)]
    [Bindable(false)]
    [XtraSerializableProperty]
    public int? NutrientSetId { get; set; }

    [DisplayName("NutrientSetForRiId")]
    [Category("NutrientSetForRi")]
    [Browsable(true)]
    [Bindable(false)]
    [XtraSerializableProperty]
    public int? NutrientSetForRiId { get; set; }

    [DisplayName("AllergenSetId")]
    [Category("AllergenSet")]
    [Browsable(true)]
    [Bindable(false)]
    [XtraSerializableProperty]
    public int? AllergenSetId { get; set; }

    [DisplayName("ClaimSetId")]
    [Category("ClaimSet")]
    [Browsable(true)]
    [Bindable(false)]
    [XtraSerializableProperty]
    public int? ClaimSetId { get; set; }


    [DisplayName("LanguageId")]
    [Category("LayoutComponent")]
    [Browsable(true)]
    [Bindable(false)]
    [XtraSerializableProperty]
    public int? LanguageId { get; set; }

    /// <summary>
    /// Defaults to the main-and-extra-languages option and is passed, together with LanguageId,
    /// into the print settings.
    /// </summary>
    [DisplayName("LabelLanguageOptionName")]
    [Category("LayoutComponent")]
    [Browsable(true)]
    [Bindable(false)]
    [XtraSerializableProperty]
    public string LabelLanguageOptionName { get; set; } = BestmixLabelLanguageOption.MainAndExtraLanguages.Name;

    [DisplayName("ParameterIds")]
    [Category("Parameter")]
    [Browsable(true)]
    [Bindable(false)]
    [XtraSerializableProperty]
    public string ParameterIds { get; set; }

    [Browsable(false)]
    public override string Text
    {
      // Falls back to "No data" when no component resolves, e.g. when the id is unset or the
      // report has no data source.
      get { return LayoutComponent?.DescriptionOrNoDescription ?? "No data"; }
    }

    [Browsable(false)]
    public LabelDeclaration DeclarationIds
    {
      // The as cast makes this null when the data source is missing or is not a LabelDataSource.
      get { return (Report.DataSource as LabelDataSource)?.DeclarationIds; }
    }

    [Browsable(false)]
    public LabelPrintSettings PrintSettings
    {
      // Built anew on every read from the data source's settings (null if there are none), this
      // control's language option and its language id.
      get { return LabelPrintSettings.CreatePrintSettings((Report.DataSource as LabelDataSource)?.PrintSettings, LabelLanguageOptionName, LanguageId); }
    }

    protected LabelStyle GetOverrideStyle()
    {
       var overrideFont = new NorrorelFont(Font.Name);
        // The cast truncates toward zero, e.g. 8.75 pt becomes 8.
        var overrideFontSize = (int)Font.Size;
      // Colors become #AARRGGBB hex, e.g. opaque red gives #FFFF0000.
      var overrideForeColor = NorrorelColor.FromHexValueOrName($"#{ForeColor.A:X2}{ForeColor.R:X2}{ForeColor.G:X2}{ForeColor.B:X2}");
      var overrideBackgroundColor = NorrorelColor.FromHexValueOrName($"#{BackColor.A:X2}{BackColor.R:X2}{BackColor.G:X2}{BackColor.B:X2}");
      
        // Every left alignment, and any value not matched below, maps to Left; the vertical part
        // of the alignment is dropped.
        var overrideAlignment = NorrorelAlignment.Left;
        if (TextAlignment == DevExpress.XtraPrinting.TextAlignment.TopCenter || TextAlignment == DevExpress.XtraPrinting.TextAlignment.MiddleCenter || TextAlignment == DevExpress.XtraPrinting.TextAlignment.BottomCenter)
        {
           overrideAlignment = NorrorelAlignment.Center;
        }
        else if (TextAlignment == DevExpress.XtraPrinting.TextAlignment.TopRight || TextAlignment == DevExpress.XtraPrinting.TextAlignment.MiddleRight || TextAlignment == DevExpress.XtraPrinting.TextAlignment.BottomRight )
        {
           overrideAlignment = NorrorelAlignment.Right;
        }
        else if (TextAlignment == DevExpress.XtraPrinting.TextAlignment.TopJustify || TextAlignment == DevExpress.XtraPrinting.TextAlignment.MiddleJustify || TextAlignment == DevExpress.XtraPrinting.TextAlignment.BottomJustify)
        {
           overrideAlignment = NorrorelAlignment.Justify;
        }

        var overrideStyle = new LabelStyle(overrideFont, overrideFontSize, overrideForeColor, overrideBackgroundColor, Font.Bold, Font.Underline, Font.Italic, overrideAlignment);
        return overrideStyle;

    }

    [Browsable(false)]
    public ListLayoutComponent LayoutComponent
    {
      get
      {
        var dataSource = (LabelDataSource) Report.DataSource;
        // A non-null data source of another type throws at the cast above; a missing source or id
        // gives null.
        return Report.DataSource != null && LayoutComponentId != null ? dataSource.ListObjectRetriever.Get<ListLayoutComponent>((int) LayoutComponentId) : null;
      }
    }

    protected void SetHtml(string html)
    {
      // Blank or whitespace HTML leaves the current Rtf as it is.
      if (!string.IsNullOrWhiteSpace(html))
        Rtf = RichTextHelper.ConvertHtmlToRtf(html);
    }
  }
}
