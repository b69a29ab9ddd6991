/*
 * Builds query filters that pick ListParameter rows by data type and by report flag. Each public
 * method creates a NorrorelFilter, adds its own conditions to it, and returns it. The private
 * AddFilter helpers change the filter they are given in place, each adding AND conditions. OR
 * alternatives are wrapped in parentheses so that the AND conditions added afterwards apply to the
 * whole group.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class ParameterFilterHelper
{

    /// <summary>
    /// Returns a filter with a single condition: the parameter is not a report parameter.
    /// </summary>
    public static NorrorelFilter<ListParameter> ParameterFilterNoReport()
    {
        var returnValue = new NorrorelFilter<ListParameter>();

        AddFilterNoReport(returnValue);

        return returnValue;
    }

    public static NorrorelFilter<ListParameter> ParameterFilterNoTable()
    {
        var returnValue = new NorrorelFilter<ListParameter>();

        AddFilterNoTable(returnValue);

        return returnValue;
    }

    /// <summary>
    /// Both helpers AND their conditions onto the same empty filter. The result keeps non-report
    /// parameters whose data type is anything other than Table.
    /// </summary>
    public static NorrorelFilter<ListParameter> ParameterFilterNoTableNoReport()
    {
        var returnValue = new NorrorelFilter<ListParameter>();

        AddFilterNoTable(returnValue);
        AddFilterNoReport(returnValue);

        return returnValue;
    }

    /// <summary>
    /// The AND chain excludes Table, report parameters and the twelve types listed in
    /// AddFilterNumeric. Types on none of these lists still pass, so Numeric and Price both match.
    /// </summary>
    public static NorrorelFilter<ListParameter> ParameterFilterNumericNoTableNoReport()
    {
        var returnValue = new NorrorelFilter<ListParameter>();

        AddFilterNoTable(returnValue);
        AddFilterNoReport(returnValue);
        AddFilterNumeric(returnValue);

        return returnValue;
    }

    public static NorrorelFilter<ListParameter> ParameterFilterFieldListNoReport()
    {
        // This constructor sets the first condition, IsFieldList equals true. AddFilterNoReport
        // then ANDs the non-report condition onto it.
        var filter = new NorrorelFilter<ListParameter>(x => x.IsFieldList, NorrorelFilterOperator.Equal, true);

        AddFilterNoReport(filter);

        return filter;
    }

    public static NorrorelFilter<ListParameter> ParameterFilterNumericNoReport()
    {
        // Compares DataTypeName against the name of the Numeric data type. This is an exact match
        // on the type name, so NumericFieldList does not match.
        var filter = new NorrorelFilter<ListParameter>(x => x.DataTypeName, NorrorelFilterOperator.Equal, NorrorelDataType.Numeric.Name);

        AddFilterNoReport(filter);

        return filter;
    }

    public static NorrorelFilter<ListParameter> ParameterFilterNumericPriceDateNoReport()
    {
        var returnValue = new NorrorelFilter<ListParameter>();

        // The Open and Close modes bracket the three OR conditions as one group. The result reads
        // (Numeric or Price or Date) and not report. Without the brackets, the AND added by
        // AddFilterNoReport would attach only to the Date comparison.
        returnValue.AddFilterField(NorrorelBooleanOperator.Or, x => x.DataTypeName, NorrorelFilterOperator.Equal, NorrorelDataType.Numeric.Name, NorrorelFilterFieldParenthesisMode.Open);
        returnValue.AddFilterField(NorrorelBooleanOperator.Or, x => x.DataTypeName, NorrorelFilterOperator.Equal, NorrorelDataType.Price.Name);
        returnValue.AddFilterField(NorrorelBooleanOperator.Or, x => x.DataTypeName, NorrorelFilterOperator.Equal, NorrorelDataType.Date.Name, NorrorelFilterFieldParenthesisMode.Close);

        AddFilterNoReport(returnValue);

        return returnValue;

    }

    public static NorrorelFilter<ListParameter> ParameterFilterUnitSystem()
    {
        var returnValue = new NorrorelFilter<ListParameter>();

        // Accepts the plain and field-list forms of both Numeric and Price. No non-report
        // condition is added, so report parameters are included.
        returnValue.AddFilterField(NorrorelBooleanOperator.Or, x => x.DataTypeName, NorrorelFilterOperator.Equal, NorrorelDataType.Numeric.Name, NorrorelFilterFieldParenthesisMode.Open);
        returnValue.AddFilterField(NorrorelBooleanOperator.Or, x => x.DataTypeName, NorrorelFilterOperator.Equal, NorrorelDataType.NumericFieldList.Name);
        returnValue.AddFilterField(NorrorelBooleanOperator.Or, x => x.DataTypeName, NorrorelFilterOperator.Equal, NorrorelDataType.Price.Name);
        returnValue.AddFilterField(NorrorelBooleanOperator.Or, x => x.DataTypeName, NorrorelFilterOperator.Equal, NorrorelDataType.PriceFieldList.Name, NorrorelFilterFieldParenthesisMode.Close);

        return returnValue;
    }


    /// <summary>
    /// Adds to the caller's filter rather than returning a new one. Every public method that calls
    /// it does so after its own conditions have been added.
    /// </summary>
    private static void AddFilterNoReport(NorrorelFilter<ListParameter> parameterFilter)
    {
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsReportParameter, NorrorelFilterOperator.Equal, false);
    }

    private static void AddFilterNoTable(NorrorelFilter<ListParameter> parameterFilter)
    {
        // Uses NotEqual, so every data type except Table passes.
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.Table.Name);
    }

    private static void AddFilterNumeric(NorrorelFilter<ListParameter> parameterFilter)
    {
        // Excludes types by name rather than listing the ones it keeps. For example, a Price
        // parameter passes because no NotEqual line names Price, while NumericFieldList fails at
        // the third comparison. Any data type not named in these twelve lines still matches.
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.MultiLanguageText.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.MultiLanguageTextFieldList.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.NumericFieldList.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.Password.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.PriceFieldList.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.Text.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.TextFieldList.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.Bool.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.BlobObject.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.Command.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.Date.Name);
        parameterFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DataTypeName, NorrorelFilterOperator.NotEqual, NorrorelDataType.Icon.Name);
    }
    
}
