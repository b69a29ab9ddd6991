/*
 * Identifies one nutrient extra information row by a nutrient id, a constraint type name and an
 * information property name, and derives a domain key from those three. Each private setter
 * ignores an equal value; otherwise it raises change notifications for itself and for DomainKey,
 * so listeners of the computed key hear every change.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.RecipeTemplates
{
    /// <summary>
    /// Represents a nutrient extra information row for recipe templates (recipe/raw material general supplier).
    /// </summary>
    public class TemplateNutrientExtraInformationKey : OverwritableObject, IHasDomainKey
    {
        private int _nutrientId;
        private string _constraintTypeName;
        private string _informationPropertyName;

        /// <summary>
        /// Leaves the id at 0 and both names null; after that, values can arrive only through the
        /// private setters.
        /// </summary>
        public TemplateNutrientExtraInformationKey()
        {
        }

        public TemplateNutrientExtraInformationKey(
            int nutrientId,
            string constraintTypeName,
            string informationPropertyName)
        {
            NutrientId = nutrientId;
            ConstraintTypeName = constraintTypeName;
            InformationPropertyName = informationPropertyName;
        }

        [JsonProperty("Id")] //ID property is used by JSON.NET for other domain logic, so temporarily rename it.
        public int NutrientId
        {
            get => _nutrientId;
            private set
            {
                if (_nutrientId == value)
                {
                    return;
                }

                _nutrientId = value;

                // DomainKey has no backing field and is rebuilt from all three values, so it must
                // be announced along with the property itself.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        [JsonProperty("CT")] //ConstraintType property is used by JSON.NET for other domain logic, so temporarily rename it.
        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            private set
            {
                // string.Equals treats two nulls as equal and compares ordinally, so setting null
                // over null does nothing, while a change of letter case still counts as a change.
                if (string.Equals(_constraintTypeName, value))
                {
                    return;
                }

                _constraintTypeName = value;

                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// Serialized under the short name IPN, so renaming it changes the JSON shape and data
        /// written under the old name would no longer bind here.
        /// </summary>
        [JsonProperty("IPN")]
        public string InformationPropertyName
        {
            get => _informationPropertyName;
            private set
            {
                if (string.Equals(_informationPropertyName, value))
                {
                    return;
                }

                _informationPropertyName = value;

                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange(nameof(InformationPropertyName));
            }
        }

        /// <summary>
        /// Kept out of JSON because it is computed on every read and has no setter to restore it
        /// from.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(NutrientId, ConstraintTypeName, InformationPropertyName);
    }
}
