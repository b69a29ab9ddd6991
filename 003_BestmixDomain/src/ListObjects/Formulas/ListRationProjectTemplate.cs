using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

//Date of formatting: 08-12-2017
namespace Bestmix.Domain.ListObjects.Formulas
{
    // ## User Template Instructions:
    // All unreserved text within methods and constructors can be replaced with custom business logic.  All reserved comments are used to programmatically
    // generate Jaldatia Opti object references.  The following are commonly used replacement identifiers:
    //  -Obj-: Current object class name
    //  -name-: Class variables names or object property value
    //  -comment-: Class variable comments and documentation
    //  -type-: Class type names for initializing HasMany and BelongsTo relationships
    //  -package-: Namespace of current object being generated; this can be optionally used in place of -type- definitions.
    public sealed class ListRationProjectTemplate : ListObjectWithCodeDescFolder<RationProjectTemplate>, IListFormulaProjectTemplate, IHasDomainSubType<BestmixFormulaProjectType>
    {
        #region IHasDomainKey





        /// <summary>
        /// Templates are keyed by Code alone, so a code must be unique across all templates.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        #endregion

        /// <summary>
        /// Security for a template depends only on its folder.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);




        private int? _animalTypeId;

        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the AnimalGroup
        public int? AnimalTypeId
        {
            get => _animalTypeId;
            set
            {
                if (Nullable.Equals(_animalTypeId, value)) return;
                _animalTypeId = value;

                this.NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }


        private int? _ingredientPricelistId;

        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the Ingredientprice
        public int? IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                if (Nullable.Equals(_ingredientPricelistId, value)) return;
                _ingredientPricelistId = value;

                this.NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }




        private double? _batchWeight;

        // ## Field Attribute
        // Batch weight
        public double? BatchWeight
        {
            get => _batchWeight;
            set
            {
                if (Nullable.Equals(_batchWeight, value)) return;
                _batchWeight = value;

                this.NotifyOfPropertyChange(nameof(BatchWeight));
            }
        }


        private int? _equationId;

        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the Equation
        public int? EquationId
        {
            get => _equationId;
            set
            {
                if (Nullable.Equals(_equationId, value)) return;
                _equationId = value;

                this.NotifyOfPropertyChange(nameof(EquationId));
            }
        }


        private string _domainSubType;

        // ## Field Attribute
        // The value for this attribute is the word representation of the value represented by the NorrorelEnums.Number method
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken("Field_Type")]
        public string DomainSubTypeName
        {
            get => _domainSubType;
            set
            {
                if (string.Equals(_domainSubType, value, StringComparison.Ordinal)) return;
                _domainSubType = value;

                // Only DomainSubType is derived from the name here, since this class has no
                // ProjectType property.
                this.NotifyOfPropertyChange(nameof(DomainSubType));

                this.NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }




        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);




        private string _compositionType;

        // ## Field Attribute
        // The value for this attribute is the name of a BestmixCompositionDisplayType
        [EnumNameField(nameof(CompositionType))]
        public string CompositionTypeName
        {
            get => _compositionType;
            set
            {
                if (String.Equals(_compositionType, value, StringComparison.Ordinal)) return;
                _compositionType = value;


                // CompositionType is read from this name, so it is re-announced whenever the name
                // changes.
                this.NotifyOfPropertyChange(nameof(CompositionType));
                this.NotifyOfPropertyChange(nameof(CompositionTypeName));
            }
        }

        [JsonIgnore]
        public BestmixCompositionDisplayType CompositionType
        {
            // The stored value is the type name; an unknown or null name is resolved by GetByName.
            get => BestmixCompositionDisplayType.GetByName(CompositionTypeName);
            set
            {
                // Comparing before assigning stops a repeated set from raising change
                // notifications again.
                if (Equals(CompositionType, value)) return;
                // A null type stores a null name.
                CompositionTypeName = value?.Name;
                this.NotifyOfPropertyChange(nameof(CompositionType));
            }
        }

    }
}
