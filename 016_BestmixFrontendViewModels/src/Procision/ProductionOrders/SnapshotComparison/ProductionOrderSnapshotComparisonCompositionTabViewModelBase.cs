/*
 * Shared base for composition tabs of a snapshot comparison. It keeps the grid's user-setting key
 * and reads the composition and price decimal counts from user settings once, at construction. It
 * also owns the selected composition value type. CreateAndSetOptionFormContext builds a lookup
 * form bound to that type. Picking a different entry stores the new type, refreshes the rows and
 * then raises OnCompositionValueTypeChanged, and derived classes pass these values on when they
 * populate their grids.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison
{
    public abstract class ProductionOrderSnapshotComparisonCompositionTabViewModelBase : ProductionOrderSnapshotComparisonTabViewModelBase, IProductionOrderSnapshotComparisonCompositionTabViewModelBase
    {
        protected readonly NorrorelUserSettingKey _gridUserSettingKey;
        protected readonly int _compositionDecimals;
        protected readonly int _priceDecimals;

        /// <summary>
        /// Starts at Percentage, so the first population uses the percentage value type until the
        /// user picks another.
        /// </summary>
        private string _compositionValueTypeName = ProductionOrderMaterialCompositionGridFieldKey.Percentage.Name;

        public ProductionOrderSnapshotComparisonCompositionTabViewModelBase(ProductionOrderSnapshotComparisonController snapshotController, NorrorelUserSettingKey gridUserSettingKey)
            : base(snapshotController)
        {
            _gridUserSettingKey = gridUserSettingKey;

            // Load user settings
            _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
            // Missing settings fall back to 2 price decimals and 4 composition decimals. Both are
            // read only here, so a later settings change takes effect only in a new instance.
            _priceDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
        }

        public string CompositionValueTypeName
        {
            get => _compositionValueTypeName;
            private set
            {
                if (string.Equals(_compositionValueTypeName, value, StringComparison.Ordinal))
                    return;

                _compositionValueTypeName = value;
                OnPropertyChanged(nameof(CompositionValueTypeName));
            }
        }

        protected NorrorelFormContext2<TViewModel> CreateAndSetOptionFormContext<TViewModel>() where TViewModel : ProductionOrderSnapshotComparisonCompositionTabViewModelBase
        {
            // TViewModel must be this instance's own type or one of its bases; otherwise the cast
            // yields null and the form has no model to bind.
            var context = new NorrorelFormContext2<TViewModel>(this as TViewModel);
            // The lookup offers only the keys from GetForSnapshotComparisonComposition, has an
            // empty label and is shown without labels. Selecting an entry calls
            // CompositionValueTypeChanged with the chosen name.
            context.AddFieldEnumLookup(NorrorelTranslateToken.Empty, x => x.CompositionValueTypeName, ProductionOrderMaterialCompositionGridFieldKey.GetForSnapshotComparisonComposition(), CompositionValueTypeChanged, DisplayWidth.Width300);
            context.ShowLabels = false;
            return context;
        }

        public event EventHandler<ProductionOrderSnapshotCompositionValueTypedChangedEventArgs> OnCompositionValueTypeChanged;

        public async Task CompositionValueTypeChanged(string compositionValueTypeName)
        {
            // Choosing the same name does nothing: no refresh and no event. The property is set
            // before the refresh so the refresh reads the new type, and the event fires only after
            // the awaited refresh call returns.
            if (CompositionValueTypeName != compositionValueTypeName)
            {
                CompositionValueTypeName = compositionValueTypeName;
                await RefreshRowsInstantlyOrDelayed();

                var args = new ProductionOrderSnapshotCompositionValueTypedChangedEventArgs(compositionValueTypeName);
                OnCompositionValueTypeChanged?.Invoke(this, args);
            }
        }
    }
}
