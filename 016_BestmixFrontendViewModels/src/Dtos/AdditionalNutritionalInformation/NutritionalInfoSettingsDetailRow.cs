/*
 * Holds one detail row of the nutritional info settings. The key, id, code and the two texts are
 * fixed in the constructor. The constraint type name and the information property name can be
 * edited, and each one has a typed counterpart that is looked up from the current name on every
 * read. Each setter compares ordinally, stores the new name, then raises change events for both
 * the typed property and the name. This lets bound views refresh the derived value even though it
 * has no setter of its own.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Caliburn.Micro;
using System;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AdditionalNutritionalInformation
{
    public class NutritionalInfoSettingsDetailRow : PropertyChangedBase
    {
        private string _constraintTypeName;

        private string _informationPropertyName;
        /// <summary>
        /// The two optional names are passed through their setters. With the default null, the
        /// stored field is also null, so the ordinal check sees no change and raises no event.
        /// </summary>
        public NutritionalInfoSettingsDetailRow(string domainKey, int entityId, string code, string description,
            string extendedDescription, string constraintTypeName = null, string informationPropertyName = null)
        {
            DomainKey = domainKey;
            EntityId = entityId;

            Code = code;
            DescriptionText = description;
            ExtendedDescriptionText = extendedDescription;
            ConstraintTypeName = constraintTypeName;
            InformationPropertyName = informationPropertyName;
        }

        public int EntityId { get; }

        public string DomainKey { get; }

        public string Code { get; }

        public string DescriptionText { get; }

        public string ExtendedDescriptionText { get; } 

        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "Min" to "min" counts as a
                // change and fires both events.
                if (string.Equals(_constraintTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _constraintTypeName = value;
                // ConstraintType is derived from the name, so this event is the only way a bound
                // view learns that it changed.
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ConstraintType)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ConstraintTypeName)));
            }
        }

        /// <summary>
        /// This is not cached: each read looks up the name again, so it always matches the current
        /// ConstraintTypeName.
        /// </summary>
        public BestmixFormulaNutrientValueType ConstraintType =>
            BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);

        public string InformationPropertyName
        {
            get => _informationPropertyName;
            set
            {
                if (string.Equals(_informationPropertyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _informationPropertyName = value;
                // This follows the same pattern as ConstraintTypeName: the derived property's
                // event is raised first, then the name's own event.
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(InformationProperty)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(InformationPropertyName)));
            }
        }

        public BestmixNutrientConstraintProperty InformationProperty =>
            BestmixNutrientConstraintProperty.GetByName(InformationPropertyName);
    }
}
