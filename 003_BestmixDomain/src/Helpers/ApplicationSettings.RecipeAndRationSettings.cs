/*
 * Exposes recipe, ration, post-processing and related application settings as typed,
 * change-notifying properties over a keyed setting store reached through Get. Most getters read
 * the entry's Value through a null-conditional access and a cast, and fall back to a fixed default
 * when the entry or its value is missing. Setters compare against that effective value, write
 * through Get and then raise change notifications. Name-based settings store a string and pair it
 * with a read-only property that resolves it through GetByName, so a write notifies both. Folder
 * template settings live in backing fields, and id settings resolve to list objects through
 * GetListObject.
 */
using System;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.SyncSettings;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Helpers
{
    public partial class ApplicationSettings : Norrorel.Framework.Core.OverwritableObjectWithListObjects, Norrorel.Framework.DomainObjectInterfaces.IHasFieldErrors
    {
        /// <summary>
        /// Defaults to true when no value is stored, so site availability counts as on until
        /// someone explicitly switches it off.
        /// </summary>
        public bool IngredientsDefaultSiteAvailability
        {
            // Unboxing to bool? covers both a missing entry (null from ?.) and a stored null, and
            // both fall through to the default. A stored value of another type would throw
            // InvalidCastException here.
            get { return ((bool?)Get(BestmixApplicationSettingKey.IngredientsDefaultSiteAvailability)?.Value) ?? true; }
            set
            {
                // The comparison uses the effective value, default included. With no stored entry
                // the getter yields true, so assigning true returns here without writing or
                // notifying, and the default stays unpersisted. Assigning false writes false.
                if (IngredientsDefaultSiteAvailability == value) return;
                // Unlike the getter, this line dereferences the entry without ?., so an entry for
                // the key must exist before any assignment.
                Get(BestmixApplicationSettingKey.IngredientsDefaultSiteAvailability).Value = value;
                // Raised only after the store holds the new value, so listeners that read the
                // property back see the updated value.
                NotifyOfPropertyChange(() => IngredientsDefaultSiteAvailability);
            }
        }

        /// <summary>
        /// Also defaults to true, so with nothing stored the price question counts as enabled.
        /// </summary>
        public bool RecipeNoIngredientPriceAsk
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RecipeNoIngredientPriceAsk)?.Value) ?? true; }
            set
            {
                if (RecipeNoIngredientPriceAsk == value) return;
                Get(BestmixApplicationSettingKey.RecipeNoIngredientPriceAsk).Value = value;
                NotifyOfPropertyChange(() => RecipeNoIngredientPriceAsk);
            }
        }

        /// <summary>
        /// Holds the chosen price action as its name string. When nothing is stored it reports the
        /// name of BestmixPriceAction.IngredientNotAvailable.
        /// </summary>
        public string RecipeNoIngredientPriceActionName
        {
            get { return (string)Get(BestmixApplicationSettingKey.RecipeNoIngredientPriceAction)?.Value ?? BestmixPriceAction.IngredientNotAvailable.Name; }
            set
            {
                // Case-insensitive comparison, so assigning the current name in different casing
                // returns early and the stored casing is kept.
                if (string.Equals(RecipeNoIngredientPriceActionName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                Get(BestmixApplicationSettingKey.RecipeNoIngredientPriceAction).Value = value;
                // Both the resolved action and its name are notified, because
                // RecipeNoIngredientPriceAction is computed from this string and has no setter of
                // its own.
                NotifyOfPropertyChange(() => RecipeNoIngredientPriceAction);
                NotifyOfPropertyChange(() => RecipeNoIngredientPriceActionName);
            }
        }
        /// <summary>
        /// Resolved from the name on every read, so it always follows the stored string. To change
        /// it, assign RecipeNoIngredientPriceActionName.
        /// </summary>
        public BestmixPriceAction RecipeNoIngredientPriceAction
        {
            get { return BestmixPriceAction.GetByName(RecipeNoIngredientPriceActionName); }
        }

        /// <summary>
        /// Has no fallback, so null means no price is configured.
        /// </summary>
        public double? RecipeNoIngredientPricePrice
        {
            get
            {
                return (double?)Get(BestmixApplicationSettingKey.RecipeNoIngredientPricePrice)?.Value;
            }
            set
            {
                // Nullable Equals works on an empty value as well: null equals null and returns
                // early, while null against a number proceeds to the write.
                if (RecipeNoIngredientPricePrice.Equals(value)) return;
                Get(BestmixApplicationSettingKey.RecipeNoIngredientPricePrice).Value = value;
                NotifyOfPropertyChange(() => RecipeNoIngredientPricePrice);
            }
        }
        /// <summary>
        /// Ration counterpart of the recipe price settings. It uses its own keys and the same true
        /// default, so recipe and ration can be set independently.
        /// </summary>
        public bool RationNoIngredientPriceAsk
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationNoIngredientPriceAsk)?.Value) ?? true; }
            set
            {
                if (RationNoIngredientPriceAsk == value) return;
                Get(BestmixApplicationSettingKey.RationNoIngredientPriceAsk).Value = value;
                NotifyOfPropertyChange(() => RationNoIngredientPriceAsk);
            }
        }

        /// <summary>
        /// Same fallback name as the recipe variant, kept under a separate key.
        /// </summary>
        public string RationNoIngredientPriceActionName
        {
            get { return (string)Get(BestmixApplicationSettingKey.RationNoIngredientPriceAction)?.Value ?? BestmixPriceAction.IngredientNotAvailable.Name; }
            set
            {
                if (string.Equals(RationNoIngredientPriceActionName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                Get(BestmixApplicationSettingKey.RationNoIngredientPriceAction).Value = value;
                NotifyOfPropertyChange(() => RationNoIngredientPriceAction);
                NotifyOfPropertyChange(() => RationNoIngredientPriceActionName);
            }
        }
        public BestmixPriceAction RationNoIngredientPriceAction
        {
            get { return BestmixPriceAction.GetByName(RationNoIngredientPriceActionName); }
        }

        public double? RationNoIngredientPricePrice
        {
            get
            {
                return (double?)Get(BestmixApplicationSettingKey.RationNoIngredientPricePrice)?.Value;
            }
            set
            {
                // Same null-safe comparison as the recipe price. Assigning the current value, null
                // included, writes nothing.
                if (RationNoIngredientPricePrice.Equals(value)) return;
                Get(BestmixApplicationSettingKey.RationNoIngredientPricePrice).Value = value;
                NotifyOfPropertyChange(() => RationNoIngredientPricePrice);
            }
        }

        /// <summary>
        /// Defaults to false, so fixed costs stay off while no value is stored.
        /// </summary>
        public bool UseFixedCosts
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.UseFixedCosts)?.Value) ?? false; }
            set
            {
                if (UseFixedCosts == value) return;
                Get(BestmixApplicationSettingKey.UseFixedCosts).Value = value;
                NotifyOfPropertyChange(() => UseFixedCosts);
            }
        }
        /// <summary>
        /// This flag and the threshold, capacity and rounding flags that follow all default to
        /// false when unset, with separate keys for recipe and ration.
        /// </summary>
        public bool RecipeUseThresholdAsProductionMinimum
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RecipeUseThresholdAsProductionMinimum)?.Value) ?? false; }
            set
            {
                if (RecipeUseThresholdAsProductionMinimum == value) return;
                Get(BestmixApplicationSettingKey.RecipeUseThresholdAsProductionMinimum).Value = value;
                NotifyOfPropertyChange(() => RecipeUseThresholdAsProductionMinimum);
            }
        }

        public bool RecipeUseMaterialMaxCapacityForOptimization
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RecipeUseMaterialMaxCapacityForOptimization)?.Value) ?? false; }
            set
            {
                if (RecipeUseMaterialMaxCapacityForOptimization == value) return;
                Get(BestmixApplicationSettingKey.RecipeUseMaterialMaxCapacityForOptimization).Value = value;
                NotifyOfPropertyChange(() => RecipeUseMaterialMaxCapacityForOptimization);
            }
        }

        public bool RationUseThresholdAsProductionMinimum
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationUseThresholdAsProductionMinimum)?.Value) ?? false; }
            set
            {
                if (RationUseThresholdAsProductionMinimum == value) return;
                Get(BestmixApplicationSettingKey.RationUseThresholdAsProductionMinimum).Value = value;
                NotifyOfPropertyChange(() => RationUseThresholdAsProductionMinimum);
            }
        }

        public bool RationUseMaterialMaxCapacityForOptimization
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationUseMaterialMaxCapacityForOptimization)?.Value) ?? false; }
            set
            {
                if (RationUseMaterialMaxCapacityForOptimization == value) return;
                Get(BestmixApplicationSettingKey.RationUseMaterialMaxCapacityForOptimization).Value = value;
                NotifyOfPropertyChange(() => RationUseMaterialMaxCapacityForOptimization);
            }
        }

        public bool RecipeUseRoundingFactorAsStepValue
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RecipeUseRoundingFactorAsStepValue)?.Value) ?? false; }
            set
            {
                if (RecipeUseRoundingFactorAsStepValue == value) return;
                Get(BestmixApplicationSettingKey.RecipeUseRoundingFactorAsStepValue).Value = value;
                NotifyOfPropertyChange(() => RecipeUseRoundingFactorAsStepValue);
            }
        }

        public bool RationUseRoundingFactorAsStepValue
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationUseRoundingFactorAsStepValue)?.Value) ?? false; }
            set
            {
                if (RationUseRoundingFactorAsStepValue == value) return;
                Get(BestmixApplicationSettingKey.RationUseRoundingFactorAsStepValue).Value = value;
                NotifyOfPropertyChange(() => RationUseRoundingFactorAsStepValue);
            }
        }



        /// <summary>
        /// The raw stored value is a fraction. VisualRecipeMinimumDifferencePerc presents the same
        /// setting scaled by 100.
        /// </summary>
        public double? RecipeMinimumDifferencePerc
        {
            get { return (double?)Get(BestmixApplicationSettingKey.RecipeMinimumDifferencePerc)?.Value; }
            set
            {
                if (RecipeMinimumDifferencePerc.Equals(value)) return;
                Get(BestmixApplicationSettingKey.RecipeMinimumDifferencePerc).Value = value;
                // The visual property is derived from this one, so it must be notified too, or
                // bound views would keep showing the old percentage.
                NotifyOfPropertyChange(() => VisualRecipeMinimumDifferencePerc);
                NotifyOfPropertyChange(() => RecipeMinimumDifferencePerc);
            }
        }

        /// <summary>
        /// Percentage view of RecipeMinimumDifferencePerc. Reads multiply the stored fraction by
        /// 100, and writes divide by 100 and route through the raw setter.
        /// </summary>
        public double? VisualRecipeMinimumDifferencePerc
        {
            // A stored 0.05 reads as 5. When nothing is stored, the constant fallback is returned
            // exactly as written, without scaling.
            get { return RecipeMinimumDifferencePerc.HasValue ? RecipeMinimumDifferencePerc * 100 : 9.999999999999999E-05; }
            set
            {
                // Lifted equality on double?, so assigning the value already shown, including the
                // fallback while unset, changes nothing.
                if (VisualRecipeMinimumDifferencePerc == value) return;
                // The percentage is stored as a fraction, so 5 becomes 0.05.
                RecipeMinimumDifferencePerc = value / 100;
                NotifyOfPropertyChange(() => VisualRecipeMinimumDifferencePerc);
            }
        }

        /// <summary>
        /// The property name differs from its key, CompoundRecipeApplyIngAvailability, so searches
        /// by key will not find the property name. The same holds for the report flag below.
        /// </summary>
        public bool RecipeApplyMaterialAvailability
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.CompoundRecipeApplyIngAvailability)?.Value) ?? false; }
            set
            {
                if (RecipeApplyMaterialAvailability == value) return;
                Get(BestmixApplicationSettingKey.CompoundRecipeApplyIngAvailability).Value = value;
                NotifyOfPropertyChange(() => RecipeApplyMaterialAvailability);
            }
        }

        public bool RecipeReportMaterialAvailability
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.CompoundRecipeReportIngAvailability)?.Value) ?? false; }
            set
            {
                if (RecipeReportMaterialAvailability == value) return;
                Get(BestmixApplicationSettingKey.CompoundRecipeReportIngAvailability).Value = value;
                NotifyOfPropertyChange(() => RecipeReportMaterialAvailability);
            }
        }

        /// <summary>
        /// Defaults to false, so the supply sum ratio is not calculated until it is switched on.
        /// </summary>
        public bool RecipeCalculateSupplySumRatio
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RecipeCalculateSupplySumRatio)?.Value) ?? false; }
            set
            {
                if (RecipeCalculateSupplySumRatio == value) return;
                Get(BestmixApplicationSettingKey.RecipeCalculateSupplySumRatio).Value = value;
                NotifyOfPropertyChange(() => RecipeCalculateSupplySumRatio);
            }
        }
        /// <summary>
        /// Defaults to true, the same as the ingredient site availability setting.
        /// </summary>
        public bool RecipesDefaultSiteAvailability
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RecipesDefaultSiteAvailability)?.Value) ?? true; }
            set
            {
                if (RecipesDefaultSiteAvailability == value) return;
                Get(BestmixApplicationSettingKey.RecipesDefaultSiteAvailability).Value = value;
                NotifyOfPropertyChange(() => RecipesDefaultSiteAvailability);
            }
        }
        /// <summary>
        /// Defaults to false when no value is stored.
        /// </summary>
        public bool GeneralSubRecipesUnavailableInCustomerRecipes
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.GeneralSubRecipesUnavailableInCustomerRecipes)?.Value) ?? false; }
            set
            {
                if (GeneralSubRecipesUnavailableInCustomerRecipes == value) return;
                Get(BestmixApplicationSettingKey.GeneralSubRecipesUnavailableInCustomerRecipes).Value = value;
                NotifyOfPropertyChange(() => GeneralSubRecipesUnavailableInCustomerRecipes);
            }
        }

        /// <summary>
        /// Kept in a backing field rather than the keyed store, so this getter and setter never go
        /// through Get.
        /// </summary>
        public FolderDefaultTemplates RecipeFolderDefaultTemplates
        {
            get { return _recipeFolderDefaultTemplates; }
            set
            {
                // Static object.Equals handles a null on either side and uses the type's own
                // Equals override if one exists, so assigning an equal instance raises no
                // notification.
                if (Equals(_recipeFolderDefaultTemplates, value)) return;
                _recipeFolderDefaultTemplates = value;
                NotifyOfPropertyChange(() => RecipeFolderDefaultTemplates);
            }
        }
        /// <summary>
        /// Name-backed like the price actions. It falls back to the name of
        /// BestmixReferenceRecipeType.Keep, and ReferenceRecipeType resolves it.
        /// </summary>
        public string ReferenceRecipeTypeName
        {
            get { return (string)Get(BestmixApplicationSettingKey.ReferenceRecipeType)?.Value ?? BestmixReferenceRecipeType.Keep.Name; }
            set
            {
                if (string.Equals(ReferenceRecipeTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                Get(BestmixApplicationSettingKey.ReferenceRecipeType).Value = value;
                NotifyOfPropertyChange(() => ReferenceRecipeType);
                NotifyOfPropertyChange(() => ReferenceRecipeTypeName);
            }
        }
        public BestmixReferenceRecipeType ReferenceRecipeType
        {
            get { return BestmixReferenceRecipeType.GetByName(ReferenceRecipeTypeName); }
        }
        /// <summary>
        /// Falls back to the name of BestmixCopyFrameworkLink.No when unset. Comparison and
        /// notification follow the same pattern as the other name settings.
        /// </summary>
        public string CopyFrameworkLinkName
        {
            get { return (string)Get(BestmixApplicationSettingKey.CopyFrameworkLink)?.Value ?? BestmixCopyFrameworkLink.No.Name; }
            set
            {
                if (string.Equals(CopyFrameworkLinkName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                Get(BestmixApplicationSettingKey.CopyFrameworkLink).Value = value;
                NotifyOfPropertyChange(() => CopyFrameworkLink);
                NotifyOfPropertyChange(() => CopyFrameworkLinkName);
            }
        }
        public BestmixCopyFrameworkLink CopyFrameworkLink
        {
            get { return BestmixCopyFrameworkLink.GetByName(CopyFrameworkLinkName); }
        }
        /// <summary>
        /// Falls back to the name of BestmixFormulaOptimizationStatus.Loaded. The typed
        /// PostProcessingMinimalOptimizationStatus property is resolved from this string on every
        /// read.
        /// </summary>
        public string PostProcessingMinimalOptimizationStatusName
        {
            get { return (string)Get(BestmixApplicationSettingKey.PostProcessingMinimalOptimizationStatus)?.Value ?? BestmixFormulaOptimizationStatus.Loaded.Name; }
            set
            {
                if (string.Equals(PostProcessingMinimalOptimizationStatusName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                Get(BestmixApplicationSettingKey.PostProcessingMinimalOptimizationStatus).Value = value;
                NotifyOfPropertyChange(() => PostProcessingMinimalOptimizationStatus);
                NotifyOfPropertyChange(() => PostProcessingMinimalOptimizationStatusName);
            }
        }
        public BestmixFormulaOptimizationStatus PostProcessingMinimalOptimizationStatus
        {
            get { return BestmixFormulaOptimizationStatus.GetByName(PostProcessingMinimalOptimizationStatusName); }
        }
        /// <summary>
        /// Falls back to the name of BestmixPostProcessingSortingOrder.LowestLevel when no value is
        /// stored.
        /// </summary>
        public string PostProcessingSortingOrderName
        {
            get { return (string)Get(BestmixApplicationSettingKey.PostProcessingSortingOrder)?.Value ?? BestmixPostProcessingSortingOrder.LowestLevel.Name; }
            set
            {
                if (string.Equals(PostProcessingSortingOrderName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                Get(BestmixApplicationSettingKey.PostProcessingSortingOrder).Value = value;
                NotifyOfPropertyChange(() => PostProcessingSortingOrder);
                NotifyOfPropertyChange(() => PostProcessingSortingOrderName);
            }
        }
        public BestmixPostProcessingSortingOrder PostProcessingSortingOrder
        {
            get { return BestmixPostProcessingSortingOrder.GetByName(PostProcessingSortingOrderName); }
        }

        /// <summary>
        /// Backed by the AbsoluteRationApplyIngAvailability key, whose name differs from the
        /// property name. RationReportMaterialAvailability maps to
        /// AbsoluteRationReportIngAvailability in the same way.
        /// </summary>
        public bool RationApplyMaterialAvailability
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.AbsoluteRationApplyIngAvailability)?.Value) ?? false; }
            set
            {
                if (RationApplyMaterialAvailability == value) return;
                Get(BestmixApplicationSettingKey.AbsoluteRationApplyIngAvailability).Value = value;
                NotifyOfPropertyChange(() => RationApplyMaterialAvailability);
            }
        }
        public bool RationCalculateSupplySumRatio
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationCalculateSupplySumRatio)?.Value) ?? false; }
            set
            {
                if (RationCalculateSupplySumRatio == value) return;
                Get(BestmixApplicationSettingKey.RationCalculateSupplySumRatio).Value = value;
                NotifyOfPropertyChange(() => RationCalculateSupplySumRatio);
            }
        }
        public bool RationReportMaterialAvailability
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.AbsoluteRationReportIngAvailability)?.Value) ?? false; }
            set
            {
                if (RationReportMaterialAvailability == value) return;
                Get(BestmixApplicationSettingKey.AbsoluteRationReportIngAvailability).Value = value;
                NotifyOfPropertyChange(() => RationReportMaterialAvailability);
            }
        }
        /// <summary>
        /// This flag and the sub-recipe flags after it default to false while unset.
        /// </summary>
        public bool RationAllowSuboptimalDM
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationAllowSuboptimalDM)?.Value) ?? false; }
            set
            {
                if (RationAllowSuboptimalDM == value) return;
                Get(BestmixApplicationSettingKey.RationAllowSuboptimalDM).Value = value;
                NotifyOfPropertyChange(() => RationAllowSuboptimalDM);
            }
        }
        public bool RationCalculateConstraintsForSubrecipes
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationCalculateConstraintsForSubrecipes)?.Value) ?? false; }
            set
            {
                if (RationCalculateConstraintsForSubrecipes == value) return;
                Get(BestmixApplicationSettingKey.RationCalculateConstraintsForSubrecipes).Value = value;
                NotifyOfPropertyChange(() => RationCalculateConstraintsForSubrecipes);
            }
        }
        public bool RationUseSubRecipeOverlayPriceDuringOptimization
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationUseSubRecipeOverlayPriceDuringOptimization)?.Value) ?? false; }
            set
            {
                if (RationUseSubRecipeOverlayPriceDuringOptimization == value) return;
                Get(BestmixApplicationSettingKey.RationUseSubRecipeOverlayPriceDuringOptimization).Value = value;
                NotifyOfPropertyChange(() => RationUseSubRecipeOverlayPriceDuringOptimization);
            }
        }
        /// <summary>
        /// One of the few ration flags that defaults to true, so limits are overwritten when
        /// nothing is stored.
        /// </summary>
        public bool RationOverwriteLowerUpperLimitWhenUpdatingConcentrate
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationOverwriteLowerUpperLimitWhenUpdatingConcentrate)?.Value) ?? true; }
            set
            {
                if (RationOverwriteLowerUpperLimitWhenUpdatingConcentrate == value) return;
                Get(BestmixApplicationSettingKey.RationOverwriteLowerUpperLimitWhenUpdatingConcentrate).Value = value;
                NotifyOfPropertyChange(() => RationOverwriteLowerUpperLimitWhenUpdatingConcentrate);
            }
        }

        /// <summary>
        /// Defaults to false when no value is stored.
        /// </summary>
        public bool RationAddCostConcentrateToRecipeFromRation
        {
            get { return ((bool?)Get(BestmixApplicationSettingKey.RationAddCostConcentrateToRecipeFromRation)?.Value) ?? false; }
            set
            {
                if (RationAddCostConcentrateToRecipeFromRation == value) return;
                Get(BestmixApplicationSettingKey.RationAddCostConcentrateToRecipeFromRation).Value = value;
                NotifyOfPropertyChange(() => RationAddCostConcentrateToRecipeFromRation);
            }
        }



        /// <summary>
        /// Field-backed like the recipe folder templates, and it uses the same null-safe equality
        /// check before notifying.
        /// </summary>
        public FolderDefaultTemplates RationFolderDefaultTemplates
        {
            get { return _rationFolderDefaultTemplates; }
            set
            {
                if (Equals(_rationFolderDefaultTemplates, value)) return;
                _rationFolderDefaultTemplates = value;
                NotifyOfPropertyChange(() => RationFolderDefaultTemplates);
            }
        }
        public FolderDefaultTemplates RecipeProjectFolderDefaultTemplates
        {
            get { return _recipeProjectFolderDefaultTemplates; }
            set
            {
                if (Equals(_recipeProjectFolderDefaultTemplates, value)) return;
                _recipeProjectFolderDefaultTemplates = value;
                NotifyOfPropertyChange(() => RecipeProjectFolderDefaultTemplates);
            }
        }
        public FolderDefaultTemplates RationProjectFolderDefaultTemplates
        {
            get { return _rationProjectFolderDefaultTemplates; }
            set
            {
                if (Equals(_rationProjectFolderDefaultTemplates, value)) return;
                _rationProjectFolderDefaultTemplates = value;
                NotifyOfPropertyChange(() => RationProjectFolderDefaultTemplates);
            }
        }
        public FolderDefaultTemplates CustomerFolderDefaultTemplates
        {
            get { return _customerFolderDefaultTemplates; }
            set
            {
                if (Equals(_customerFolderDefaultTemplates, value)) return;
                _customerFolderDefaultTemplates = value;
                NotifyOfPropertyChange(() => CustomerFolderDefaultTemplates);
            }
        }
        public FolderDefaultTemplates IngredientFolderDefaultTemplates
        {
            get { return _ingredientFolderDefaultTemplates; }
            set
            {
                if (Equals(_ingredientFolderDefaultTemplates, value)) return;
                _ingredientFolderDefaultTemplates = value;
                NotifyOfPropertyChange(() => IngredientFolderDefaultTemplates);
            }
        }
        /// <summary>
        /// Stores only the language id. A null id means nothing is stored and has no fallback.
        /// </summary>
        public int? CalculateIngredientOutputLanguageId
        {
            get
            {
                return (int?)Get(BestmixApplicationSettingKey.CalculateIngredientOutputLanguage)?.Value;
            }
            set
            {
                if (CalculateIngredientOutputLanguageId.Equals(value)) return;
                Get(BestmixApplicationSettingKey.CalculateIngredientOutputLanguage).Value = value;
                // The resolved language is notified before the id, since
                // CalculateIngredientOutputLanguage is looked up from the id on each read.
                NotifyOfPropertyChange(() => CalculateIngredientOutputLanguage);
                NotifyOfPropertyChange(() => CalculateIngredientOutputLanguageId);
            }
        }

        /// <summary>
        /// Read-only. Each read passes the current id, null included, to GetListObject, so to
        /// change it, assign CalculateIngredientOutputLanguageId.
        /// </summary>
        public ListDataLanguage CalculateIngredientOutputLanguage
        {
            get
            {
                return GetListObject<ListDataLanguage>(CalculateIngredientOutputLanguageId, true);
            }
        }
        /// <summary>
        /// Stores only the unit system id, following the same id-plus-lookup pattern as the output
        /// language.
        /// </summary>
        public int? CalculateIngredientOutputUnitSystemId
        {
            get
            {
                return (int?)Get(BestmixApplicationSettingKey.CalculateIngredientOutputUnitSystem)?.Value;
            }
            set
            {
                if (CalculateIngredientOutputUnitSystemId.Equals(value)) return;
                Get(BestmixApplicationSettingKey.CalculateIngredientOutputUnitSystem).Value = value;
                NotifyOfPropertyChange(() => CalculateIngredientOutputUnitSystem);
                NotifyOfPropertyChange(() => CalculateIngredientOutputUnitSystemId);
            }
        }

        /// <summary>
        /// Resolved from CalculateIngredientOutputUnitSystemId on every read through GetListObject,
        /// so it has no state of its own.
        /// </summary>
        public ListUnitSystem CalculateIngredientOutputUnitSystem
        {
            get
            {
                return GetListObject<ListUnitSystem>(CalculateIngredientOutputUnitSystemId, true);
            }
        }
    }
}
