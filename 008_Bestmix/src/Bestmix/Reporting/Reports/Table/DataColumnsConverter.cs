/*
 * Supplies the drop-down of column names for report property editors. The names come from the item
 * type of one data table in a report data source, plus any calculated fields bound to that table.
 * The three converters share one set of static state. Initialize must store the data source and
 * calculated fields before Refresh picks a table and rebuilds the list, and the last table
 * refreshed applies to every converter. GetStandardValues builds the list on demand if it is still
 * null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Reporting;
using DevExpress.XtraReports.UI;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
namespace Bestmix.Reporting.Reports.Table;

public class RowDataColumnsConverter : DataColumnsConverter
{
    public RowDataColumnsConverter()
    {
    }
    

}

public class ColumnDataColumnsConverter : DataColumnsConverter
{
    public ColumnDataColumnsConverter()
    {
    }
}

public class ValueDataColumnsConverter : DataColumnsConverter
{
    public ValueDataColumnsConverter()
    {
        
    }
}


public abstract class DataColumnsConverter : StringConverter
{
    /// <summary>
    /// Names shown to the user, taken from the field info; this is null while no field info has
    /// been built.
    /// </summary>
    public static IEnumerable<string> DataColumns => DataColumnsFieldInfo?.Select(x => x.ReportPropertyName);
    public static IEnumerable<MetaModelFieldInfo> DataColumnsFieldInfo { get; set; }

    private static object _dataSource { get; set; }
    private static string _dataTableName { get; set; }
    private static CalculatedFieldCollection _calculatedFields { get; set; }



    public static void Initialize(object dataSource, CalculatedFieldCollection calculatedFields)
    {
        _dataSource = dataSource;
        _calculatedFields = calculatedFields;
    }

    public static void Refresh(string dataTableName)
    {
        _dataTableName = dataTableName;
        // Cleared first so that, if the rebuild throws, no list from the previous table remains.
        DataColumnsFieldInfo = null;
        InitializeDataColumns();
    }


    private static void InitializeDataColumns()
    {
        DataColumnsFieldInfo = GetDataColumns();
    }

    private static IEnumerable<MetaModelFieldInfo> GetDataColumns()
    {
        // With no data source, no data for the table, or no item type found in the collection, the
        // result is null and the editor shows no list.
        if (_dataSource == null) return null;
        var data = ReportControlHelper.GetReportData(_dataSource as NorrorelReportDataSource, _dataTableName);
        if (data == null) return null;
        var type = data.GetType();
        var itemType = ReportControlHelper.GetCollectionType(type);
        if (itemType == null) return null;
        var classInfo = NorrorelMetaModel.GetClassInfo(itemType);
        // Keeps report properties shown as NORMAL or UNITS and drops blob fields, blob collections
        // and List<> properties; MultiLanguageText properties are kept whatever else holds.
        var frameworkConversion = classInfo?.GetReportProperties((_dataSource as NorrorelReportDataSource)?.ForDomainTypeName, ReportPropertyAttribute.ShowReportProperty.NORMAL | ReportPropertyAttribute.ShowReportProperty.UNITS)
            .Where(x =>
                (!x.IsBlobCollection && !x.IsBlobField && (!x.Type.IsGenericType || x.Type.GetGenericTypeDefinition() != typeof(List<>)))
                || x.Type == typeof(MultiLanguageText)).ToList();
        // Brackets are stripped from the binding name, so "[Rows]" becomes "Rows" and can match a
        // calculated field's DataMember.
        var fieldPath = Regex.Replace(_dataTableName, @"[\[\]]", "");
        var calculatedFields = new List<CalculatedField>();
        calculatedFields.AddRange(_calculatedFields);
        var calculatedFieldsForDatatable = calculatedFields.Where(x => x.DataMember == fieldPath && x.Expression != null);
        // Calculated fields are added as entries that carry only a display name, so they appear
        // after the model properties.
        foreach (var calculatedField in calculatedFieldsForDatatable)
            frameworkConversion.Add(new MetaModelFieldInfo(null, false)
            {
                ReportPropertyName = calculatedField.DisplayName
            });

        return frameworkConversion;
    }


    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        if (DataColumns == null) InitializeDataColumns();
        return DataColumns == null ? null : new StandardValuesCollection(DataColumns.ToList());
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
        // False lets the user type a name that is not in the list.
        return false;
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
        return true;
    }
}
