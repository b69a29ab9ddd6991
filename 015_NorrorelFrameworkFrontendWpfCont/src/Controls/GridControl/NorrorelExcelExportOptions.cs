/*
 * Customizes XLSX export of the grid. Gridlines are turned off, and every exported cell goes
 * through OnCustomizeCell. That handler gives DateTime values a short date format. For columns
 * whose grid field allows custom text formatting, it also replaces string and MultiLanguageText
 * values with the output of HtmlHelper.GetTextFromHtml.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;
using Norrorel.Framework.Helpers;
using DevExpress.Export;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Grid.Printing;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;

public class NorrorelExcelExportOptions : XlsxExportOptionsEx
{
    public NorrorelExcelExportOptions()
    {
        ShowGridLines = false;

        // Subscribing in the constructor ties the handler to this options instance, and each
        // branch sets Handled so the exporter applies the changed format or value.
        CustomizeCell += OnCustomizeCell;
    }

    private void OnCustomizeCell(CustomizeCellEventArgs args)
    {
        if (args.Value is DateTime)
        {
            args.Formatting.FormatType = FormatType.DateTime;
            // "d" is the .NET standard short date pattern, so the time of day is not shown in the
            // exported cell.
            args.Formatting.FormatString = "d";
            args.Handled = true;
        }

        // The grid field comes from a plain NorrorelGridColumn or from the column inside a
        // BandedColumnWrapper; for any other column, or args that are not
        // CustomizeCellEventArgsExtended, gridField is null and both text branches below are
        // skipped.
        var gridField = (args as CustomizeCellEventArgsExtended)?.Column is NorrorelGridColumn norrorelGridColumn
            ? norrorelGridColumn.NorrorelGridField
            : (((args as CustomizeCellEventArgsExtended)?.Column is BandedColumnWrapper bandedColumnWrapper
                ? bandedColumnWrapper.Column
                : null) as NorrorelGridColumn)
            ?.NorrorelGridField;

        if (args.Value is string && gridField?.AllowTextCustomFormatting == true)
        {
            var stringHtml = HtmlHelper.GetTextFromHtml(args.Value.ToString());
            args.Value = stringHtml;
            args.Handled = true;
        }

        if (args.Value is MultiLanguageText && gridField?.AllowTextCustomFormatting == true)
        {
            // For MultiLanguageText only its Text is used, so the exported cell holds a plain
            // string instead of the object.
            var stringHtml =
                HtmlHelper.GetTextFromHtml((args.Value as MultiLanguageText)?.Text
                    ?.ToString());
            args.Value = stringHtml;
            args.Handled = true;
        }
    }
}
