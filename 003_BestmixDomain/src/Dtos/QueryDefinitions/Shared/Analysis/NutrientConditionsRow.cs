/*
 * Backs one editable row of nutrient conditions. The row holds a nutrient id, a unit system id, a
 * value type name, a requirement name and visual minimum and maximum bounds. From these it derives
 * display data through list object lookups: the nutrient, its formatter, the unit and a sequence
 * id. Each setter raises notifications for every derived property that reads its field. Changing
 * either visual bound also keeps the requirement in step: the first bound set defaults the
 * requirement to Value, and clearing the last bound clears it.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;


namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis
{
    public class NutrientConditionsRow : OverwritableObjectWithListObjects
    {
        private double? _visualMinimum;

        private double? _visualMaximum;

        private int _nutrientId;

        public int NutrientId {

            get
            {
                return _nutrientId;
            }

            set
            {
                if (_nutrientId == value)
                    return;
                _nutrientId = value;
                // SequenceId, Nutrient, NutrientDisplayFormatter and Unit all read the nutrient
                // id, so each is re-announced.
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        public double? VisualMinimum
        {
            get
            {
                return _visualMinimum;
            }

            set
            {
                if (_visualMinimum == value)
                    return;
                _visualMinimum = value;
                // The field is already updated, so HasConditions and OnMinOrMaxChanged both see
                // the new bound.
                NotifyOfPropertyChange(nameof(HasConditions));
                NotifyOfPropertyChange(nameof(VisualMinimum));
                // Trace: with both bounds null and no requirement, setting VisualMinimum to 5 sets
                // the requirement to Value. If VisualMinimum is then cleared while VisualMaximum
                // is 10, the requirement stays. Clearing VisualMaximum after that clears it.
                OnMinOrMaxChanged(value);
            }
        }

        public double? VisualMaximum
        {
            get
            {
                return _visualMaximum;
            }

            set
            {
                if (_visualMaximum == value)
                    return;
                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(HasConditions));
                NotifyOfPropertyChange(nameof(VisualMaximum));
                OnMinOrMaxChanged(value);
            }
        }

        private string _nutrientValueTypeName;

        public string NutrientValueTypeName
        {
            get
            {
                return _nutrientValueTypeName;
            }

            set
            {
                // The check ignores case, so a change in casing alone is dropped. Unit compares
                // this field case-sensitively, so the stored casing is the one that counts there.
                if (string.Equals(_nutrientValueTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _nutrientValueTypeName = value;
                NotifyOfPropertyChange(nameof(NutrientValueType));
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(NutrientValueTypeName));
            }
        }

        private string _requirementName;

        public string RequirementName {
            get
            {
                return _requirementName;
            }
            set
            {
                if (string.Equals(_requirementName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _requirementName = value;
                NotifyOfPropertyChange(nameof(Requirement));
                NotifyOfPropertyChange(nameof(RequirementName));
            }
        }

        private int _unitSystemId;


        public int UnitSystemId
        {
            get
            {
                return _unitSystemId;
            }

            set
            {
                if (_unitSystemId == value)
                    return;
                _unitSystemId = value;
                // The formatter comes from the unit system, and Unit from the formatter, so both
                // change with it.
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }

        [JsonIgnore]
        public bool HasConditions => VisualMinimum != null || VisualMaximum != null; 

        /// <summary>
        /// Combines the nutrient id with the parsed value type, so it changes with either field.
        /// </summary>
        [JsonIgnore]
        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType);

        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);

        /// <summary>
        /// Each read looks up the unit system list object again and asks it for this nutrient's
        /// formatter.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId, true).GetFormatter(NutrientId);

        [JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(_nutrientValueTypeName);

        /// <summary>
        /// Absolute maps to the formatter's absolute unit and OnVolume to its volume base unit; any
        /// other name, including null, falls back to the weight base unit.
        /// </summary>
        [JsonIgnore]
        public ListUnit Unit
        {
            get
            {
                if (_nutrientValueTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
                    return NutrientDisplayFormatter.AbsoluteUnit;

                if (_nutrientValueTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)
                    return NutrientDisplayFormatter.VolumeBaseUnit;

                return NutrientDisplayFormatter.WeightBaseUnit;
            }
        }
            

        [JsonIgnore]
        public NutrientRequirement Requirement
        {
            // Resolves the enum from the stored name on every read; RequirementName remains the
            // only state.
            get
            {
                return NorrorelEnum.GetByName<NutrientRequirement>(_requirementName);
            }

            set
            {
                if (Equals(Requirement, value))
                    return;

                // Only the name is stored; assigning null clears the requirement.
                RequirementName = value?.Name;
                NotifyOfPropertyChange(nameof(Requirement));
            }
        }

        /// <summary>
        /// Sets a default only when no requirement has been chosen, so an existing choice survives
        /// bound edits. It clears the requirement only once both bounds are null.
        /// </summary>
        private void OnMinOrMaxChanged(double? newValue)
        {
            if (newValue != null && RequirementName == null)
            {
                RequirementName = NutrientRequirement.Value.Name;
            }
            if (newValue == null && HasConditions == false)
            {
                RequirementName = null;
            }
        }
    }
}
