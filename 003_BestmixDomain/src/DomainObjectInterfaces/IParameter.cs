/*
 * Parameter contract whose value, target, minimum and maximum are untyped objects, with Visual
 * counterparts, a serialized Visual value and table data.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IParameter :
        ITypedValueWithListValues,
        IHasDataType,
        IHasUnit,
        IHasCurrency,
        IHasUnitType,
        IHasCurrentUnitSystem,
        IHasUserExpression,
        IHasDomainSubType<BestmixParameterType>,
        IHasEquationCode
    {
        /// <summary>
        /// This settable int? UnitId hides the get-only int UnitId inherited from IHasUnit, so an
        /// implementing class needs a separate explicit IHasUnit.UnitId; reads through an IHasUnit
        /// reference reach that one.
        /// </summary>
        int? UnitId { get; set; }

        object Value { get; set; }

        object TargetValue { get; set; }

        object MaximumValue { get; set; }

        object MinimumValue { get; set; }

        bool IsFieldList { get; }

        object TargetVisualValue { get; set; }

        object MaximumVisualValue { get; set; }

        object MinimumVisualValue { get; set; }

        string SerializedVisualValue { get; set; }

        ParameterTableData TableData { get; }

        bool IsReportParameter { get; set; }
    }
}
