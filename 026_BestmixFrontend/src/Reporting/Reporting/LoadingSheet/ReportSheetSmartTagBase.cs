/*
 * Provides an abstract smart-tag view model for a report designer item that edits the layout of a
 * table. Every setting is read and written by property name through GetPropertyValue and
 * SetPropertyValue, so the designer item itself holds the values. Nullable flags and numbers are
 * stored as they are. Colours are converted between NorrorelColor and System.Drawing.Color. Each
 * font group is held as a single font object that all of its name, size and style properties
 * share. InitializeBaseControls builds the form editors, and their change callbacks write back
 * through these same setters.
 */
using System.Drawing;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Drawing;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet;

public abstract class ReportSheetSmartTagBase : SmartTagViewModelBase
{
    /// <summary>
    /// This is a plain auto-property and is not stored on the designer item. InitializeBaseControls
    /// reads it only once, so it must be set before that call for the material-weight field to be
    /// hidden.
    /// </summary>
    public bool ShowMaterialWeights { get; set; } = true;

    public ReportSheetSmartTagBase(XtraReportDiagramItem reportModel) : base(reportModel)
    {
    }

    public INorrorelFormContext? FormContext { get; set; }

    #region Table properties

    public bool? InsertWhitespaceBelowTable
    {
        // The "as bool?" cast gives null both when nothing is stored and when the stored value is
        // of another type. The nullable properties below behave the same way.
        get => GetPropertyValue(nameof(InsertWhitespaceBelowTable)) as bool?;
        set => SetPropertyValue(nameof(InsertWhitespaceBelowTable), value);
    }

    public bool? RowsKeepTogether
    {
        get => GetPropertyValue(nameof(RowsKeepTogether)) as bool?;
        set => SetPropertyValue(nameof(RowsKeepTogether), value);
    }

    public bool? RepeatHeaders
    {
        get => GetPropertyValue(nameof(RepeatHeaders)) as bool?;
        set => SetPropertyValue(nameof(RepeatHeaders), value);
    }

    public int? RowExtraWhiteSpace
    {
        get => GetPropertyValue(nameof(RowExtraWhiteSpace)) as int?;
        set => SetPropertyValue(nameof(RowExtraWhiteSpace), value);
    }

    public int? RowHeight
    {
        get => GetPropertyValue(nameof(RowHeight)) as int?;
        set => SetPropertyValue(nameof(RowHeight), value);
    }

    /// <summary>
    /// Each of these three decimal settings is null until it is set. Together with the
    /// material-weight setting, they back the numeric fields under the number-of-decimals title.
    /// </summary>
    public int? NumberOfDecimalsForValuesSmallerThan10
    {
        get => GetPropertyValue(nameof(NumberOfDecimalsForValuesSmallerThan10)) as int?;
        set => SetPropertyValue(nameof(NumberOfDecimalsForValuesSmallerThan10), value);
    }

    public int? NumberOfDecimalsForValuesBetween10And100
    {
        get => GetPropertyValue(nameof(NumberOfDecimalsForValuesBetween10And100)) as int?;
        set => SetPropertyValue(nameof(NumberOfDecimalsForValuesBetween10And100), value);
    }

    public int? NumberOfDecimalsForValuesGreaterOrEqualThan100
    {
        get => GetPropertyValue(nameof(NumberOfDecimalsForValuesGreaterOrEqualThan100)) as int?;
        set => SetPropertyValue(nameof(NumberOfDecimalsForValuesGreaterOrEqualThan100), value);
    }

    public int? NumberOfDecimalsForMaterialWeights
    {
        get => GetPropertyValue(nameof(NumberOfDecimalsForMaterialWeights)) as int?;
        set => SetPropertyValue(nameof(NumberOfDecimalsForMaterialWeights), value);
    }

    public int? ColumnSpacerWidth
    {
        get => GetPropertyValue(nameof(ColumnSpacerWidth)) as int?;
        set => SetPropertyValue(nameof(ColumnSpacerWidth), value);
    }

    public int? ColumnValueWidth
    {
        get => GetPropertyValue(nameof(ColumnValueWidth)) as int?;
        set => SetPropertyValue(nameof(ColumnValueWidth), value);
    }

    public bool? ShowBorders
    {
        get => GetPropertyValue(nameof(ShowBorders)) as bool?;
        set => SetPropertyValue(nameof(ShowBorders), value);
    }

    public NorrorelColor HeaderBackgroundColor
    {
        // Colours are stored as System.Drawing.Color. A null NorrorelColor is passed on as null
        // instead of being converted.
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

    /// <summary>
    /// The table font's name, size, bold, underline and italic all share one stored DXFont under
    /// the key "Font". The getter assumes a DXFont is stored there: otherwise the cast yields null,
    /// and reading Name throws.
    /// </summary>
    public NorrorelFont Font
    {
        get => new((GetPropertyValue(nameof(Font)) as DXFont).Name);
        // The setter rebuilds the whole DXFont. It keeps the current size and style by reading
        // FontSize, FontBold, FontUnderline and FontItalic before the new font replaces the old
        // one. For example, with Arial 10 bold stored, setting Font to Tahoma stores Tahoma at 10
        // with the style built from bold true, underline false and italic false.
        set => SetPropertyValue(nameof(Font),
            new DXFont(value.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, FontItalic)));
    }

    public float FontSize
    {
        // Size is read from the shared "Font" entry, not from a key of its own, so changing the
        // size replaces the whole DXFont.
        get => (GetPropertyValue(nameof(Font)) as DXFont).Size;
        set => SetPropertyValue(nameof(Font),
            new DXFont(Font.FontName, value, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, FontItalic)));
    }

    public bool FontBold
    {
        get => (GetPropertyValue(nameof(Font)) as DXFont).Bold;
        // Only the bold flag changes here. The name, the size and the other two style flags are
        // copied from the currently stored font.
        set => SetPropertyValue(nameof(Font),
            new DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(value, FontUnderline, FontItalic)));
    }

    public bool FontUnderline
    {
        get => (GetPropertyValue(nameof(Font)) as DXFont).Underline;
        set => SetPropertyValue(nameof(Font), new DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, value, FontItalic)));
    }

    public bool FontItalic
    {
        get => (GetPropertyValue(nameof(Font)) as DXFont).Italic;
        set => SetPropertyValue(nameof(Font), new DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, value)));
    }

    public bool? UnderlineHeader
    {
        get => GetPropertyValue(nameof(UnderlineHeader)) as bool?;
        set => SetPropertyValue(nameof(UnderlineHeader), value);
    }

    /// <summary>
    /// The row font uses the same shared-object scheme as the table font, but it stores a
    /// System.Drawing.Font and tolerates an empty entry. In that case RowFont wraps a null name,
    /// the size falls back to 9.75 and every style flag reads false.
    /// </summary>
    public NorrorelFont RowFont
    {
        get => new((GetPropertyValue(nameof(RowFont)) as Font)?.Name);
        set => SetPropertyValue(nameof(RowFont),
            new Font(value.FontName, RowFontSize, ReportSmartTagHelper.GetFontStyle(RowFontBold, RowFontUnderline, RowFontItalic)));
    }

    public float RowFontSize
    {
        // With no row font stored, setting RowFontBold to true creates a Font at size 9.75 that is
        // bold, not underlined and not italic.
        get => (GetPropertyValue(nameof(RowFont)) as Font)?.Size ?? 9.75f;
        set => SetPropertyValue(nameof(RowFont),
            new Font(RowFont.FontName, value, ReportSmartTagHelper.GetFontStyle(RowFontBold, RowFontUnderline, RowFontItalic)));
    }

    public bool RowFontBold
    {
        get => (GetPropertyValue(nameof(RowFont)) as Font)?.Bold ?? false;
        set => SetPropertyValue(nameof(RowFont),
            new Font(RowFont.FontName, RowFontSize, ReportSmartTagHelper.GetFontStyle(value, RowFontUnderline, RowFontItalic)));
    }

    public bool RowFontUnderline
    {
        get => (GetPropertyValue(nameof(RowFont)) as Font)?.Underline ?? false;
        set => SetPropertyValue(nameof(RowFont),
            new Font(RowFont.FontName, RowFontSize, ReportSmartTagHelper.GetFontStyle(RowFontBold, value, RowFontItalic)));
    }

    public bool RowFontItalic
    {
        get => (GetPropertyValue(nameof(RowFont)) as Font)?.Italic ?? false;
        set => SetPropertyValue(nameof(RowFont),
            new Font(RowFont.FontName, RowFontSize, ReportSmartTagHelper.GetFontStyle(RowFontBold, RowFontUnderline, value)));
    }

    /// <summary>
    /// The column font follows exactly the row-font scheme, under its own "ColumnFont" key, with
    /// the same 9.75 and false fallbacks.
    /// </summary>
    public NorrorelFont ColumnFont
    {
        get => new((GetPropertyValue(nameof(ColumnFont)) as Font)?.Name);
        set => SetPropertyValue(nameof(ColumnFont),
            new Font(value.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, ColumnFontItalic)));
    }

    public float ColumnFontSize
    {
        get => (GetPropertyValue(nameof(ColumnFont)) as Font)?.Size ?? 9.75f;
        set => SetPropertyValue(nameof(ColumnFont),
            new Font(ColumnFont.FontName, value, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, ColumnFontItalic)));
    }

    public bool ColumnFontBold
    {
        get => (GetPropertyValue(nameof(ColumnFont)) as Font)?.Bold ?? false;
        set => SetPropertyValue(nameof(ColumnFont),
            new Font(ColumnFont.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(value, ColumnFontUnderline, ColumnFontItalic)));
    }

    public bool ColumnFontUnderline
    {
        get => (GetPropertyValue(nameof(ColumnFont)) as Font)?.Underline ?? false;
        set => SetPropertyValue(nameof(ColumnFont),
            new Font(ColumnFont.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, value, ColumnFontItalic)));
    }

    public bool ColumnFontItalic
    {
        get => (GetPropertyValue(nameof(ColumnFont)) as Font)?.Italic ?? false;
        set => SetPropertyValue(nameof(ColumnFont),
            new Font(ColumnFont.FontName, ColumnFontSize, ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, value)));
    }

    #endregion

    /// <summary>
    /// The constraint on T lets each x =&gt; x.Property selector bind to the concrete smart tag.
    /// The change callbacks assign to this instance rather than to x. Fields are added in the order
    /// of the calls.
    /// </summary>
    public void InitializeBaseControls<T>(NorrorelFormContext<T> ctx) where T : ReportSheetSmartTagBase
    {
        ctx.LabelWidth = 300;

        ctx.AddFieldTitle(BestmixToken.Report_NumberOfDecimals);

        // Visibility is fixed from ShowMaterialWeights at the time this runs, so later changes to
        // that flag do not show or hide the field.
        ctx.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimalsForMaterialWeights,
                x => x.NumberOfDecimalsForMaterialWeights, DisplayWidth.Chars12_5)
            .WithIsVisible(ShowMaterialWeights);

        ctx.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimalsForValuesSmallerThan10,
                x => x.NumberOfDecimalsForValuesSmallerThan10, DisplayWidth.Chars12_5);

        ctx.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimalsForValuesBetween10And100,
                x => x.NumberOfDecimalsForValuesBetween10And100, DisplayWidth.Chars12_5);

        ctx.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimalsForValuesGreaterOrEqualThan100,
                x => x.NumberOfDecimalsForValuesGreaterOrEqualThan100, DisplayWidth.Chars12_5);

        ctx.AddFieldTitle(NorrorelTranslateToken.Report_TableDesign);

        // Each font editor gets the name and size selectors. Its size callback converts the edited
        // value to float and assigns FontSize, which in turn rebuilds the stored DXFont with the
        // current name and style.
        ReportSmartTagHelper.AddFontAndSizeEdit(ctx, NorrorelTranslateToken.Report_Font, x => x.Font,
            x => x.FontSize,
            x => Task.FromResult(FontSize = (float)x.Value));

        // The three style toggles each go through their own property setter. Each setter rebuilds
        // the font from the other two flags, so toggling one flag keeps the others.
        ReportSmartTagHelper.AddBoldUnderlineItalic(ctx, x => x.FontBold, x => Task.FromResult(FontBold = x),
            x => x.FontUnderline, x => Task.FromResult(FontUnderline = x),
            x => x.FontItalic, x => Task.FromResult(FontItalic = x));

        ReportSmartTagHelper.AddFontAndSizeEdit(ctx, NorrorelTranslateToken.Report_RowFont, x => x.RowFont,
            x => x.RowFontSize,
            x => Task.FromResult(RowFontSize = (float)x.Value));

        ReportSmartTagHelper.AddBoldUnderlineItalic(ctx, x => x.RowFontBold, x => Task.FromResult(RowFontBold = x),
            x => x.RowFontUnderline, x => Task.FromResult(RowFontUnderline = x),
            x => x.RowFontItalic, x => Task.FromResult(RowFontItalic = x));

        ReportSmartTagHelper.AddFontAndSizeEdit(ctx, NorrorelTranslateToken.Report_ColumnFont, x => x.ColumnFont,
            x => x.ColumnFontSize,
            x => Task.FromResult(ColumnFontSize = (float)x.Value));

        ReportSmartTagHelper.AddBoldUnderlineItalic(ctx, x => x.ColumnFontBold, x => Task.FromResult(ColumnFontBold = x),
            x => x.ColumnFontUnderline, x => Task.FromResult(ColumnFontUnderline = x),
            x => x.ColumnFontItalic, x => Task.FromResult(ColumnFontItalic = x));

        // The colour editors bind to the NorrorelColor properties, and those properties convert to
        // and from System.Drawing.Color on each read and write.
        ctx.AddFieldColorEdit(NorrorelTranslateToken.Report_HeaderBackgroundColor, x => x.HeaderBackgroundColor);

        ctx.AddFieldColorEdit(NorrorelTranslateToken.Report_AlternateRowColor, x => x.AlternateRowColor);

        ctx.AddFieldColorEdit(NorrorelTranslateToken.Report_RowColor, x => x.RowColor);

        ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_InsertWhitespaceBelowTable, x => x.InsertWhitespaceBelowTable);

        ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_KeepTogether, x => x.RowsKeepTogether);

        ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_RepeatHeadersOnEachPage, x => x.RepeatHeaders);

        // The callback stores the new border setting and then clears UnderlineHeader whenever it
        // was true. Because the border value is not checked, unchecking borders clears the header
        // underline as well as checking it does.
        ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_ShowBorders, x => x.ShowBorders,
            showBordersCheckBoxValue =>
            {
                ShowBorders = showBordersCheckBoxValue;
                if (UnderlineHeader ?? false) UnderlineHeader = false;
                return Task.FromResult(true);
            });

        // The underline checkbox is read-only while borders are shown. ShowBorders must hold a
        // value whenever this is evaluated, because Value on a null bool? throws
        // InvalidOperationException.
        ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_UnderlineHeader, x => x.UnderlineHeader)
            .WithDynamicIsReadOnly(() => ShowBorders.Value);

        // The row height, extra whitespace and column width fields bind to nullable int
        // properties. Each of these stays null on the designer item until a value is written.
        ctx.AddFieldNumericInt(NorrorelTranslateToken.Report_RowHeight, x => x.RowHeight,
            DisplayWidth.Chars12_5);

        ctx.AddFieldNumericInt(NorrorelTranslateToken.Report_RowExtraWhiteSpace, x => x.RowExtraWhiteSpace,
            DisplayWidth.Chars12_5);

        ctx.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnSpacerWidth, x => x.ColumnSpacerWidth,
            DisplayWidth.Chars12_5);

        ctx.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnValueWidth, x => x.ColumnValueWidth,
            DisplayWidth.Chars12_5);

        ctx.MaxHeight = 300;
    }
}
