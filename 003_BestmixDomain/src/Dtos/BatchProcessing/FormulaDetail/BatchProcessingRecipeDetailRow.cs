/*
 * Holds one editable row of a batch-processing recipe detail, made up of ids, names and numbers
 * plus a set of validation flags. Each setter returns early when the value is unchanged, stores
 * the value, then raises change notifications for every derived property that reads it and finally
 * for itself, so bound views refresh dependent values. Properties marked JsonIgnore are recomputed
 * on each read: ids are resolved through the inherited GetListObject, and stored names are mapped
 * to typed values through GetByName. Newtonsoft serializes only the raw values. The validation
 * flags all feed ValidationState and ValidationStateImage, which pick one message from the flags
 * in a fixed priority order.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail
{
    /// <summary>
    /// The base class supplies GetListObject and NotifyOfPropertyChange. This class adds no
    /// constructor or methods, only properties that follow one setter pattern.
    /// </summary>
    public class BatchProcessingRecipeDetailRow : OverwritableObjectWithListObjects
    {
        #region Response Valuse

        /// <summary>
        /// Backing field for the id from which Recipe, DomainKey, IsAbsoluteRecipe and HasWorkflow
        /// are all derived.
        /// </summary>
        int _recipeId;

        public int RecipeId
        {
            get => _recipeId;
            set
            {
                // The equality guard keeps repeated assignments silent. Setting 5 when the id is
                // already 5 raises no notifications at all.
                if (_recipeId == value)
                {
                    return;
                }

                _recipeId = value;
                // Dependents are notified before the property itself. Any new property that reads
                // Recipe has to be added to this list, or the view will show a stale value after
                // the id changes.
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => Recipe));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => DomainKey));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => IsAbsoluteRecipe));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => HasWorkflow));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => RecipeId));
            }
        }

        /// <summary>
        /// Built from the recipe's code, customer id and version plus this row's SiteId, which is
        /// why both the RecipeId and SiteId setters notify it. It reads Recipe members directly, so
        /// it expects RecipeId to resolve to a recipe.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(Recipe.Code, SiteId, Recipe.CustomerId, Recipe.Version);

        /// <summary>
        /// Resolved on every read; this class keeps no cached instance. A change to RecipeId is
        /// picked up on the next access.
        /// </summary>
        [JsonIgnore]
        public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);

        /// <summary>
        /// Backing field for the site id; both Site and DomainKey depend on it.
        /// </summary>
        int _siteId;

        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                {
                    return;
                }

                _siteId = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => DomainKey));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => Site));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => SiteId));
            }
        }

        /// <summary>
        /// Looks up the site list object for the current SiteId each time it is read.
        /// </summary>
        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        /// <summary>
        /// Backing field for the animal type id; only AnimalType is derived from it.
        /// </summary>
        int _animalTypeId;

        public int AnimalTypeId
        {
            get => _animalTypeId;
            set
            {
                if (_animalTypeId == value)
                {
                    return;
                }

                _animalTypeId = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => AnimalType));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => AnimalTypeId));
            }
        }

        [JsonIgnore]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);

        /// <summary>
        /// Backing field for the template id behind RecipeTemplate.
        /// </summary>
        int _templateId;

        public int TemplateId
        {
            get => _templateId;
            set
            {
                if (_templateId == value)
                {
                    return;
                }

                _templateId = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => RecipeTemplate));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => TemplateId));
            }
        }

        [JsonIgnore]
        public ListRecipeTemplate RecipeTemplate => GetListObject<ListRecipeTemplate>(TemplateId);

        /// <summary>
        /// Nullable id, so a row can have no price list. The null case is handed to GetListObject
        /// as it stands.
        /// </summary>
        int? _priceListId;

        public int? PriceListId
        {
            get => _priceListId;
            set
            {
                if (_priceListId == value)
                {
                    return;
                }

                _priceListId = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => PriceList));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => PriceListId));
            }
        }

        [JsonIgnore]
        public ListIngredientPricelist PriceList => GetListObject<ListIngredientPricelist>(PriceListId);

        /// <summary>
        /// Compares the recipe's sub-type name with the name of AbsoluteRecipe using ordinal string
        /// equality. It depends on RecipeId only, which is why that setter notifies it.
        /// </summary>
        [JsonIgnore]
        public bool IsAbsoluteRecipe => Recipe.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name;

        Guid? _formulaMasterGuid;

        public Guid? FormulaMasterGuid
        {
            get => _formulaMasterGuid;
            set
            {
                if (_formulaMasterGuid == value)
                {
                    return;
                }

                _formulaMasterGuid = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => FormulaMasterGuid));
            }
        }

        /// <summary>
        /// Typed view over EvaporationMethodName; only the name is serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaEvaporationMethod EvaporationMethod
        {
            get => BestmixFormulaEvaporationMethod.GetByName(EvaporationMethodName);

            set
            {
                // Compares the resolved current method with the new one through object.Equals.
                // Re-selecting the same method therefore leaves the entered percent and till
                // values intact.
                if (Equals(EvaporationMethod, value))
                {
                    return;
                }

                // A null value stores a null name. Assigning the name first triggers its own
                // notifications, including the two read-only flags.
                EvaporationMethodName = value?.Name;
                // Switching method clears both numeric inputs so no value belonging to the
                // previous method survives. For example, going from Evaporation with a percent of
                // 3 to EvaporationTill leaves both EvaporationPercent and EvaporationTill null.
                EvaporationTill = null;
                EvaporationPercent = null;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => EvaporationMethod));
            }
        }

        string _evaporationMethodName;

        /// <summary>
        /// The serialized form of the evaporation method. Setting this name directly does not clear
        /// EvaporationPercent or EvaporationTill; only the typed EvaporationMethod setter does
        /// that.
        /// </summary>
        public string EvaporationMethodName
        {
            get => _evaporationMethodName;
            set
            {
                // Ordinal, case-sensitive comparison. A name that differs only in case counts as a
                // change.
                if (string.Equals(_evaporationMethodName, value))
                {
                    return;
                }

                _evaporationMethodName = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => EvaporationMethod));
                // Both read-only flags are computed from this name, so they must be refreshed
                // whenever it changes.
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => EvaporationPercentReadOnly));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => EvaporationTillReadOnly));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => EvaporationMethodName));
            }
        }

        /// <summary>
        /// Percentage input that is editable only when the method is Evaporation.
        /// </summary>
        double? _evaporationPercent;

        public double? EvaporationPercent
        {
            get => _evaporationPercent;
            set
            {
                if (_evaporationPercent == value)
                {
                    return;
                }

                _evaporationPercent = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => EvaporationPercent));
            }
        }

        /// <summary>
        /// Till input that is editable only when the method is EvaporationTill.
        /// </summary>
        double? _evaporationTill;

        public double? EvaporationTill
        {
            get => _evaporationTill;
            set
            {
                if (_evaporationTill == value)
                {
                    return;
                }

                _evaporationTill = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => EvaporationTill));
            }
        }

        /// <summary>
        /// True for every method except Evaporation, including a null name. With EvaporationTill
        /// selected, this is true and EvaporationTillReadOnly is false, so at most one of the two
        /// inputs is editable at a time.
        /// </summary>
        [JsonIgnore]
        public bool EvaporationPercentReadOnly =>
            EvaporationMethodName != BestmixFormulaEvaporationMethod.Evaporation.Name;

        /// <summary>
        /// Mirror of EvaporationPercentReadOnly for the till input. Both are true when no method is
        /// set.
        /// </summary>
        [JsonIgnore]
        public bool EvaporationTillReadOnly =>
            EvaporationMethodName != BestmixFormulaEvaporationMethod.EvaporationTill.Name;

        /// <summary>
        /// Serialized name of the multiblend optimization type; WhenUsedInMultiblend maps it to the
        /// typed value.
        /// </summary>
        string _typeWhenUsedInMultiblendName;

        public string TypeWhenUsedInMultiblendName
        {
            get => _typeWhenUsedInMultiblendName;
            set
            {
                if (string.Equals(_typeWhenUsedInMultiblendName, value))
                {
                    return;
                }

                _typeWhenUsedInMultiblendName = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => WhenUsedInMultiblend));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => TypeWhenUsedInMultiblendName));
            }
        }

        /// <summary>
        /// Unlike EvaporationMethod, changing this value clears no other field.
        /// </summary>
        [JsonIgnore]
        public BestmixMultiblendOptimizationType WhenUsedInMultiblend
        {
            get => BestmixMultiblendOptimizationType.GetByName(TypeWhenUsedInMultiblendName);

            set
            {
                if (Equals(WhenUsedInMultiblend, value))
                {
                    return;
                }

                // Assigning the name raises its notifications first; the typed property is then
                // notified once more.
                TypeWhenUsedInMultiblendName = value?.Name;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => WhenUsedInMultiblend));
            }
        }

        /// <summary>
        /// Plain nullable value with no dependents.
        /// </summary>
        double? _batchWeight;

        public double? BatchWeight
        {
            get => _batchWeight;
            set
            {
                if (_batchWeight == value)
                {
                    return;
                }

                _batchWeight = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => BatchWeight));
            }
        }

        /// <summary>
        /// Four derived properties read this id: the nutrient, its unit text, the display formatter
        /// and the read-only flag. All four are notified before the id itself.
        /// </summary>
        int? _referenceNutrientId;

        public int? ReferenceNutrientId
        {
            get => _referenceNutrientId;
            set
            {
                if (_referenceNutrientId == value)
                {
                    return;
                }

                _referenceNutrientId = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ReferenceNutrient));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ReferenceNutrientUnitDescription));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ReferenceNutrientDisplayFormatter));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ReferenceNutrientValueReadOnly));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ReferenceNutrientId));
            }
        }

        /// <summary>
        /// Resolved through GetListObject for the current nullable id on each read.
        /// </summary>
        [JsonIgnore]
        public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

        /// <summary>
        /// Propagates null when ReferenceNutrient resolves to null, so bindings receive null rather
        /// than an exception.
        /// </summary>
        [JsonIgnore]
        public string ReferenceNutrientUnitDescription => ReferenceNutrient?.UnitDescriptionOrNoDescription;

        /// <summary>
        /// Target value for the reference nutrient. Whether it can be edited is governed by
        /// ReferenceNutrientValueReadOnly.
        /// </summary>
        double? _referenceNutrientValue;

        public double? ReferenceNutrientValue
        {
            get => _referenceNutrientValue;
            set
            {
                if (_referenceNutrientValue == value)
                {
                    return;
                }

                _referenceNutrientValue = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ReferenceNutrientValue));
            }
        }

        /// <summary>
        /// The display formatter depends on both this id and ReferenceNutrientId, which is why both
        /// setters notify it.
        /// </summary>
        int? _unitSystemId;

        public int? UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (_unitSystemId == value)
                {
                    return;
                }

                _unitSystemId = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ReferenceNutrientDisplayFormatter));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => UnitSystemId));
            }
        }

        /// <summary>
        /// Null when the unit system lookup returns null. Otherwise the unit system chooses the
        /// formatter for the current nutrient id.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter ReferenceNutrientDisplayFormatter =>
            GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(ReferenceNutrientId);

        /// <summary>
        /// Locked until a reference nutrient is chosen. A null id gives true, and any id gives
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool ReferenceNutrientValueReadOnly => !ReferenceNutrientId.HasValue;

        /// <summary>
        /// Production cost, margin and added cost are independent nullable values with no derived
        /// properties.
        /// </summary>
        double? _productionCost;

        public double? ProductionCost
        {
            get => _productionCost;
            set
            {
                if (_productionCost == value)
                {
                    return;
                }

                _productionCost = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ProductionCost));
            }
        }

        double? _margin;

        public double? Margin
        {
            get => _margin;
            set
            {
                if (_margin == value)
                {
                    return;
                }

                _margin = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => Margin));
            }
        }

        double? _addedCost;

        public double? AddedCost
        {
            get => _addedCost;
            set
            {
                if (_addedCost == value)
                {
                    return;
                }

                _addedCost = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => AddedCost));
            }
        }

        /// <summary>
        /// Plain flag. It does not take part in ValidationState.
        /// </summary>
        bool _blockedRecipe;

        public bool BlockedRecipe
        {
            get => _blockedRecipe;
            set
            {
                if (_blockedRecipe == value)
                {
                    return;
                }

                _blockedRecipe = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => BlockedRecipe));
            }
        }

        /// <summary>
        /// Serialized name behind CompositionState. CompositionStateIncName below uses the same
        /// state type but is stored separately.
        /// </summary>
        string _compositionStateName;

        public string CompositionStateName
        {
            get => _compositionStateName;
            set
            {
                if (string.Equals(_compositionStateName, value))
                {
                    return;
                }

                _compositionStateName = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => CompositionState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => CompositionStateName));
            }
        }

        /// <summary>
        /// Maps the stored name to a composition state. The setter writes value?.Name back, so null
        /// clears the name.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaCompositionState CompositionState
        {
            get => BestmixFormulaCompositionState.GetByName(CompositionStateName);

            set
            {
                if (Equals(CompositionState, value))
                {
                    return;
                }

                CompositionStateName = value?.Name;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => CompositionState));
            }
        }

        /// <summary>
        /// Second composition state name, resolved by CompositionStateInc through the same
        /// GetByName lookup.
        /// </summary>
        string _compositionStateIncName;

        public string CompositionStateIncName
        {
            get => _compositionStateIncName;
            set
            {
                if (string.Equals(_compositionStateIncName, value))
                {
                    return;
                }

                _compositionStateIncName = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => CompositionStateInc));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => CompositionStateIncName));
            }
        }

        /// <summary>
        /// Typed counterpart of CompositionStateIncName; it follows the same pattern as
        /// CompositionState.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaCompositionState CompositionStateInc
        {
            get => BestmixFormulaCompositionState.GetByName(CompositionStateIncName);

            set
            {
                if (Equals(CompositionStateInc, value))
                {
                    return;
                }

                CompositionStateIncName = value?.Name;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => CompositionStateInc));
            }
        }

        /// <summary>
        /// Plain flag with no dependents.
        /// </summary>
        bool _defaultVersion;

        public bool DefaultVersion
        {
            get => _defaultVersion;
            set
            {
                if (_defaultVersion == value)
                {
                    return;
                }

                _defaultVersion = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => DefaultVersion));
            }
        }

        /// <summary>
        /// Nullable status id; Status is resolved from it.
        /// </summary>
        int? _statusId;

        public int? StatusId
        {
            get => _statusId;
            set
            {
                if (_statusId == value)
                {
                    return;
                }

                _statusId = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => Status));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => StatusId));
            }
        }

        [JsonIgnore]
        public ListStatus Status => GetListObject<ListStatus>(StatusId);

        #endregion

        #region Response ReadOnly

        /// <summary>
        /// Has no JsonIgnore, so Newtonsoft serializes it along with the stored values. It reads
        /// Recipe, so it is refreshed through the RecipeId setter.
        /// </summary>
        public bool HasWorkflow => Recipe.WorkflowId != null;

        /// <summary>
        /// Shows Ok only when the state's name equals that of UILabel_CanBeUpdated; every other
        /// outcome shows Cancel.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage ValidationStateImage => ValidationState?.Name ==
                                                  BestmixToken.UILabel_CanBeUpdated.Name
            ? NorrorelImage.Ok
            : NorrorelImage.Cancel;

        /// <summary>
        /// Evaluated on every read from the flags below, with the first match winning. For example,
        /// NotUnique and NoUpdateRights both set gives NotUnique, and no flags set gives
        /// UILabel_CanBeUpdated.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken ValidationState
        {
            get
            {
                if (NotUnique)
                {
                    return NorrorelTranslateToken.NotUnique;
                }

                // A product master conflict and a label conflict produce the same combined
                // message.
                if (ProductMasterNotUnique || LabelNotUnique)
                {
                    return BestmixToken.UILabel_ProductMasterAndOrLabelNotUnique;
                }

                // The three product-related rights flags are considered only when the recipe has
                // products. With HasProductsInRecipe false, NoUpdateRightsOnLabel alone is ignored
                // and evaluation falls through to NoUpdateRights.
                if (HasProductsInRecipe)
                {
                    if (NoUpdateRightsOnProductMaster || NoUpdateRightsOnLabel || NoUpdateRightsOnProduct)
                    {
                        return BestmixToken.UILabel_NoUpdateRightsOnProductAndOrLabel;
                    }
                }

                if (NoUpdateRights)
                {
                    return BestmixToken.UILabel_NoUpdateRights;
                }

                // Checked only after uniqueness and rights pass. This flag maps to the
                // UiLabel_UsedInWorkflow token.
                if (NoChangedFields)
                {
                    return BestmixToken.UiLabel_UsedInWorkflow;
                }

                // Lowest-priority failure; it is reported only when every earlier check passes.
                if (WrongTemplate)
                {
                    return BestmixToken.UiLabel_ChangeTemplateToDifferentType;
                }

                return BestmixToken.UILabel_CanBeUpdated;
            }
        }

        /// <summary>
        /// Each validation flag setter notifies ValidationState and ValidationStateImage, because
        /// both are computed from the flags and store nothing of their own.
        /// </summary>
        bool _noUpdateRightsOnProduct;

        public bool NoUpdateRightsOnProduct
        {
            get => _noUpdateRightsOnProduct;
            set
            {
                if (_noUpdateRightsOnProduct == value)
                {
                    return;
                }

                _noUpdateRightsOnProduct = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => NoUpdateRightsOnProduct));
            }
        }

        /// <summary>
        /// Highest-priority flag; when set, it hides every other validation result.
        /// </summary>
        bool _notUnique;

        public bool NotUnique
        {
            get => _notUnique;
            set
            {
                if (_notUnique == value)
                {
                    return;
                }

                _notUnique = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => NotUnique));
            }
        }

        /// <summary>
        /// Shares its message with LabelNotUnique.
        /// </summary>
        bool _productMasterNotUnique;

        public bool ProductMasterNotUnique
        {
            get => _productMasterNotUnique;
            set
            {
                if (_productMasterNotUnique == value)
                {
                    return;
                }

                _productMasterNotUnique = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ProductMasterNotUnique));
            }
        }

        /// <summary>
        /// Takes effect only together with HasProductsInRecipe.
        /// </summary>
        bool _noUpdateRightsOnProductMaster;

        public bool NoUpdateRightsOnProductMaster
        {
            get => _noUpdateRightsOnProductMaster;
            set
            {
                if (_noUpdateRightsOnProductMaster == value)
                {
                    return;
                }

                _noUpdateRightsOnProductMaster = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => NoUpdateRightsOnProductMaster));
            }
        }

        /// <summary>
        /// General rights check, applied whether or not the recipe has products.
        /// </summary>
        bool _noUpdateRights;

        public bool NoUpdateRights
        {
            get => _noUpdateRights;
            set
            {
                if (_noUpdateRights == value)
                {
                    return;
                }

                _noUpdateRights = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => NoUpdateRights));
            }
        }

        /// <summary>
        /// Ranks below the rights checks and above WrongTemplate.
        /// </summary>
        bool _noChangedFields;

        public bool NoChangedFields
        {
            get => _noChangedFields;
            set
            {
                if (_noChangedFields == value)
                {
                    return;
                }

                _noChangedFields = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => NoChangedFields));
            }
        }

        /// <summary>
        /// Checked in the same branch as ProductMasterNotUnique.
        /// </summary>
        bool _labelNotUnique;

        public bool LabelNotUnique
        {
            get => _labelNotUnique;
            set
            {
                if (_labelNotUnique == value)
                {
                    return;
                }

                _labelNotUnique = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => LabelNotUnique));
            }
        }

        /// <summary>
        /// Takes effect only together with HasProductsInRecipe.
        /// </summary>
        bool _noUpdateRightsOnLabel;

        public bool NoUpdateRightsOnLabel
        {
            get => _noUpdateRightsOnLabel;
            set
            {
                if (_noUpdateRightsOnLabel == value)
                {
                    return;
                }

                _noUpdateRightsOnLabel = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => NoUpdateRightsOnLabel));
            }
        }

        /// <summary>
        /// Gates the three product-related rights flags. Toggling it can change ValidationState
        /// even when none of those flags change.
        /// </summary>
        bool _hasProductsInRecipe;

        public bool HasProductsInRecipe
        {
            get => _hasProductsInRecipe;
            set
            {
                if (_hasProductsInRecipe == value)
                {
                    return;
                }

                _hasProductsInRecipe = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => HasProductsInRecipe));
            }
        }

        /// <summary>
        /// The last check before the row is reported as updatable.
        /// </summary>
        bool _wrongTemplate;

        public bool WrongTemplate
        {
            get => _wrongTemplate;
            set
            {
                if (_wrongTemplate == value)
                {
                    return;
                }

                _wrongTemplate = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationState));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => ValidationStateImage));
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => WrongTemplate));
            }
        }

        /// <summary>
        /// Holds the change set for this row.
        /// </summary>
        BatchProcessingFormulaDetailChanges _recipeChanges;

        public BatchProcessingFormulaDetailChanges RecipeChanges
        {
            get => _recipeChanges;
            set
            {
                // Notification fires only when a different object is assigned. Changes made inside
                // the held object do not raise RecipeChanges here.
                if (_recipeChanges == value)
                {
                    return;
                }

                _recipeChanges = value;
                NotifyOfPropertyChange(NorrorelProperty.GetPropertyName(() => RecipeChanges));
            }
        }

        #endregion
    }
}
