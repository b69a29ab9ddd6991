/*
 * Holds the list-level view of a recipe template: ids of linked records, numeric settings and
 * option flags. Each setter returns early when the new value equals the stored one, so
 * property-change notifications fire only on a real change. Setters whose value feeds a computed
 * property also raise a notification for that computed property. DomainSubType, ModelAnimalGroup
 * and UserSettingsTable are looked up again on every read from the stored name or id. They, the
 * keys and the two fixed settings are marked JsonIgnore, so only the plain names, ids, numbers and
 * flags are serialized.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Formulas
{
    /// <summary>
    /// The generic argument ties this list row to the full RecipeTemplate object. The interfaces
    /// expose the recipe subtype and the template settings to code that works with templates in
    /// general.
    /// </summary>
    public sealed class ListRecipeTemplate : ListObjectWithCodeDescFolder<RecipeTemplate>, IHasDomainSubType<BestmixRecipeSubType>, IListFormulaTemplate
    {

        /// <summary>
        /// Built from Code through the base helper on each read, so a changed Code yields a new
        /// key. Being JsonIgnored, the key is never stored and is derived again after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        /// <summary>
        /// Derived from FolderId rather than from Code, so moving the template to another folder
        /// changes its security key while its domain key stays the same.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }
        
        /// <summary>
        /// Has no setter and no backing field; it is looked up by name each time, which is why the
        /// DomainSubTypeName setter raises a notification for this property as well.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); }
        }

        int? undefinedParameterValueFormulaId;
        public int? UndefinedParameterValueFormulaId
        {
            get => undefinedParameterValueFormulaId;
            set
            {
                // Nullable comparison treats null and null as equal, so assigning null to an
                // already-null id raises no notification.
                if (undefinedParameterValueFormulaId == value) return;
                undefinedParameterValueFormulaId = value;
                NotifyOfPropertyChange(() => UndefinedParameterValueFormulaId);
            }
        }


        string domainSubTypeName;
        public string DomainSubTypeName
        {
            get => domainSubTypeName;
            set
            {
                if (domainSubTypeName == value) return;
                domainSubTypeName = value;
                // Bindings on DomainSubType would otherwise never refresh, because that property
                // has no setter of its own to notify.
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        int? animalTypeId;
        public int? AnimalTypeId
        {
            get => animalTypeId;
            set
            {
                if (animalTypeId == value) return;
                animalTypeId = value;
                NotifyOfPropertyChange(() => AnimalTypeId);
            }
        }

        int? ingredientPricelistId;
        public int? IngredientPricelistId
        {
            get => ingredientPricelistId;
            set
            {
                if (ingredientPricelistId == value) return;
                ingredientPricelistId = value;
                NotifyOfPropertyChange(() => IngredientPricelistId);
            }
        }

        int? referenceNutrientId;
        public int? ReferenceNutrientId
        {
            get => referenceNutrientId;
            set
            {
                if (referenceNutrientId == value) return;
                referenceNutrientId = value;
                NotifyOfPropertyChange(() => ReferenceNutrientId);
            }
        }

        double? referenceNutrientValue;
        public double? ReferenceNutrientValue
        {
            get => referenceNutrientValue;
            set
            {
                // The double comparison is exact: 2.5 followed by 2.5 is skipped, but 2.5 followed
                // by 2.5000001 counts as a change and notifies.
                if (referenceNutrientValue == value) return;
                referenceNutrientValue = value;
                NotifyOfPropertyChange(() => ReferenceNutrientValue);
            }
        }

        double? batchWeight;
        public double? BatchWeight
        {
            get => batchWeight;
            set
            {
                // Same exact comparison as for ReferenceNutrientValue, so a null batch weight
                // compares unequal to 0.0, and switching between them notifies.
                if (batchWeight == value) return;
                batchWeight = value;
                NotifyOfPropertyChange(() => BatchWeight);
            }
        }

        bool optimizeMinPricePerRefNutr;
        public bool OptimizeMinPricePerRefNutr
        {
            get => optimizeMinPricePerRefNutr;
            set
            {
                if (optimizeMinPricePerRefNutr == value) return;
                optimizeMinPricePerRefNutr = value;
                NotifyOfPropertyChange(() => OptimizeMinPricePerRefNutr);
            }
        }

        bool setReferenceWhenOpeningFormula;
        public bool SetReferenceWhenOpeningFormula
        {
            get => setReferenceWhenOpeningFormula;
            set
            {
                if (setReferenceWhenOpeningFormula == value) return;
                setReferenceWhenOpeningFormula = value;
                NotifyOfPropertyChange(() => SetReferenceWhenOpeningFormula);
            }
        }

        int? constraintsParameterId;
        public int? ConstraintsParameterId
        {
            get => constraintsParameterId;
            set
            {
                if (constraintsParameterId == value) return;
                constraintsParameterId = value;
                NotifyOfPropertyChange(() => ConstraintsParameterId);
            }
        }

        /// <summary>
        /// This and the three equation ids below follow the same guarded pattern. Each holds only
        /// an id, with no resolved object on this class.
        /// </summary>
        int? requirementsEquationId;
        public int? RequirementsEquationId
        {
            get => requirementsEquationId;
            set
            {
                if (requirementsEquationId == value) return;
                requirementsEquationId = value;
                NotifyOfPropertyChange(() => RequirementsEquationId);
            }
        }

        int? evaluationEquationId;
        public int? EvaluationEquationId
        {
            get => evaluationEquationId;
            set
            {
                if (evaluationEquationId == value) return;
                evaluationEquationId = value;
                NotifyOfPropertyChange(() => EvaluationEquationId);
            }
        }

        int? financialEquationId;
        public int? FinancialEquationId
        {
            get => financialEquationId;
            set
            {
                if (financialEquationId == value) return;
                financialEquationId = value;
                NotifyOfPropertyChange(() => FinancialEquationId);
            }
        }

        int? optimizationEquationId;
        public int? OptimizationEquationId
        {
            get => optimizationEquationId;
            set
            {
                if (optimizationEquationId == value) return;
                optimizationEquationId = value;
                NotifyOfPropertyChange(() => OptimizationEquationId);
            }
        }

        string modelAnimalGroupName;
        public string ModelAnimalGroupName
        {
            get => modelAnimalGroupName;
            set
            {
                if (modelAnimalGroupName == value) return;
                modelAnimalGroupName = value;
                // ModelAnimalGroup is computed from this name on each read, so it is notified
                // first. Listeners on either property then see the new value.
                NotifyOfPropertyChange(() => ModelAnimalGroup);
                NotifyOfPropertyChange(() => ModelAnimalGroupName);
            }
        }

        bool autocorrectHighestAmount;
        public bool AutocorrectHighestAmount
        {
            get => autocorrectHighestAmount;
            set
            {
                if (autocorrectHighestAmount == value) return;
                autocorrectHighestAmount = value;
                NotifyOfPropertyChange(() => AutocorrectHighestAmount);
            }
        }

        bool useProduct;
        public bool UseProduct
        {
            get => useProduct;
            set
            {
                if (useProduct == value) return;
                useProduct = value;
                NotifyOfPropertyChange(() => UseProduct);
            }
        }

        bool useProductFromReferenceRecipe;
        public bool UseProductFromReferenceRecipe
        {
            get => useProductFromReferenceRecipe;
            set
            {
                if (useProductFromReferenceRecipe == value) return;
                useProductFromReferenceRecipe = value;
                NotifyOfPropertyChange(() => UseProductFromReferenceRecipe);
            }
        }

        [JsonIgnore]
        public BestmixModelAnimalGroup ModelAnimalGroup
        {
            get { return BestmixModelAnimalGroup.GetByName(ModelAnimalGroupName); }
        }

        /// <summary>
        /// Fixed value with no setter, so it never changes or notifies and is left out of JSON
        /// output.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaCompositionView CompositionView
        {
            get { return BestmixFormulaCompositionView.TMR; }
        }

        /// <summary>
        /// Always false for this class; like CompositionView it is computed, not stored.
        /// </summary>
        [JsonIgnore]
        public bool FormulateRationsAsConcentrates
        {
            get
            {
                return false;
            }
        }

        int? userSettingsTableId;
        public int? UserSettingsTableId
        {
            get => userSettingsTableId;
            set
            {
                if (userSettingsTableId == value) return;
                userSettingsTableId = value;
                // Notifies the resolved UserSettingsTable as well as the id, since the table is
                // fetched again from the id whenever it is read.
                NotifyOfPropertyChange(() => UserSettingsTable);
                NotifyOfPropertyChange(() => UserSettingsTableId);

            }
        }

        /// <summary>
        /// Resolved on every read through the base GetListObject helper using the current id. Only
        /// the id is serialized, so after deserialization the table is fetched again on first
        /// access rather than restored from JSON.
        /// </summary>
        [JsonIgnore]
        public ListUserSettingsTable UserSettingsTable
        {
            get { return GetListObject<ListUserSettingsTable>(UserSettingsTableId, true); }
        }

        /// <summary>
        /// The remaining flags use the same early-return guard. Setting a flag to its current value
        /// leaves listeners untouched.
        /// </summary>
        bool premix;
        public bool Premix
        {
            get => premix;
            set
            {
                if (premix == value) return;
                premix = value;
                NotifyOfPropertyChange(() => Premix);
            }
        }

        bool blockedRecipe;
        public bool BlockedRecipe
        {
            get => blockedRecipe;
            set
            {
                if (blockedRecipe == value) return;
                blockedRecipe = value;
                NotifyOfPropertyChange(() => BlockedRecipe);
            }
        }

        /// <summary>
        /// Last stored flag; like the others it is serialized under its property name and notifies
        /// only when its value flips.
        /// </summary>
        bool swingUseConstraints;
        public bool SwingUseConstraints
        {
            get => swingUseConstraints;
            set
            {
                if (swingUseConstraints == value) return;
                swingUseConstraints = value;
                NotifyOfPropertyChange(() => SwingUseConstraints);
            }
        }
    }
}
