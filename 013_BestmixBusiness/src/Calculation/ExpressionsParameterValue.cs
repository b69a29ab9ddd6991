/*
 * Adapts a collection of parameter values to IExpressionsEntityValue so the expression calculator
 * can read and write parameter values by id, looking each one up by the id's decimal string as
 * domain key.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.Calculation;

internal class ExpressionsParameterValue<T>(IOverwritableCollection<T> parameterValueCollection) : IExpressionsEntityValue
    where T : ParameterValue, new()
{
    /// <summary>
    /// Never returns null: it carries the stored value or null, no enzyme flag and overlay mode
    /// None throughout. The calculator therefore treats a missing parameter as null rather than as
    /// a default.
    /// </summary>
    public Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode> GetValue(int entityId)
    {
        var parameterValue = parameterValueCollection.GetByDomainKey(entityId.ToString());
        return new Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>(parameterValue?.Value, false, AnalysisOverlayMode.None, AnalysisOverlayMode.None, AnalysisOverlayMode.None, AnalysisOverlayMode.None);
    }

    public Type GetValueType(IHasUserExpression entity)
    {
        // Throws InvalidCastException for entities that are not IParameter. Field lists, report
        // parameters and other data types yield null, which the calculator rejects.
        var parameter = (IParameter)entity;
        if (!parameter.IsFieldList && !parameter.IsReportParameter)
        {
            if (parameter.DataType.ValueDataType == NorrorelDataType.Numeric || parameter.DataType.ValueDataType == NorrorelDataType.Price)
            {
                return typeof(double);
            }
            else if (parameter.DataType.ValueDataType == NorrorelDataType.Bool)
            {
                return typeof(bool);
            }
            else if (parameter.DataType.ValueDataType == NorrorelDataType.Date)
            {
                return typeof(DateTime);
            }
        }
        return null;
    }

    /// <summary>
    /// Only entityId and value are used; the flags, modes and id list are ignored.
    /// </summary>
    public void SetValue(int entityId, int triggeredEntityId, object value, bool hasExpressions, bool isInfluencedByEnzyme, AnalysisOverlayMode analysisOverlayModeAbsolute, AnalysisOverlayMode analysisOverlayModeOnProduct, AnalysisOverlayMode analysisOverlayModeOnDryMater, AnalysisOverlayMode analysisOverlayModeOnReferenceNutrient, List<int> usedEntityIds)
    {
        var parameterValue = parameterValueCollection.GetByDomainKey(entityId.ToString());
        if (parameterValue == null)
        {
            // A null result creates no new entry, but an existing entry is overwritten with null.
            if (value == null) return;
            parameterValue = new T { ParameterId = entityId };
            parameterValueCollection.Add(parameterValue);
        }

        parameterValue.Value = value;
    }
}
