/*
 * Builds the ordered list of extra-information values shown above a formula (recipe, ration or
 * product), combining general totals, basis and concentrate figures, nutrient values and parameter
 * values. InitializeExtraInformationOnEntity fills unit and overlay texts on the entity's typed
 * values and caches the decimal settings and the show-prices permission in fields.
 * GetExtraInformation and its helpers read those fields to pick which values appear, how many
 * decimals each gets and whether it is editable. Each group supplies its own sequence numbers, and
 * the combined list is sorted by them. RefreshData updates nutrient values in place on the
 * collections already built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.HasExtraInformation;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public sealed class FormulaExtraInformationViewModel<TFormula> : ExtraInformationViewModel<TFormula>, IFormulaExtraInformationViewModel where TFormula : Formula
{
    #region fields

    /// <summary>
    /// Set only by the formula constructor; the project constructor leaves it at the enum default.
    /// It controls editability of the pricelist, batch weight, density and concentrate pricelist.
    /// </summary>
    private readonly FormulaOpenedFrom _formulaOpenedFrom;

    /// <summary>
    /// True only when opened as a Multiblend main or sub recipe; it makes every total and parameter
    /// value read-only and adds the Multiblend price.
    /// </summary>
    private readonly bool _isOpenedFromMultiblend;

    /// <summary>
    /// The three decimal fields and the show-prices flag hold zero or false until
    /// InitializeExtraInformationOnEntity has run, so the Get methods depend on that call happening
    /// first.
    /// </summary>
    private int _compositionDecimals;

    private int _consumptionDecimals;

    private int _priceValuesDecimals;

    private bool _hasFunctionShowPrices;

    #endregion

    #region properties

    [NotNull]
    [ItemNotNull]
    public ControlUserSetting VerticalFlowGridUserSetting { get; }

    [NotNull]
    [ItemNotNull]
    public ControlUserSetting HorizontalFlowGridUserSetting { get; }

    #endregion

    #region constructors

    /// <summary>
    /// Factory for a formula screen; the two keys select the stored layout settings of the vertical
    /// and horizontal flow grids.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    public static FormulaExtraInformationViewModel<TFormula> CreateInstanceForFormula([NotNull] NorrorelUserSettingKey verticalFlowGridUserSettingKey, [NotNull] NorrorelUserSettingKey horizontalFlowGridSettingKey, FormulaOpenedFrom formulaOpenedFrom = FormulaOpenedFrom.Product)
    {
        return new FormulaExtraInformationViewModel<TFormula>(verticalFlowGridUserSettingKey, horizontalFlowGridSettingKey, formulaOpenedFrom);
    }

    /// <summary>
    /// Factory for project use: UsedInProject becomes true, no flow-grid user setting is read, and
    /// the opened-from value keeps its enum default, so _isOpenedFromMultiblend stays false.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    public static FormulaExtraInformationViewModel<TFormula> CreateInstanceForProject()
    {
        return new FormulaExtraInformationViewModel<TFormula>(usedInProject: true);
    }

    /// <summary>
    /// Chains to the private constructor with usedInProject false first, so the base is set up
    /// before the user settings are fetched or created.
    /// </summary>
    private FormulaExtraInformationViewModel([NotNull] NorrorelUserSettingKey verticalFlowGridUserSettingKey, [NotNull] NorrorelUserSettingKey horizontalFlowGridSettingKey, FormulaOpenedFrom formulaOpenedFrom)
        : this(usedInProject: false)
    {
        VerticalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(verticalFlowGridUserSettingKey);
        HorizontalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(horizontalFlowGridSettingKey);
        _formulaOpenedFrom = formulaOpenedFrom;
        _isOpenedFromMultiblend = _formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);
    }

    private FormulaExtraInformationViewModel(bool usedInProject)
        : base(usedInProject)
    {
    }

    #endregion

    #region methods

    /// <summary>
    /// Runs the base initialization first, then overwrites overlay labels and units on the entity's
    /// typed values and caches settings that the Get methods use later.
    /// </summary>
    protected override void InitializeExtraInformationOnEntity()
    {
        base.InitializeExtraInformationOnEntity();

        // A null postfix gives the plain total label with no basis or concentrate suffix.
        SetOverlayDescriptions(Entity.VisualTotalAmountOnTop, null);

        Entity.VisualEvaporationTillOnTop.UnitDescriptionOvl = BestmixToken.Field_PercentageDM.TokenTranslatedValue;

        // Example: currency "EUR" and price weight unit "kg" give "EUR/kg"; if either is null,
        // interpolation inserts an empty string, so a missing currency yields "/kg".
        var priceDescription = $"{Wds.Currency?.DescriptionOrNoDescription}/{Wds.PriceWeightUnit?.DescriptionOrNoDescription}";
        Entity.VisualTotalPriceOnProductOnTop.UnitDescriptionOvl = priceDescription;
        Entity.VisualProductPriceOnTop.UnitDescriptionOvl = priceDescription;
        Entity.VisualHistoricalProductPriceOnTop.UnitDescriptionOvl = priceDescription;
        Entity.VisualOverlayPriceOnTop.UnitDescriptionOvl = priceDescription;
        Entity.VisualPricePerReferenceNutrientOnTop.UnitDescriptionOvl = priceDescription;
        // This value is a total, so its unit is the currency alone, without the per-weight part.
        Entity.VisualTotalPricePerReferenceNutrientOnTop.UnitDescriptionOvl = Wds.Currency?.DescriptionOrNoDescription;
        Entity.VisualMarginOnTop.UnitDescriptionOvl = priceDescription;
        Entity.VisualProductionCostOnTop.UnitDescriptionOvl = priceDescription;
        Entity.VisualAddedCostOnTop.UnitDescriptionOvl = priceDescription;
        Entity.VisualAddedCostConcentrateOnTop.UnitDescriptionOvl = priceDescription;

        var consumptionUnitDescription = Wds.ConsumptionWeightUnit?.DescriptionOrNoDescription;
        Entity.ForecastValueOnTop.UnitDescriptionOvl = consumptionUnitDescription;

        // Basis and concentrate labels are needed only in this mode, the same condition under
        // which GetExtraInformation adds those two groups.
        if (Entity.FormulateAsConcentrate)
        {
            SetOverlayDescriptions(Entity.VisualBasisAmountOnTop, BestmixToken.UILabel_PostfixBasis);
            Entity.VisualBasisPriceOnProductOnTop.UnitDescriptionOvl = priceDescription;
            Entity.VisualBasisPricePerReferenceNutrientOnTop.UnitDescriptionOvl = priceDescription;

            SetOverlayDescriptions(Entity.VisualConcentrateAmountOnTop, BestmixToken.UILabel_PostfixConcentrate);
            Entity.VisualConcentratePriceOnProductOnTop.UnitDescriptionOvl = priceDescription;
            Entity.VisualConcentrateProductPriceOnTop.UnitDescriptionOvl = priceDescription;
            Entity.VisualConcentratePricePerReferenceNutrientOnTop.UnitDescriptionOvl = priceDescription;
        }

        // Rations and other formulas read different composition-decimal keys. A missing setting
        // makes the ?. chain null, so the default applies: 4 for composition and consumption, 2
        // for prices.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(Entity is Ration ? UserSettingKey.UserSettingsRation_CompositionDecimals.Name : UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        _consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
        _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
        // Each entity type is checked against its own show-prices permission; an entity that is
        // not a Recipe, Ration or Product gets false.
        _hasFunctionShowPrices = (Entity is Recipe && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices)) ||
                                 (Entity is Ration && Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices)) ||
                                 (Entity is Product && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices));

        // Without the permission the pricelist values are left untouched, and the price-related
        // entries are also skipped later.
        if (_hasFunctionShowPrices)
        {
            // ?? binds tighter than ?:, so a null pricelist counts as no read permission and the
            // value is set to null instead of the description.
            Entity.PricelistOnTop.VisualValue = Entity.IngredientPricelist?.HasReadPermission ?? false ? Entity.IngredientPricelist.DescriptionOrNoDescription : null;
            // Only a Ration has a concentrate pricelist; every other entity type gets null here.
            Entity.ConcentratePricelistOnTop.VisualValue = Entity is Ration ration && (ration.ConcentrateIngredientPricelist?.HasReadPermission ?? false) ? ration.ConcentrateIngredientPricelist.DescriptionOrNoDescription : null;
        }
    }

    /// <summary>
    /// Base refresh runs first; then the nutrient values on the visible collection are recalculated
    /// from the current constraints and analysis.
    /// </summary>
    public override void RefreshData()
    {
        base.RefreshData();
        NutrientExtraInformationTypedValueHelper.UpdateValues(InfoOnTopCollection.OfType<NutrientExtraInformationTypedValue>(), Entity.NutrientConstraints, Entity.Analysis);

        // The full collection, including additional items, is refreshed only when such items
        // exist.
        if (HasAdditionalItems)
        {
            NutrientExtraInformationTypedValueHelper.UpdateValues(AllInfoOnTopCollection.OfType<NutrientExtraInformationTypedValue>(), Entity.NutrientConstraints, Entity.Analysis);
        }
    }

    /// <summary>
    /// With batch-weight display the unit overlay is left as it was; any other display type shows
    /// the amount as a percentage.
    /// </summary>
    private void SetOverlayDescriptions([NotNull] ExtraInformationTypedValue visualAmountOnTop, NorrorelTranslateToken postfixToken)
    {
        string totalOverlayText = postfixToken == null ? BestmixToken.Field_Total.TokenTranslatedValue : $"{BestmixToken.Field_Total.TokenTranslatedValue} {postfixToken.TokenTranslatedValue}";
        string totalBatchTextOverlayText = postfixToken == null ? BestmixToken.Field_TotalBatch.TokenTranslatedValue : $"{BestmixToken.Field_Total.TokenTranslatedValue} {postfixToken.TokenTranslatedValue}";

        if (Entity.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name)
        {
            visualAmountOnTop.DescriptionOvl = totalBatchTextOverlayText;
        }
        else
        {
            visualAmountOnTop.DescriptionOvl = totalOverlayText;
            visualAmountOnTop.UnitDescriptionOvl = "%";
        }
    }

    /// <summary>
    /// Chooses the manage-result-parameter permission that matches the entity type; any other type
    /// returns false.
    /// </summary>
    private bool HasPermissionForResultParameter()
    {
        if (Entity is Recipe)
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterValues);
        }

        if (Entity is Ration)
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageResultParameterValues);
        }

        return Entity is Product && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterValues);
    }

    /// <summary>
    /// Collects the groups in a fixed order, and the final stable sort by sequence interleaves
    /// them. Entries with equal sequence numbers keep the order in which they were added.
    /// </summary>
    protected override IEnumerable<ITypedValue> GetExtraInformation(bool includeAdditional)
    {
        List<TypedValueWithSequence> typedValues = [];

        typedValues.AddRange(GetGeneralInformationTypedValuesForTotalComposition(includeAdditional));

        if (Entity.FormulateAsConcentrate)
        {
            typedValues.AddRange(GetGeneralInformationTypedValuesForBasisComposition(includeAdditional));
            typedValues.AddRange(GetGeneralInformationTypedValuesForConcentrateComposition(includeAdditional));
        }

        if (Entity is Product)
        {
            // For a Product, the entry described as Price is relabelled with the historical-price
            // token; if no such entry was added, nothing changes.
            TypedValueWithSequence priceTypedValue = typedValues.Where(x => (x.TypedValue as ExtraInformationTypedValue).DescriptionOrNoDescription == BestmixToken.Field_Price).FirstOrDefault();

            if (priceTypedValue != null)
            {
                (priceTypedValue.TypedValue as ExtraInformationTypedValue).ValueDescriptionTokenName = BestmixToken.Field_HistoricalPrice.DisplayToken;
            }
        }

        typedValues.AddRange(GetNutrientInformationTypedValues(includeAdditional));

        // Materialized so the IsEditable changes below apply to the same objects that are then
        // added to the result.
        List<TypedValueWithSequence> parameterTypedValuesList = GetParameterInformationTypedValues(includeAdditional).ToList();

        foreach (TypedValueWithSequence typedValueWithSequence in parameterTypedValuesList)
        {
            // Only parameters that are editable at this point are checked; the code here never
            // turns a read-only one editable.
            if (typedValueWithSequence.TypedValue is ParameterExtraInformationTypedValue parameterTypedValue && parameterTypedValue.IsEditable)
            {
                if (_isOpenedFromMultiblend)
                {
                    parameterTypedValue.IsEditable = false;
                }
                else
                {
                    // A parameter with no matching selection counts as not shown in the result, so
                    // it stays editable.
                    bool isResultParameterValue = HasExtraInformationValues.ParameterSelections.GetByDomainKey(new ParameterValue(parameterTypedValue.ParameterId).DomainKey)?.ShowInResult ?? false;

                    bool hasPermissionForResultParameter = HasPermissionForResultParameter();

                    // Example: a result parameter opened outside Multiblend, for a Recipe whose
                    // user lacks RecipeFunction_ManageResultParameterValues, becomes read-only.
                    if (isResultParameterValue && !hasPermissionForResultParameter)
                    {
                        parameterTypedValue.IsEditable = false;
                    }
                }
            }
        }

        typedValues.AddRange(parameterTypedValuesList);

        return typedValues.OrderBy(x => x.Sequence).Select(x => x.TypedValue);
    }

    [NotNull]
    [ItemNotNull]
    private IEnumerable<TypedValueWithSequence> GetGeneralInformationTypedValuesForTotalComposition(bool includeAdditional)
    {
        List<TypedValueWithSequence> typedValues = [];

        // ToDictionary throws on a duplicate key, so each information-on-top property may occur
        // only once among the configured values.
        Dictionary<BestmixInformationOnTopProperty, ExtraGeneralParameterInformationValue> extraInformationValuesByProperty =
            HasExtraInformationValues.ExtraGeneralParameterInformationValues.Where(x => x.InformationOnTopProperty != null).ToDictionary(x => x.InformationOnTopProperty, x => x);

        // Weights and amounts use the composition-decimals user setting.
        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualTotalWeightOnTop, shouldUseCompositionDecimalsFromUserSettings: true);
        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualNetWeightOnTop, shouldUseCompositionDecimalsFromUserSettings: true);
        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualTotalAmountOnTop, shouldUseCompositionDecimalsFromUserSettings: true);

        // Price totals are added only with the show-prices permission and use the price-decimals
        // setting.
        if (_hasFunctionShowPrices)
        {
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualTotalPriceOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualTotalPriceOnProductOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualProductPriceOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualHistoricalProductPriceOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualOverlayPriceOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualProductionCostOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualMarginOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualAddedCostOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
        }

        if (_hasFunctionShowPrices)
        {
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualPricePerReferenceNutrientOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualTotalPricePerReferenceNutrientOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
        }

        // These entries keep their own NumberOfDecimals, since no decimals flag is passed.
        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.OptimizationStatusOnTop);
        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.ReferenceNutrientOnTop);
        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.ReferenceNutrientAbsoluteOnTop);
        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.ReferenceNutrientOnDryMatterOnTop);
        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.ReferenceNutrientOnVolumeOnTop);
        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.ReferenceNutrientOnProductOnTop);

        // The pricelist and batch weight are never offered in project use.
        if (!UsedInProject)
        {
            if (_hasFunctionShowPrices)
            {
                // The pricelist is read-only when opened from Formula, Project or ManageSubRecipe.
                bool canBeEditable = _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Formula, FormulaOpenedFrom.Project, FormulaOpenedFrom.ManageSubRecipe);

                // A recipe whose pricelist source is Dimension is also read-only, whatever it was
                // opened from.
                if (Entity is Recipe recipe && recipe.PricelistSourceName == BestmixPricelistSource.Dimension.Name)
                {
                    canBeEditable = false;
                }

                AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.PricelistOnTop, canBeEditable: canBeEditable);
            }

            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualBatchWeightOnTop, canBeEditable: !(_formulaOpenedFrom == FormulaOpenedFrom.Project));
        }

        // Batch, material, inclusion, evaporation, swing and manual-analysis values apply to
        // recipe-based entities only.
        if (Entity is RecipeBase recipeBase)
        {
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(recipeBase.VisualNetBatchWeightOnTop, canBeEditable: false);

            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(recipeBase.VisualMaterialWeightOnTop, shouldUseCompositionDecimalsFromUserSettings: true, canBeEditable: false);

            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualInclusionRateOnTop);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualInclusionRateDMOnTop);
            if (Entity.HasEvaporation)
            {
                AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualEvaporationOnTop);
            }

            // Evaporation-till is added for either of the two methods that include it.
            if (Entity.EvaporationMethodName.IsIn(BestmixFormulaEvaporationMethod.EvaporationTill.Name, BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporationTill.Name))
            {
                AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualEvaporationTillOnTop);
            }

            // Swing constraints need swing enabled and a non-project context.
            if (Wds.SwingEnabled() && !UsedInProject)
            {
                AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.UseSwingConstraintsOnTop);
            }

            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(recipeBase.AllowManualAnalysisOnTop);
        }

        if (Entity is Recipe recipe1)
        {
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(recipe1.VisualFeedingRateOnTop, shouldUseCompositionDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(recipe1.VisualFeedingRateDMOnTop, shouldUseCompositionDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(recipe1.ActiveProductVersionOnTop, canBeEditable: false);
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(recipe1.ActiveProductCreatedOnOnTop, canBeEditable: false);

            // The Multiblend price appears only when opened from Multiblend and prices may be
            // shown, and it is always read-only.
            if (_isOpenedFromMultiblend && _hasFunctionShowPrices)
            {
                AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(recipe1.VisualMBPriceOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true, canBeEditable: false);
            }

            // The forecast uses the consumption-decimals setting read from the Multiblend key.
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(recipe1.ForecastValueOnTop, shouldUseConsumptionDecimalsFromUserSettings: true, canBeEditable: false);
        }

        // Density and total volume apply only to liquid recipes; density is read-only when opened
        // from Project.
        if (Entity.LiquidRecipe)
        {
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualDensityOnTop, canBeEditable: !(_formulaOpenedFrom == FormulaOpenedFrom.Project));
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualTotalVolumeOnTop, shouldUseCompositionDecimalsFromUserSettings: true);
        }

        if (Entity is Ration ration)
        {
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(ration.VisualTotalWeightDMOnTop, shouldUseCompositionDecimalsFromUserSettings: true);

            // Concentrate shares and added concentrate cost are shown only for rations formulated
            // as concentrate.
            if (Entity.FormulateAsConcentrate)
            {
                AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualPercentageConcentrateOnProduct);
                AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualPercentageConcentrateInDm);
                AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.VisualAddedCostConcentrateOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            }
        }

        // Approval status is added only for products when approval roles are in use.
        if (Entity is Product product && AppSettings.UseApprovalRoles)
        {
            AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(product.ApprovalStatusOnTop, canBeEditable: false);
        }

        AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable(Entity.AnimalTypeOnTop, canBeEditable: false);

        return typedValues;

        // Each candidate passes three filters in order: a configured value exists for its
        // property, it is marked to show in the total, and it is not an additional-only entry
        // unless additional items are requested. If several decimals flags are set, composition
        // wins over price, and price over consumption.
        void AddGeneralExtraInformationTypedValueForTotalCompositionIfApplicable([NotNull] ExtraInformationTypedValue typedValue, bool shouldUseCompositionDecimalsFromUserSettings = false, bool shouldUsePriceValuesDecimalsFromUserSettings = false, bool shouldUseConsumptionDecimalsFromUserSettings = false, bool canBeEditable = true)
        {
            if (!extraInformationValuesByProperty.TryGetValue(typedValue.InformationOnTopProperty, out ExtraGeneralParameterInformationValue extraValue))
            {
                return;
            }

            if (!extraValue.ShowOnTop)
            {
                return;
            }

            if (!includeAdditional && extraValue.AdditionalTotal)
            {
                return;
            }

            if (shouldUseCompositionDecimalsFromUserSettings)
            {
                typedValue.NumberOfDecimals = _compositionDecimals;
            }
            else if (shouldUsePriceValuesDecimalsFromUserSettings)
            {
                typedValue.NumberOfDecimals = _priceValuesDecimals;
            }
            else if (shouldUseConsumptionDecimalsFromUserSettings)
            {
                typedValue.NumberOfDecimals = _consumptionDecimals;
            }

            // Editable only if the configuration allows total editing, the caller allows it and
            // the screen is not opened from Multiblend. Example: EditTotal true and canBeEditable
            // true but Multiblend gives read-only.
            typedValue.IsEditable = extraValue.EditTotal && canBeEditable && !_isOpenedFromMultiblend;

            // The total-specific sequence is used, so this entry sorts among other groups by
            // SequenceTotal.
            typedValues.Add(new TypedValueWithSequence(typedValue, extraValue.SequenceTotal));
        }
    }

    [NotNull]
    [ItemNotNull]
    private IEnumerable<TypedValueWithSequence> GetGeneralInformationTypedValuesForBasisComposition(bool includeAdditional)
    {
        List<TypedValueWithSequence> typedValues = [];

        // Like the total-composition variant, entries with a null InformationOnTopProperty are
        // left out before ToDictionary.
        Dictionary<BestmixInformationOnTopProperty, ExtraGeneralParameterInformationValue> extraInformationValuesByProperty =
            HasExtraInformationValues.ExtraGeneralParameterInformationValues.Where(x => x.InformationOnTopProperty != null).ToDictionary(x => x.InformationOnTopProperty, x => x);

        // Basis weight and amount use the composition decimals.
        AddGeneralExtraInformationTypedValueForBasisCompositionIfApplicable(Entity.VisualBasisWeightOnTop, shouldUseCompositionDecimalsFromUserSettings: true);
        AddGeneralExtraInformationTypedValueForBasisCompositionIfApplicable(Entity.VisualBasisAmountOnTop, shouldUseCompositionDecimalsFromUserSettings: true);

        if (_hasFunctionShowPrices)
        {
            AddGeneralExtraInformationTypedValueForBasisCompositionIfApplicable(Entity.VisualBasisPriceOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForBasisCompositionIfApplicable(Entity.VisualBasisPriceOnProductOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
        }

        // The basis pricelist is added with no editability override of its own.
        if (!UsedInProject && _hasFunctionShowPrices)
        {
            AddGeneralExtraInformationTypedValueForBasisCompositionIfApplicable(Entity.PricelistOnTop);
        }

        // The per-reference-nutrient basis price needs a valid reference nutrient and the
        // show-prices permission.
        if (Entity.HasValidReferenceNutrientAndValue && _hasFunctionShowPrices)
        {
            AddGeneralExtraInformationTypedValueForBasisCompositionIfApplicable(Entity.VisualBasisPricePerReferenceNutrientOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
        }

        return typedValues;

        // Uses the basis-specific show, additional, edit and sequence settings. Editability comes
        // from EditBasis alone; the opened-from value and the Multiblend flag are not checked
        // here.
        void AddGeneralExtraInformationTypedValueForBasisCompositionIfApplicable([NotNull] ExtraInformationTypedValue typedValue, bool shouldUseCompositionDecimalsFromUserSettings = false, bool shouldUsePriceValuesDecimalsFromUserSettings = false)
        {
            if (!extraInformationValuesByProperty.TryGetValue(typedValue.InformationOnTopProperty, out ExtraGeneralParameterInformationValue extraValue))
            {
                return;
            }

            if (!extraValue.ShowOnTopBasis)
            {
                return;
            }

            if (!includeAdditional && extraValue.AdditionalBasis)
            {
                return;
            }

            if (shouldUseCompositionDecimalsFromUserSettings)
            {
                typedValue.NumberOfDecimals = _compositionDecimals;
            }
            else if (shouldUsePriceValuesDecimalsFromUserSettings)
            {
                typedValue.NumberOfDecimals = _priceValuesDecimals;
            }

            typedValue.IsEditable = extraValue.EditBasis;

            typedValues.Add(new TypedValueWithSequence(typedValue, extraValue.SequenceBasis));
        }
    }

    [NotNull]
    [ItemNotNull]
    private IEnumerable<TypedValueWithSequence> GetGeneralInformationTypedValuesForConcentrateComposition(bool includeAdditional)
    {
        List<TypedValueWithSequence> typedValues = [];

        Dictionary<BestmixInformationOnTopProperty, ExtraGeneralParameterInformationValue> extraInformationValuesByProperty =
            HasExtraInformationValues.ExtraGeneralParameterInformationValues.Where(x => x.InformationOnTopProperty != null).ToDictionary(x => x.InformationOnTopProperty, x => x);

        // Same pattern as the basis group, but with the concentrate-specific settings.
        AddGeneralExtraInformationTypedValueForConcentrateCompositionIfApplicable(Entity.VisualConcentrateWeightOnTop, shouldUseCompositionDecimalsFromUserSettings: true);
        AddGeneralExtraInformationTypedValueForConcentrateCompositionIfApplicable(Entity.VisualConcentrateAmountOnTop, shouldUseCompositionDecimalsFromUserSettings: true);

        if (_hasFunctionShowPrices)
        {
            AddGeneralExtraInformationTypedValueForConcentrateCompositionIfApplicable(Entity.VisualConcentratePriceOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForConcentrateCompositionIfApplicable(Entity.VisualConcentratePriceOnProductOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
            AddGeneralExtraInformationTypedValueForConcentrateCompositionIfApplicable(Entity.VisualConcentrateProductPriceOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
        }

        AddGeneralExtraInformationTypedValueForConcentrateCompositionIfApplicable(Entity.VisualConcentrateEvaporationOnTop);

        if (!UsedInProject && _hasFunctionShowPrices)
        {
            // The concentrate pricelist is read-only when opened from Project.
            AddGeneralExtraInformationTypedValueForConcentrateCompositionIfApplicable(Entity.ConcentratePricelistOnTop, canBeEditable: !(_formulaOpenedFrom == FormulaOpenedFrom.Project));
        }

        if (Entity.HasValidReferenceNutrientAndValue && _hasFunctionShowPrices)
        {
            AddGeneralExtraInformationTypedValueForConcentrateCompositionIfApplicable(Entity.VisualConcentratePricePerReferenceNutrientOnTop, shouldUsePriceValuesDecimalsFromUserSettings: true);
        }

        return typedValues;

        // Editable only when the caller allows it and EditConcentrate is set; the Multiblend flag
        // is not checked here.
        void AddGeneralExtraInformationTypedValueForConcentrateCompositionIfApplicable([NotNull] ExtraInformationTypedValue typedValue, bool shouldUseCompositionDecimalsFromUserSettings = false, bool shouldUsePriceValuesDecimalsFromUserSettings = false, bool canBeEditable = true)
        {
            if (!extraInformationValuesByProperty.TryGetValue(typedValue.InformationOnTopProperty, out ExtraGeneralParameterInformationValue extraValue))
            {
                return;
            }

            if (!extraValue.ShowOnTopConcentrate)
            {
                return;
            }

            if (!includeAdditional && extraValue.AdditionalConcentrate)
            {
                return;
            }

            if (shouldUseCompositionDecimalsFromUserSettings)
            {
                typedValue.NumberOfDecimals = _compositionDecimals;
            }
            else if (shouldUsePriceValuesDecimalsFromUserSettings)
            {
                typedValue.NumberOfDecimals = _priceValuesDecimals;
            }

            typedValue.IsEditable = canBeEditable && extraValue.EditConcentrate;

            typedValues.Add(new TypedValueWithSequence(typedValue, extraValue.SequenceConcentrate));
        }
    }

    [NotNull]
    [ItemNotNull]
    private IEnumerable<TypedValueWithSequence> GetNutrientInformationTypedValues(bool includeAdditional)
    {
        // Absolute-type nutrient values are kept only when the entity has an absolute composition,
        // and only nutrients the user may read are kept.
        List<ExtraNutrientInformationValue> extraNutrientInformationValues = HasExtraInformationValues.ExtraNutrientInformationValues.Where(x => (Entity.HasAbsoluteComposition || x.ConstraintTypeName != BestmixFormulaNutrientValueType.Absolute.Name) && x.Nutrient.HasReadPermission).ToList();

        // Returns two lists, the normal nutrient values and the additional ones; the
        // reference-nutrient flag is passed as the inverse of HasInvalidReferenceNutrientAndValue.
        var (nutrientTypedValues, additionalNutrientTypedValues) = NutrientExtraInformationTypedValueHelper.GetTypedValues(extraNutrientInformationValues, !Entity.HasInvalidReferenceNutrientAndValue, Entity.LiquidRecipe, Wds.UnitSystemId);

        // Both lists get values from the current constraints and analysis before one of them is
        // returned.
        NutrientExtraInformationTypedValueHelper.UpdateValues(nutrientTypedValues, Entity.NutrientConstraints, Entity.Analysis);
        NutrientExtraInformationTypedValueHelper.UpdateValues(additionalNutrientTypedValues, Entity.NutrientConstraints, Entity.Analysis);

        // includeAdditional returns the additional list in place of the normal one, not both;
        // DisplaySequence is converted to an int to serve as the sort key.
        return (includeAdditional ? additionalNutrientTypedValues : nutrientTypedValues).Select(x => new TypedValueWithSequence(x, Convert.ToInt32(x.DisplaySequence)));
    }
    #endregion
}
