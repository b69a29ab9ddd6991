/*
 * Holds shared helpers for report smart tag forms. They convert bold, underline and italic flags
 * into font style bit masks and drawing sizes into WPF sizes. They list the binding expressions
 * that lead to collections of a given element type, and add font and text style editors to a form
 * context. CreateBindingExpressions walks the data source's top-level properties, then recurses
 * through SearchForMatchingCollection into list element types and into report properties marked
 * for the smart tag, building bracketed dotted paths.
 */
using System.Collections;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using System.Drawing;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Reporting.Reports.Table;
using System.Linq.Expressions;
using DevExpress.Drawing;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Dtos;
using System.Collections.Generic;

namespace Bestmix.Frontend.Reporting.Helpers;

public static class ReportSmartTagHelper
{
    /// <summary>
    /// Bits are bold 1, italic 2 and underline 4. For example, bold plus underline gives 5 and all
    /// three give 7.
    /// </summary>
    public static FontStyle GetFontStyle(bool bold, bool underline, bool italic)
    {
        return (FontStyle)((bold ? 1 : 0) | (underline ? 4 : 0) | (italic ? 2 : 0));
    }

    public static DXFontStyle GetDXFontStyle(bool bold, bool underline, bool italic)
    {
        // Builds the same bit mask for DXFontStyle, taking italic from the enum value and bold and
        // underline as literal bits.
        return (DXFontStyle)((bold ? 1 : 0) | (underline ? 4 : 0) | (italic ? (int)DXFontStyle.Italic : 0));
    }

    public static System.Windows.Size ToWpfSize(this Size size) => new(size.Width, size.Height);
    
    /// <summary>
    /// Returns null only for a null data source, and otherwise a list that may be empty. A
    /// top-level property whose type is itself an IEnumerable of TVal is added as [Name] and is not
    /// searched further.
    /// </summary>
    public static List<string>? CreateBindingExpressions<TVal>(NorrorelReportDataSource? ds)
    {
        if (ds is null)
            return null;

        var m = new List<string>();

        foreach (var propType in ds.PropertyTypes)
        {
            var expName = $"[{propType.Key}]";

            if (propType.Value.Is<IEnumerable<TVal>>())
                m.Add(expName);
            else
                SearchForMatchingCollection<TVal>(expName, ds.ForDomainTypeName,
                    propType.Value, m);
        }

        return m;
    }

    /// <summary>
    /// Searches depth first. For a list type, the element type is searched under the same prefix
    /// before the type's own report properties. For example, a property [A] whose report property B
    /// is an IEnumerable of TVal yields [A].[B].
    /// </summary>
    private static void SearchForMatchingCollection<TVal>(
        string prefix,
        string forDomainTypeName,
        Type t, List<string> matches)
    {
        if (t.IsList<object>())
            SearchForMatchingCollection<TVal>(prefix, forDomainTypeName, ReportControlHelper.GetCollectionType(t), matches);

        // Follows only properties flagged to show in the smart tag for the given domain type. A
        // type with no class info, or with no such properties, ends this branch.
        var r = t.GetClassInfo()?.GetReportProperties(forDomainTypeName, ReportPropertyAttribute.ShowReportProperty.InSmartTag);

        if (r.IsNullOrEmpty())
            return;

        foreach (var item in r)
        {
            var expName = $"{prefix}.[{item.ReportPropertyName}]";
            
            if (item.FieldPropInfo.PropertyType.Is<IEnumerable<TVal>>())
                matches.Add(expName);
            else
                SearchForMatchingCollection<TVal>(expName, forDomainTypeName,
                    item.FieldPropInfo.PropertyType, matches);
        }
    }

    public static void AddFontAndSizeEdit<T>(this NorrorelFormContext<T> ctx, NorrorelTranslateToken token, 
        Expression<Func<T, object>> fontBinding, Expression<Func<T, object>> fontSizeBinding, Func<double?, Task> onEdit)
    {
        // Limits the font size spin to 6 through 72 and passes the same onEdit callback for both
        // of the spin's edit callbacks.
        const int fieldMinimumFontSize = 6;
        const int fieldMaximumFontSize = 72;

        ctx.AddFieldFontEdit(token, fontBinding, DisplayWidth.Auto);
        
        ctx.AddFieldNumericSpin(NorrorelTranslateToken.Empty, fontSizeBinding, 
            DisplayWidth.Column150, 
            fieldMinimumFontSize, fieldMaximumFontSize, 2, false, onEdit, onEdit);
    }
    
    public static void AddBoldUnderlineItalic<T>(this NorrorelFormContext<T> ctx,
        Expression<Func<T, object>> boldBinding, Func<bool, Task>? onBoldEdit, 
        Expression<Func<T, object>> underlineBinding, Func<bool, Task>? onUnderlineEdit, 
        Expression<Func<T, object>> italicBinding, Func<bool, Task>? onItalicEdit)
    {
        // Gives the bold, underline and italic check boxes the same indentation of 25, one per
        // flag, in that order.
        const int indentation = 25;

        ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_Bold, boldBinding, onBoldEdit).WithIndentation(indentation);
        ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_Underline, underlineBinding, onUnderlineEdit).WithIndentation(indentation);
        ctx.AddFieldCheckBox(NorrorelTranslateToken.Report_Italic, italicBinding, onItalicEdit).WithIndentation(indentation);
    }
}
