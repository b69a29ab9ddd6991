/*
 * Implements IDxCriteriaToLinqConverter by parsing the given DevExpress criteria string into a
 * CriteriaOperator.
 */
using Norrorel.Framework.DynamicQueries;
using DevExpress.Data.Filtering;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

public class DxCriteriaConverter : IDxCriteriaToLinqConverter
{
    public string ConvertToLinq(string dxCriteria)
    {
        var dxCriteriaOperator = CriteriaOperator.Parse(dxCriteria);
        return null;
    }
}
