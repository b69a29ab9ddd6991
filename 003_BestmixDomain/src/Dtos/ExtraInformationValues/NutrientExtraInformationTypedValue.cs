/*
 * Extends ExtraInformationTypedValue with a nutrient id and two settings stored by name: a
 * constraint type and an information property. Each typed view is looked up from its name on every
 * read and is marked JsonIgnore, so JSON carries only the names. Each name setter announces both
 * itself and the view derived from it.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.ExtraInformationValues
{
    public sealed class NutrientExtraInformationTypedValue : ExtraInformationTypedValue
    {
        /// <summary>
        /// The id is a plain int, so an entry whose id was never set reads as 0.
        /// </summary>
        private int _nutrientId;

        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value)
                {
                    return;
                }

                _nutrientId = value;
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        private string _constraintTypeName;
        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                // Names are compared without case, so changing only the letter case keeps the
                // stored name and announces nothing.
                if (string.Equals(_constraintTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _constraintTypeName = value;
                
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType =>
            BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);

        private string _informationPropertyName;
        public string InformationPropertyName
        {
            get => _informationPropertyName;
            set
            {
                if (string.Equals(_informationPropertyName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _informationPropertyName = value;
                
                NotifyOfPropertyChange(nameof(InformationProperty));
                NotifyOfPropertyChange(nameof(InformationPropertyName));
            }
        }

        /// <summary>
        /// GetByName receives whatever name is stored, including null when none has been set.
        /// </summary>
        [JsonIgnore]
        public BestmixNutrientConstraintProperty InformationProperty =>
            BestmixNutrientConstraintProperty.GetByName(InformationPropertyName);
    }
}
