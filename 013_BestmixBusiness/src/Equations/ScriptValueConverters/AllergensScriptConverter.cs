using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Scripting.Converters;
using System;

namespace Bestmix.Business.Equations.ScriptValueConverters
{
    /// <summary>
    /// The Equation AllergenScriptConverter.
    /// </summary>
    public class AllergensScriptConverter : NorrorelScriptValueConverter<AllergenValue, double?>, IAllergensScriptConverter
    {
        private readonly UnitConverterWeightOrVolumeOrOther _unitConverterWeightOrVolumeOrOther;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AllergensScriptConverter"/> class.
        /// </summary>
        /// <param name="unitConverterWeightOrVolumeOrOther">Unit converter other.</param>
        public AllergensScriptConverter(UnitConverterWeightOrVolumeOrOther unitConverterWeightOrVolumeOrOther)
        {
            _unitConverterWeightOrVolumeOrOther = unitConverterWeightOrVolumeOrOther;
        }

        /// <summary>
        /// Convert get.
        /// </summary>
        /// <param name="row">Row.</param>
        /// <param name="propname">Propname.</param>
        /// <param name="propvalue">Propvalue.</param>
        /// <param name="appendToOutputLog">Log.</param>
        /// <returns>Double?.</returns>
        public override double? ConvertGet(AllergenValue row, string propname, double? propvalue, Action<string> appendToOutputLog)
        {
            // A null value stays null and skips conversion. Otherwise it goes from the base unit
            // to the unit system chosen for this row's allergen.
            return propvalue.HasValue 
                ? _unitConverterWeightOrVolumeOrOther.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(propvalue, row.Allergen) 
                : default;
        }

        /// <summary>
        /// Convert set.
        /// </summary>
        /// <param name="row">Row.</param>
        /// <param name="propname">Propname.</param>
        /// <param name="propvalue">Propvalue.</param>
        /// <param name="appendToOutputLog">Log.</param>
        /// <returns>Double?.</returns>
        public override double? ConvertSet(AllergenValue row, string propname, double? propvalue, Action<string> appendToOutputLog)
        {
            // Allergen values are read-only in scripts, so every assignment throws and names the
            // property.
            throw new NorrorelException(NorrorelExceptionCode.Scripting, "You cannot set " + propname);
        }
    }
}
