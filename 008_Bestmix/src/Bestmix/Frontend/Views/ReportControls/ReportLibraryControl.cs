/*
 * Multilingual report label built on NorrorelReportPropertyControl, typed to the Library domain
 * object and its ListLibrary list object. It supplies the key property name, a 200 by 23 default
 * size, the toolbox image and the designer text. That text is the referenced library's description
 * in the report's language.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using DevExpress.XtraReports.UserDesigner;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Reports.ReportProperty;

namespace Bestmix.Frontend.Views.ReportControls;

/// <summary>
/// A Bestmix library control showing multilingual text on a report
/// </summary>
[ToolboxItem(true)]
[DisplayName("Report label multilingual")]
[XRToolboxSubcategory(toolboxCategory: -1, subcategory: 1)]
public class ReportLibraryControl : NorrorelReportPropertyControl<Library, ListLibrary>
{
    #region Properties

    public override string ForeignkeyPropertyName => "Id";

    public override Size DefaultSize => new(200, 23);

    public override NorrorelImage Image => BestmixImage.Library_Label;

    /// <summary>
    /// Shows an empty string, not "No data", when there is no reference object or description.
    /// </summary>
    public override string GetDesignTimeText() => ReferenceObject?.Description?.GetText(LanguageId) ?? "";

    #endregion
}
