/*
 * Describes a recipe project template as a list row on the code, description and folder base. It
 * is keyed by code alone and secured by folder alone. It stores nullable ids, a batch weight and a
 * transfer flag, and each of these has an equality-guarded setter that reports only its own name.
 * Two stored names drive typed lookups: DomainSubTypeName feeds both DomainSubType and the Type
 * display text, and ProjectTypeName feeds ProjectType.
 */
using System.ComponentModel.DataAnnotations;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Formulas
{
    public sealed class ListRecipeProjectTemplate : ListObjectWithCodeDescFolder<RecipeProjectTemplate>, IListFormulaProjectTemplate, IHasDomainSubType<BestmixFormulaProjectType>, IHasProjectType
    {
        /// <summary>
        /// Only Code feeds the key, so unlike a recipe project it carries no customer.
        /// </summary>
        [JsonIgnore] public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Built from FolderId alone, with no customer or template part.
        /// </summary>
        [JsonIgnore] public override string SecurityKey => CreateSecurityKey(FolderId);

        #region Properties

        private int? _animalTypeId;

        public int? AnimalTypeId
        {
            get => _animalTypeId;
            set
            {
                if (_animalTypeId == value) return;
                _animalTypeId = value;
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }

        private int? _ingredientPricelistId;

        public int? IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                if (_ingredientPricelistId == value) return;
                _ingredientPricelistId = value;
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }

        private double? _batchWeight;

        public double? BatchWeight
        {
            get => _batchWeight;
            set
            {
                // This is a nullable comparison. Null equals null, so re-assigning null returns
                // early, but NaN never equals itself, so assigning it is always reported.
                if (_batchWeight == value) return;
                _batchWeight = value;
                NotifyOfPropertyChange(nameof(BatchWeight));
            }
        }
        
        private int? _equationId;

        public int? EquationId
        {
            get => _equationId;
            set
            {
                if (_equationId == value) return;
                _equationId = value;
                NotifyOfPropertyChange(nameof(EquationId));
            }
        }

        private int? _multiblendRecipeEquationId;

        public int? MultiblendRecipeEquationId
        {
            get => _multiblendRecipeEquationId;
            set
            {
                if (_multiblendRecipeEquationId == value) return;
                _multiblendRecipeEquationId = value;
                NotifyOfPropertyChange(nameof(MultiblendRecipeEquationId));
            }
        }

        private bool? _applyTransfer;

        public bool? ApplyTransfer
        {
            get => _applyTransfer;
            set
            {
                // The flag has three states, null, true and false, and moving between null and
                // false counts as a change that gets reported.
                if (_applyTransfer == value) return;
                _applyTransfer = value;
                NotifyOfPropertyChange(nameof(ApplyTransfer));
            }
        }


        #endregion

        #region DomainSubType

        private string _domainSubTypeName;

        [EnumNameField(nameof(DomainSubType))]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            set
            {
                // Besides DomainSubType, the setter reports "Type", the display text below that is
                // derived from the same name, so both refresh together.
                if (_domainSubTypeName == value) return;
                _domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange("Type");
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        #endregion

        #region ProjectType
        private string _projectTypeName;

        [EnumNameField(nameof(ProjectType))]
        public string ProjectTypeName
        {
            get => _projectTypeName;
            set
            {
                if (_projectTypeName == value) return;
                _projectTypeName = value;
                NotifyOfPropertyChange(nameof(ProjectType));
                NotifyOfPropertyChange(nameof(ProjectTypeName));
            }
        }

        /// <summary>
        /// Resolved from ProjectTypeName on each read by
        /// BestmixFormulaProjectSpecificType.GetByName.
        /// </summary>
        [JsonIgnore] public BestmixFormulaProjectSpecificType ProjectType => BestmixFormulaProjectSpecificType.GetByName(ProjectTypeName);
        #endregion

        /// <summary>
        /// Reads the same DomainSubTypeName as DomainSubType but resolves it through
        /// BestmixFormulaProjectType and returns its DisplayValue. The result is computed on every
        /// read and is not serialized.
        /// </summary>
        [JsonIgnore] public string Type => BestmixFormulaProjectType.GetByName(DomainSubTypeName)
            .DisplayValue;
    }
}
