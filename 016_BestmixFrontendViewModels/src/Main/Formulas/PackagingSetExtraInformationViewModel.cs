/*
 * Builds the read-only price and weight summary shown for a packaging set of a recipe: the recipe
 * or product value, the packaging set value and the packed total. Initialize stores the recipe,
 * the shared packaging rows and an optional historical snapshot, builds the composition, unit and
 * price converters, and reads decimal settings before handing off to the base class. RefreshData
 * rebuilds the base collections from GetExtraInformation, which adds three price values only with
 * the show-prices permission, followed by three weight values. With a snapshot, values come from
 * it and are converted to the current currency and unit system; otherwise they are computed live
 * from the recipe and the top-level packaging rows.
 */
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.HasExtraInformation;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using UserSettingKey = Bestmix.Domain.NorrorelEnums.UserSettingKey;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public sealed class PackagingSetExtraInformationViewModel : ExtraInformationViewModel<PackagingSet>
    {

        /// <summary>
        /// Resolves, or creates when absent, the control settings for the vertical and horizontal
        /// flow grids from the given keys and exposes them for the view.
        /// </summary>
        public PackagingSetExtraInformationViewModel(NorrorelUserSettingKey verticalFlowGridUserSettingKey, NorrorelUserSettingKey horizontalFlowGridSettingKey) : base(false)
        {
            VerticalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(verticalFlowGridUserSettingKey);
            HorizontalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(horizontalFlowGridSettingKey);
        }

        public ControlUserSetting VerticalFlowGridUserSetting { get; }
        public ControlUserSetting HorizontalFlowGridUserSetting { get; }

        private Formula _recipe;
        private NorrorelObservableCollection<PackagingRow> _packagingRows;
        private UnitConverterComposition _compositionConverter;
        private UnitConverter _unitConverter;
        private UnitConverterPrice _priceConverter;
        private PackagingCompositionHelper _compositionHelper;
        private ProductPackagingSetInfo _historicalInfo;

        private int _compositionDecimals;
        private int _priceValuesDecimals;

        public bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices);

        /// <summary>
        /// Historical mode depends only on whether a snapshot was passed to Initialize; every
        /// getter below branches on it.
        /// </summary>
        private bool IsHistorical => _historicalInfo != null;

        /// <summary>
        /// All fields are assigned before base.Initialize is called, because the getters below read
        /// the converters, helper and rows without null checks.
        /// </summary>
        public async Task Initialize(Formula recipe, PackagingSet packagingSet, NorrorelObservableCollection<PackagingRow> packagingRows, IHasExtraInformationValues hasExtraInformationValues, ProductPackagingSetInfo historicalInfo = null)
        {
            _recipe = recipe;
            _packagingRows = packagingRows;
            _historicalInfo = historicalInfo;
            // Each converter and the helper receive their own new BestmixSharedBusinessServices
            // wrapper around the same SharedBusinessServices.
            _compositionConverter = await
                UnitConverterFactory.BuildUnitCompositionConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
            _unitConverter = await UnitConverterFactory.BuildUnitConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
            _priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
            _compositionHelper = new PackagingCompositionHelper(new BestmixSharedBusinessServices(SharedBusinessServices), _unitConverter, _priceConverter, Wds);
            // When a setting is missing, the null-conditional call yields null and the fallback
            // applies: 4 composition decimals and 2 price decimals.
            _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
            _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;

            base.Initialize(packagingSet, hasExtraInformationValues);
        }

        /// <summary>
        /// Does nothing until the base Initialized flag is set; the full collection is rebuilt only
        /// when HasAdditionalItems is true and is otherwise left as it was.
        /// </summary>
        public override void RefreshData()
        {
            if (Initialized)
            {
                InfoOnTopCollection.Clear();
                InfoOnTopCollection.AddRange(GetExtraInformation(false));

                if (HasAdditionalItems)
                {
                    AllInfoOnTopCollection.Clear();
                    AllInfoOnTopCollection.AddRange(GetExtraInformation(true));
                }
            }
        }

        /// <summary>
        /// Without the show-prices permission only the three weight values are returned; with it,
        /// the three price values come first, then the weights.
        /// </summary>
        protected override IEnumerable<ITypedValue> GetExtraInformation(bool includeAdditional)
        {
            return !HasFunctionShowPrices ? GetWeightExtraInformation() : GetPriceExtraInformation().Concat(GetWeightExtraInformation());
        }

        private IEnumerable<ITypedValue> GetPriceExtraInformation()
        {
            var productionPrice = GetFormulaPrice();
            var packagingSetPrice = GetPackagingSetPrice();

            // In historical mode the label reads product price instead of recipe price; a null
            // price is passed through unchanged rather than shown as 0.
            var priceExtraInformation = new ExtraInformationTypedValue
            {
                DataTypeName = NorrorelDataType.Numeric.Name,
                NumberOfDecimals = _priceValuesDecimals,
                ValueDescriptionTokenName = IsHistorical ? BestmixToken.Field_ProductPrice.Name : BestmixToken.Field_RecipePrice.Name,
                UnitId = Wds.CurrencyId,
                VisualValue = productionPrice
            };
            // A missing packaging set price is shown as 0.
            var packagingPriceExtraInformation = new ExtraInformationTypedValue
            {
                DataTypeName = NorrorelDataType.Numeric.Name,
                NumberOfDecimals = _priceValuesDecimals,
                ValueDescriptionTokenName = BestmixToken.UiLabel_PackagingSetPrice.Name,
                UnitId = Wds.CurrencyId,
                VisualValue = packagingSetPrice ?? 0
            };
            // Both parts count as 0 when null, so a null recipe price with a packaging price of
            // 3.5 gives a total of 3.5.
            var totalPriceExtraInformation = new ExtraInformationTypedValue
            {
                DataTypeName = NorrorelDataType.Numeric.Name,
                NumberOfDecimals = _priceValuesDecimals,
                ValueDescriptionTokenName = BestmixToken.UiLabel_TotalPackedPrice.Name,
                UnitId = Wds.CurrencyId,
                VisualValue = (productionPrice ?? 0) + (packagingSetPrice ?? 0)
            };
            return new List<ITypedValue> { priceExtraInformation, packagingPriceExtraInformation, totalPriceExtraInformation };
        }

        private IEnumerable<ITypedValue> GetWeightExtraInformation()
        {
            var formulaWeight = GetFormulaWeight();
            var packagingSetWeight = GetPackagingSetWeight();

            // Weights use the composition decimals and the composition unit of the converter, not
            // the price settings.
            var formulaWeightExtraInformation = new ExtraInformationTypedValue
            {
                DataTypeName = NorrorelDataType.Numeric.Name,
                NumberOfDecimals = _compositionDecimals,
                ValueDescriptionTokenName = IsHistorical ? BestmixToken.Field_ProductWeight.Name : BestmixToken.Field_RecipeWeight.Name,
                UnitId = _compositionConverter.CompositionUnitId,
                VisualValue = formulaWeight
            };
            var packagingSetWeightExtraInformation = new ExtraInformationTypedValue
            {
                DataTypeName = NorrorelDataType.Numeric.Name,
                NumberOfDecimals = _compositionDecimals,
                ValueDescriptionTokenName = BestmixToken.UiLabel_PackagingSetWeight.Name,
                UnitId = _compositionConverter.CompositionUnitId,
                VisualValue = packagingSetWeight
            };
            // Only the formula weight falls back to 0; the packaging set weight is added as is, so
            // with lifted nullable addition a null packaging weight makes the total null, while a
            // null formula weight with 1.2 packaging gives 1.2.
            var totalPackedWeightExtraInformation = new ExtraInformationTypedValue
            {
                DataTypeName = NorrorelDataType.Numeric.Name,
                NumberOfDecimals = _compositionDecimals,
                ValueDescriptionTokenName = BestmixToken.UiLabel_TotalPackedWeight.Name,
                UnitId = _compositionConverter.CompositionUnitId,
                VisualValue = (formulaWeight ?? 0) + packagingSetWeight
            };
            return new List<ITypedValue> { formulaWeightExtraInformation, packagingSetWeightExtraInformation, totalPackedWeightExtraInformation };
        }

        /// <summary>
        /// The snapshot price is stored in its own currency and is converted to the current
        /// currency Wds.CurrencyId; the live price comes from the composition helper for the entity
        /// and the recipe.
        /// </summary>
        private double? GetFormulaPrice()
        {
            return IsHistorical
                ? _priceConverter.ConvertFromUnitToUnit(_historicalInfo.ProductPrice, _historicalInfo.CurrencyId,
                    Wds.CurrencyId)
                : _compositionHelper.GetFormulaPrice(Entity, _recipe);
        }
        /// <summary>
        /// Live mode sums TotalPrice over the rows flagged IsTopLevel only; all other rows are left
        /// out of the sum.
        /// </summary>
        private double? GetPackagingSetPrice()
        {
            return IsHistorical
                ? _priceConverter.ConvertFromUnitToUnit(_historicalInfo.PackagingSetPrice, _historicalInfo.CurrencyId,
                    Wds.CurrencyId)
                : _packagingRows.Where(x => x.IsTopLevel).Sum(x => x.TotalPrice);
        }

        /// <summary>
        /// Both the snapshot weight and the live weight from the helper pass through the
        /// base-to-unit-system conversion, so the formula weight matches the composition unit used
        /// in its label.
        /// </summary>
        private double? GetFormulaWeight()
        {
            return _compositionConverter.ConvertValueFromBaseToUnitSystem(IsHistorical
                ? _historicalInfo.ProductWeight
                : _compositionHelper.GetFormulaWeight(Entity, _recipe));
        }

        /// <summary>
        /// Unlike the formula weight, only the snapshot weight is converted here; the live sum of
        /// TotalWeight over top-level rows is returned without conversion.
        /// </summary>
        private double? GetPackagingSetWeight()
        {
            return IsHistorical
                ? _compositionConverter.ConvertValueFromBaseToUnitSystem(_historicalInfo.PackagingSetWeight)
                : _packagingRows.Where(x => x.IsTopLevel).Sum(x => x.TotalWeight);
        }
    }
}
