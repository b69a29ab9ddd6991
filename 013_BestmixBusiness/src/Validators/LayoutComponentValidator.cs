/*
 * Validates a LayoutComponent by registering one rule per settings property. Each rule first
 * checks the component's DomainSubTypeName, so only the settings block that matches its subtype is
 * examined and the other blocks are ignored. A rule passes by returning null and fails by
 * returning a TokenWithParameters that names the message. Most rules are synchronous checks for
 * required ids or texts. The conditional-text filter rule is asynchronous and asks a
 * QueryDefinitionRightsHelper, built from the constructor's list object cache and permission set,
 * whether the selected filter items may be used; BeforeValidate subscribers receive the component
 * through the OnBeforeValidate override.
 */
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators.QueryDefinitions.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    public class LayoutComponentValidator : Validator<LayoutComponent>
    {
        /// <summary>
        /// Signature for BeforeValidate handlers, which receive the validator as sender and the
        /// component about to be validated.
        /// </summary>
        public delegate void BeforeValidateEventHandler(object sender, LayoutComponent layoutComponent);

        /// <summary>
        /// Raised from OnBeforeValidate; when it has no subscribers, nothing happens.
        /// </summary>
        public event BeforeValidateEventHandler BeforeValidate;

        /// <summary>
        /// Created once in the constructor and used only by ValidateSelectedItemsRights, so rights
        /// checks depend on the cache and permissions passed at construction.
        /// </summary>
        private readonly QueryDefinitionRightsHelper _queryDefinitionRightsHelper;

        public LayoutComponentValidator(ICanExecuteApiFunction canExecuteApiFunction, IListObjectCache listObjectCache, PermissionSet permissions) : base(canExecuteApiFunction)
        {
            _queryDefinitionRightsHelper = new QueryDefinitionRightsHelper(listObjectCache, permissions);

            // Default rules are added first, then the subtype-specific ones; each AddRule binds a
            // property path to the method that checks it, so a failure is reported against that
            // property.
            AddDefaultRules(true);
            
            AddRule(x => x.LayoutSettingsAnalysis.Unit, ValidateAnalysisUnit);
            AddRule(x => x.LayoutSettingsAnalysis.AnalysisVolumeUnit, ValidateVolumeAnalysisUnit);
            AddRule(x => x.LayoutSettingsAnalysis.Nutrient, ValidateAnalysisNutrient);
            AddRule(x => x.LayoutSettingsComposition.RoundingFactors, ValidateCompositionRoundingFactors);
            AddRule(x => x.LayoutSettingsCombination, ValidateCombinationFields);
            AddRule(x => x.LayoutSettingsAllergens.ValueForPresent, ValidateAllergensValueForPresent);
            AddRule(x => x.LayoutSettingsAllergens.ValueForCrossContamination, ValidateAllergensCrossContamination);
            AddRule(x => x.LayoutSettingsAllergens.ValueForAbsent, ValidateAllergensValueForAbsent);
            AddRule(x => x.LayoutSettingsAllergens.ValueForUnknown, ValidateAllergensValueForUnknown);
            AddRule(x => x.LayoutSettingsClaim.ValueForYes, ValidateClaimValueForYes);
            AddRule(x => x.LayoutSettingsClaim.ValueForNo, ValidateClaimValueForNo);
            AddRule(x => x.LayoutSettingsClaim.ValueForUnknown, ValidateClaimValueForUnknown);
            // ValidateFilter returns a Task, which makes this the one asynchronous rule among
            // synchronous ones.
            AddRule(x => x.LayoutSettingsConditionalText.ConditionsFilter , ValidateFilter);
            AddRule(x => x.LayoutSettingsServing.Unit , ValidateServingUnit);
        }

        /// <summary>
        /// A present-value text is required only for an allergens component that prints allergen
        /// status and prints it for present allergens. The &amp;&amp; chain stops at IsAllergens,
        /// so a null LayoutSettingsAllergens on another subtype is never dereferenced. A null value
        /// yields null from ?. and the ?? turns that into true, so both null and empty fail with
        /// RequiredValue.
        /// </summary>
        private TokenWithParameters ValidateAllergensValueForPresent(LayoutComponent entity)
        {
            var settings = entity.LayoutSettingsAllergens;
            if (IsAllergens(entity) && settings.PrintAllergenStatus && settings.PrintAllergenWhenPresent)
            {
                if (settings.ValueForPresent?.IsEmpty() ?? true)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Same pattern as the present check, but gated on PrintAllergenWhenCrossContamination and
        /// checking ValueForCrossContamination.
        /// </summary>
        private TokenWithParameters ValidateAllergensCrossContamination(LayoutComponent entity)
        {
            var settings = entity.LayoutSettingsAllergens;
            if (IsAllergens(entity) && settings.PrintAllergenStatus && settings.PrintAllergenWhenCrossContamination)
            {
                if (settings.ValueForCrossContamination?.IsEmpty() ?? true)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Same pattern, gated on PrintAllergenWhenAbsent and checking ValueForAbsent.
        /// </summary>
        private TokenWithParameters ValidateAllergensValueForAbsent(LayoutComponent entity)
        {
            var settings = entity.LayoutSettingsAllergens;
            if (IsAllergens(entity) && settings.PrintAllergenStatus && settings.PrintAllergenWhenAbsent)
            {
                if (settings.ValueForAbsent?.IsEmpty() ?? true)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Same pattern, gated on PrintAllergenWhenUnknown and checking ValueForUnknown.
        /// </summary>
        private TokenWithParameters ValidateAllergensValueForUnknown(LayoutComponent entity)
        {
            var settings = entity.LayoutSettingsAllergens;
            if (IsAllergens(entity) && settings.PrintAllergenStatus && settings.PrintAllergenWhenUnknown)
            {
                if (settings.ValueForUnknown?.IsEmpty() ?? true)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Claim counterpart of the allergen checks: ValueForYes is required only for a claim
        /// component with both PrintClaimStatus and PrintClaimWhenYes set, and null or empty fails.
        /// </summary>
        private TokenWithParameters ValidateClaimValueForYes(LayoutComponent entity)
        {
            var settings = entity.LayoutSettingsClaim;
            if (IsClaim(entity) && settings.PrintClaimStatus && settings.PrintClaimWhenYes)
            {
                if (settings.ValueForYes?.IsEmpty() ?? true)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Same claim pattern, using PrintClaimWhenNo and ValueForNo.
        /// </summary>
        private TokenWithParameters ValidateClaimValueForNo(LayoutComponent entity)
        {
            var settings = entity.LayoutSettingsClaim;
            if (IsClaim(entity) && settings.PrintClaimStatus && settings.PrintClaimWhenNo)
            {
                if (settings.ValueForNo?.IsEmpty() ?? true)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Same claim pattern, using PrintClaimWhenUnknown and ValueForUnknown.
        /// </summary>
        private TokenWithParameters ValidateClaimValueForUnknown(LayoutComponent entity)
        {
            var settings = entity.LayoutSettingsClaim;
            if (IsClaim(entity) && settings.PrintClaimStatus && settings.PrintClaimWhenUnknown)
            {
                if (settings.ValueForUnknown?.IsEmpty() ?? true)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// The subtype tests compare DomainSubTypeName with the Name of the matching
        /// BestmixLayoutComponentType entry by string equality.
        /// </summary>
        private bool IsComposition(LayoutComponent entity)
        {
            return entity.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentComposition.Name;
        }

        private bool IsAnalysis(LayoutComponent entity)
        {
            return entity.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentAnalysis.Name;
        }

        private bool IsServing(LayoutComponent entity)
        {
            return entity.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentServing.Name;
        }

        private bool IsConditionalText(LayoutComponent entity)
        {
            return entity.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentConditionalText.Name;
        }

        private bool IsCombination(LayoutComponent entity)
        {
            return entity.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentCombination.Name;
        }

        private bool IsAllergens(LayoutComponent entity)
        {
            return entity.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentAllergens.Name;
        }

        private bool IsClaim(LayoutComponent entity)
        {
            return entity.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentClaim.Name;
        }

        /// <summary>
        /// Treats null and 0 alike as missing, because GetValueOrDefault maps null to 0: null
        /// becomes 0 and fails, while 7 passes with null.
        /// </summary>
        private TokenWithParameters ValidateRequiredId(int? id)
        {
            if (id.GetValueOrDefault() != 0)
            {
                return null;
            }

            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        /// <summary>
        /// Analysis components must have a unit id other than null or 0.
        /// </summary>
        private TokenWithParameters ValidateAnalysisUnit(LayoutComponent entity)
        {
            if (!IsAnalysis(entity))
            {
                return null;
            }

            return ValidateRequiredId(entity.LayoutSettingsAnalysis.UnitId);
        }

        /// <summary>
        /// The volume unit is required only when an analysis component calculates on a volume base;
        /// otherwise it is not checked at all.
        /// </summary>
        private TokenWithParameters ValidateVolumeAnalysisUnit(LayoutComponent entity)
        {
            if (!(IsAnalysis(entity) && entity.LayoutSettingsAnalysis.CalculateOnVolumeBase))
            {
                return null;
            }

            return ValidateRequiredId(entity.LayoutSettingsAnalysis.AnalysisVolumeUnitId);
        }

        /// <summary>
        /// A nutrient id is required only for analysis components whose NutrientBase equals the
        /// PerNutrient name; any other base passes.
        /// </summary>
        private TokenWithParameters ValidateAnalysisNutrient(LayoutComponent entity)
        {
            if (!IsAnalysis(entity))
            {
                return null;
            }
            if (entity.LayoutSettingsAnalysis.NutrientBase == LayoutComponentNutrientBase.PerNutrient.Name)
            {
                return ValidateRequiredId(entity.LayoutSettingsAnalysis.NutrientId);
            }

            return null;
        }

        /// <summary>
        /// The rounding factor check itself lives in HasRoundingFactorErrors; this rule only maps a
        /// true result on a composition component to RequiredValue.
        /// </summary>
        private TokenWithParameters ValidateCompositionRoundingFactors(LayoutComponent entity)
        {
            if (IsComposition(entity) && entity.LayoutSettingsComposition.HasRoundingFactorErrors())
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Walks a combination's nested components and returns at the first one missing the set id
        /// its subtype needs. Analysis and serving need NutrientSetId, allergens need
        /// AllergenSetId, claim needs ClaimSetId, and other subtypes need none. Only HasValue is
        /// tested, so here a 0 id passes, unlike in ValidateRequiredId; an empty list passes.
        /// </summary>
        private TokenWithParameters ValidateCombinationFields(LayoutComponent entity)
        {
            if (!IsCombination(entity))
            {
                return null;
            }
            
            foreach (var setting in entity.LayoutSettingsCombination.LayoutComponents)
            {
                if (setting.LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentAnalysis.Name ||
                    setting.LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentServing.Name)
                {
                    if (!setting.NutrientSetId.HasValue)
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                }

                if (setting.LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentAllergens.Name)
                {
                    if (!setting.AllergenSetId.HasValue)
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                }

                if (setting.LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentClaim.Name)
                {
                    if (!setting.ClaimSetId.HasValue)
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Serving components need a unit id other than null or 0.
        /// </summary>
        private TokenWithParameters ValidateServingUnit(LayoutComponent entity)
        {
            if (!IsServing(entity))
            {
                return null;
            }

            return ValidateRequiredId(entity.LayoutSettingsServing.UnitId);
        }

        /// <summary>
        /// Runs the BeforeValidate handlers synchronously in subscription order, then returns an
        /// already completed task.
        /// </summary>
        protected override Task OnBeforeValidate(LayoutComponent layoutComponent)
        {
            BeforeValidate?.Invoke(this, layoutComponent);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only conditional text components are checked. Completeness is tested first, so an
        /// unfinished query reports the incomplete-query message and the rights helper is never
        /// called. Only a complete filter group has its selected items checked, and failing rights
        /// gives the insufficient-rights message.
        /// </summary>
        private async Task<TokenWithParameters> ValidateFilter(LayoutComponent layoutComponent)
        {
            if (layoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentConditionalText.Name)
            {
                if (!QueryDefinitionCompleteHelper.ValidateFilterGroupIsComplete(layoutComponent?.LayoutSettingsConditionalText.ConditionsFilter.FilterGroup))
                {
                    return new TokenWithParameters(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);
                }

                if (!await ValidateSelectedItemsRights(layoutComponent?.LayoutSettingsConditionalText.ConditionsFilter.FilterGroup))
                {
                    return new TokenWithParameters(BestmixToken.UiLabel_SaveLayoutComponentFilterEntitiesInsufficientRights);
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Public so callers can run the same rights check; the items in the filter group are
        /// checked against the Product domain type.
        /// </summary>
        public Task<bool> ValidateSelectedItemsRights(IFilterGroup filterGroup)
        {
            return _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filterGroup, BestmixDomainType.Product);
        }
    }
}
