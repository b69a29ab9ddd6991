/*
 * Backs the edit screen of a unit system: a header form of four unit lookups, a grid of
 * per-nutrient display formats and a grid of per-parameter decimal settings, with each grid
 * filtered through a folder tree. OnInitialized first builds the parameters grid. It then builds
 * the nutrients grid while the nutrient and parameter lists load, and only afterwards creates the
 * folder trees, whose callbacks overwrite the grids' FixedFilter. Decimal edits are clamped to 0–8
 * and written straight onto the row. Unit changes go to the server through ExecuteFunction on the
 * edited entity while the affected grid shows a busy indicator. GetFieldsOnTab and TabErrors serve
 * the per-tab validation contract.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class UnitSystemEditViewModel : EditViewModelBase<UnitSystem>, IHasTabIndexValidation
    {
        /// <summary>
        /// Tab positions; GetFieldsOnTab matches only index 0, which holds the header form fields.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexNutrients = 1;

        private int _selectedTabIndex;
        /// <summary>
        /// Backing fields for the bindable properties below; each setter compares with Equals and
        /// returns early, so assigning the same instance again raises no PropertyChanged.
        /// </summary>
        private NorrorelGridContext<NutrientDisplayFormatter> _nutrientsGridContext;
        private NorrorelGridContext<ParameterDecimalsValue>   _unitSystemParametersGridContext;
        private IControlUserSetting                        _nutrientsGridUserSettings;
        private IControlUserSetting                        _parametersGridUserSettings;
        private FolderNavigationViewModel<ListNutrient>    _folderNavigationViewModel;
        private FolderNavigationViewModel<ListParameter>   _parameterFolderNavigationViewModel;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                {
                    return;
                }

                _selectedTabIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Evaluated on every read and never cached, so each binding refresh asks the permission
        /// check again.
        /// </summary>
        public bool NutrientsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.UnitSystem_TabNutrients, false);

        public bool ParametersVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.UnitSystem_TabParameters, false);

        public NorrorelGridContext<NutrientDisplayFormatter> NutrientsGridContext
        {
            get => _nutrientsGridContext;
            set
            {
                if (Equals(_nutrientsGridContext, value))
                {
                    return;
                }

                _nutrientsGridContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<ParameterDecimalsValue> UnitSystemParametersGridContext
        {
            get => _unitSystemParametersGridContext;
            set
            {
                if (Equals(_unitSystemParametersGridContext, value))
                {
                    return;
                }

                _unitSystemParametersGridContext = value;
                OnPropertyChanged();
            }
        }

        public IControlUserSetting NutrientsGridUserSettings
        {
            get => _nutrientsGridUserSettings;
            set
            {
                if (Equals(_nutrientsGridUserSettings, value))
                {
                    return;
                }

                _nutrientsGridUserSettings = value;
                OnPropertyChanged();
            }
        }

        public IControlUserSetting ParametersGridUserSettings
        {
            get => _parametersGridUserSettings;
            set
            {
                if (Equals(_parametersGridUserSettings, value))
                {
                    return;
                }

                _parametersGridUserSettings = value;
                OnPropertyChanged();
            }
        }

        public FolderNavigationViewModel<ListNutrient> NutrientFolders
        {
            get => _folderNavigationViewModel;
            set
            {
                if (Equals(_folderNavigationViewModel, value))
                {
                    return;
                }

                _folderNavigationViewModel = value;
                OnPropertyChanged();
            }
        }

        public FolderNavigationViewModel<ListParameter> ParameterFolders
        {
            get => _parameterFolderNavigationViewModel;
            set
            {
                if (Equals(_parameterFolderNavigationViewModel, value))
                {
                    return;
                }

                _parameterFolderNavigationViewModel = value;
                OnPropertyChanged();
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // New entities open on index 0, the general tab; existing ones open on index 1, the
            // nutrients tab by the constants above.
            SelectedTabIndex = IsNewlyCreatedEntity ? 0 : 1;
            // These control settings use fixed keys and are separate from the UserSettings that
            // each grid context receives, which are keyed by row type.
            NutrientsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.UnitSystem_Edit_NutrientsGrid);
            ParametersGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.UnitSystem_Edit_ParametersGrid);
            // The parameters grid is awaited on its own before the other loads start; the
            // nutrients grid and both list fetches below then run at the same time and are awaited
            // one by one.
            UnitSystemParametersGridContext = await CreateParametersGridContext();

            var nutrientsgridTask = CreateNutrientsGridContext();
            // Started without awaiting so both list requests overlap with building the nutrients
            // grid.
            var getAllNutrientsTask = ApiClient.GetListObjects<ListNutrient>();
            var getAllParametersTask = ApiClient.GetListObjects<ListParameter>();

            NutrientsGridContext = await nutrientsgridTask;

            var allNutrients = await getAllNutrientsTask;
            // Both grid contexts are assigned before the folder trees are built, because the
            // folder-change callbacks set FixedFilter on them without a null check.
            NutrientFolders = new FolderNavigationViewModel<ListNutrient>(
                allNutrients,
                CurrentNutrientFolderChanged);


            // Price-field list parameters and price parameters are left out of the parameter
            // folder tree only; the grid rows themselves come from Entity.ParameterDecimalsValues
            // and are not filtered here.
            var allParameters = (await getAllParametersTask).Where(x => x.DomainSubType != BestmixParameterType.PriceFieldListParameter && x.DomainSubType != BestmixParameterType.PriceParameter).ToList();
            ParameterFolders = new FolderNavigationViewModel<ListParameter>(
                allParameters,
                CurrentParameterFolderChanged);
        }

        /// <summary>
        /// Customizes the header form context for the unit system.
        /// </summary>
        /// <param name="formContext"></param>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<UnitSystem> formContext)
        {
            // One fetch of all units serves all four lookups. Each lookup narrows the list by unit
            // sub-type name: composition weight sees weight units, both volume fields share one
            // volume filter, and density sees other units.
            var allUnits = await ApiClient.GetListObjects<ListUnit>();

            var filterWeight = new NorrorelFilter<ListUnit>(l => l.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);
            // Picking a value is passed through the SetForeignKey API function instead of a local
            // property assignment.
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_CompositionWeightUnit, x => x.CompositionUnit, allUnits, filterWeight, NorrorelApiFunction.SetForeignKey);

            var filterVolume = new NorrorelFilter<ListUnit>(l => l.DomainSubTypeName, BestmixUnitType.VolumeUnit.Name);
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_CompositionVolumeUnit, x => x.CompositionVolumeUnit, allUnits, filterVolume, NorrorelApiFunction.SetForeignKey);
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_AnalysisVolumeUnit, x => x.AnalysisVolumeUnit, allUnits, filterVolume, NorrorelApiFunction.SetForeignKey);

            var filterOther = new NorrorelFilter<ListUnit>(l => l.DomainSubTypeName, BestmixUnitType.OtherUnit.Name);
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_DensityUnit, x => x.DensityUnit, allUnits, filterOther, NorrorelApiFunction.SetForeignKey);
        }

        /// <summary>
        /// Create the <see cref="NutrientsGridContext"/> for the overview of all <see cref="NutrientDisplayFormatter"/>'s.
        /// </summary>
        private async Task<NorrorelGridContext<NutrientDisplayFormatter>> CreateNutrientsGridContext()
        {
            var nutrientDisplayFormatterGridContext = new NorrorelGridContext<NutrientDisplayFormatter>();
            // Overview columns of the referenced nutrient come first. Three blocks follow for
            // weight base, volume base and absolute, each made of a unit lookup, decimals for
            // display and decimals for reports.
            nutrientDisplayFormatterGridContext.AddSubEntityOverviewFields(formatter => formatter.Nutrient);
            nutrientDisplayFormatterGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<NutrientDisplayFormatter>());

            var units = await ApiClient.GetListObjects<ListUnit>();

            /* Weight fields */
            var weightFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);
            // The chosen unit is not written into the row here; the callback hands the row and the
            // unit to UnitChanged tagged as Weight, and the server applies it.
            nutrientDisplayFormatterGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_OnWeightBase, x => x.WeightBaseUnit, units, weightFilter, x => x.Nutrient.UnitTypeName, (n, u) => UnitChanged(n, u, BestmixUnitSystemUnitType.Weight), true);
            // The edited value is clamped before it is stored on the row: typing 12 stores 8, and
            // clearing the cell stores 0.
            nutrientDisplayFormatterGridContext.AddFieldNumericInt(BestmixToken.Field_DecimalsOnWeightBase, x => x.WeightBaseNumberOfDecimals, true, x =>
            {
                ((NutrientDisplayFormatter)x.CurrentRow).WeightBaseNumberOfDecimals = AdjustWithinBounds((int?)x.CellValue);
                return Task.CompletedTask;
            });
            nutrientDisplayFormatterGridContext.AddFieldNumericInt(BestmixToken.Field_DecimalsOnWeightBaseOnReport, x => x.WeightBaseNumberOfDecimalsOnReport, true, x =>
            {
                ((NutrientDisplayFormatter)x.CurrentRow).WeightBaseNumberOfDecimalsOnReport = AdjustWithinBounds((int?)x.CellValue);
                return Task.CompletedTask;
            });

            /* Volume fields */
            var volumeFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.VolumeUnit.Name);
            // Same pattern as the weight block, tagged Volume; UnitChanged sends that tag as the
            // argument's String so the call targets the volume unit slot.
            nutrientDisplayFormatterGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_OnVolumeBase, x => x.VolumeBaseUnit, units, volumeFilter, x => x.Nutrient.UnitTypeName, (n, u) => UnitChanged(n, u, BestmixUnitSystemUnitType.Volume), true);
            nutrientDisplayFormatterGridContext.AddFieldNumericInt(BestmixToken.Field_DecimalsOnVolumeBase, x => x.VolumeBaseNumberOfDecimals, true, x =>
            {
                ((NutrientDisplayFormatter)x.CurrentRow).VolumeBaseNumberOfDecimals = AdjustWithinBounds((int?)x.CellValue);
                return Task.CompletedTask;
            });
            nutrientDisplayFormatterGridContext.AddFieldNumericInt(BestmixToken.Field_DecimalsOnVolumeBaseOnReport, x => x.VolumeBaseNumberOfDecimalsOnReport, true, x =>
            {
                ((NutrientDisplayFormatter)x.CurrentRow).VolumeBaseNumberOfDecimalsOnReport = AdjustWithinBounds((int?)x.CellValue);
                return Task.CompletedTask;
            });

            /* Absolute fields */
            var absoluteFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);
            // Absolute units are weight units further restricted to those whose UseWeightBase is
            // false.
            absoluteFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.UseWeightBase, NorrorelFilterOperator.IsFalse);
            nutrientDisplayFormatterGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Absolute, x => x.AbsoluteUnit, units, absoluteFilter, x => x.Nutrient.UnitTypeName, (n, u) => UnitChanged(n, u, BestmixUnitSystemUnitType.Absolute), true);
            nutrientDisplayFormatterGridContext.AddFieldNumericInt(BestmixToken.Field_DecimalsOnAbsolute, x => x.AbsoluteNumberOfDecimals, true, x =>
            {
                ((NutrientDisplayFormatter)x.CurrentRow).AbsoluteNumberOfDecimals = AdjustWithinBounds((int?)x.CellValue);
                return Task.CompletedTask;
            });
            nutrientDisplayFormatterGridContext.AddFieldNumericInt(BestmixToken.Field_DecimalsOnAbsoluteOnReport, x => x.AbsoluteNumberOfDecimalsOnReport, true, x =>
            {
                ((NutrientDisplayFormatter)x.CurrentRow).AbsoluteNumberOfDecimalsOnReport = AdjustWithinBounds((int?)x.CellValue);
                return Task.CompletedTask;
            });

            // A delegate, so the grid reads Entity.NutrientDisplayFormatters each time it asks for
            // rows and follows a replaced Entity or collection instead of holding a snapshot.
            nutrientDisplayFormatterGridContext.DynamicItems = () => Entity.NutrientDisplayFormatters;
            nutrientDisplayFormatterGridContext.ShowAutoFilterRow = true;

            return nutrientDisplayFormatterGridContext;
        }

        /// <summary>
        /// Used to update the units within the given <see cref="NutrientDisplayFormatter"/>.
        /// </summary>
        /// <param name="nd"></param>
        /// <param name="unit"></param>
        private async Task UnitChanged(
            NutrientDisplayFormatter nd,
            ListUnit unit,
            BestmixUnitSystemUnitType bestmixUnitSystemUnitType)
        {
            // The server call identifies the row by nutrient id, sent as the domain key string,
            // and the new unit by its Id. The unit-system type name selects which of the three
            // unit slots to set, e.g. Weight for the weight-base column.
            var args = new FunctionArgument
            {
                Int = unit.Id,
                DomainKey = nd.NutrientId.ToString(),
                String = bestmixUnitSystemUnitType.Name
            };

            // Disposal runs only after the awaited call finishes or throws, so the nutrients grid
            // stays marked busy for the whole request.
            using (new BusyIndicator(this, NutrientsGridContext))
            {
                await ExecuteFunction(ApiFunction.SetUnitForNutrientInUnitSystem, Entity, args);
            }
        }

        /// <summary>
        /// Create the overview with units for the given <see cref="ParameterDecimalsValue"/>.
        /// </summary>
        private async Task<NorrorelGridContext<ParameterDecimalsValue>> CreateParametersGridContext()
        {
            var parameterDecimalsValueGridContext = new NorrorelGridContext<ParameterDecimalsValue>();
            parameterDecimalsValueGridContext.AddSubEntityOverviewFields(pmValue => pmValue.Parameter);
            // Display and report decimals are clamped the same way as in the nutrients grid, then
            // stored directly on the row.
            parameterDecimalsValueGridContext.AddFieldNumericInt(BestmixToken.Field_Decimals, x => x.NumberOfDecimals, true, x =>
            {
                ((ParameterDecimalsValue)x.CurrentRow).NumberOfDecimals = AdjustWithinBounds((int?)x.CellValue);
                return Task.CompletedTask;
            });
            parameterDecimalsValueGridContext.AddFieldNumericInt(BestmixToken.Field_DecimalsOnReport, x => x.NumberOfDecimalsOnReport, true, x =>
            {
                ((ParameterDecimalsValue)x.CurrentRow).NumberOfDecimalsOnReport = AdjustWithinBounds((int?)x.CellValue);
                return Task.CompletedTask;
            });

            // The key is derived from the row type alone, so layout settings are shared by every
            // overview grid of ParameterDecimalsValue.
            parameterDecimalsValueGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<ParameterDecimalsValue>());

            var units = await ApiClient.GetListObjects<ListUnit>();

            var filter = new NorrorelFilter<ListUnit>(l => l.DomainSubTypeName, NorrorelFilterOperator.IsNotEqualTo);
            // Unit lookup for a parameter row; choosing a unit calls ParameterUnitChanged, which
            // stores it through the server rather than on the row.
            parameterDecimalsValueGridContext.AddFieldForeignKeyLookup(this,
                BestmixToken.Field_Unit,
                x => x.ParameterUnit,
                units,
                filter,
                x => x.ParameterUnit.DomainSubTypeName,
                ParameterUnitChanged,
                true);

            // Read through a delegate like the nutrients grid, so rows always come from the
            // current Entity.
            parameterDecimalsValueGridContext.DynamicItems = () => Entity.ParameterDecimalsValues;
            parameterDecimalsValueGridContext.ShowAutoFilterRow = true;

            return parameterDecimalsValueGridContext;
        }

        private int AdjustWithinBounds(int? input)
        {
            // Null becomes 0, and values are held to 0 through 8: -2 gives 0, 5 stays 5, 11 gives
            // 8.
            return Math.Clamp(input ?? 0, 0, 8);
        }

        private async Task ParameterUnitChanged(
        ParameterDecimalsValue parameterDecimalsValue,
        ListUnit unit)
        {
            // The row is identified by its own DomainKey and the unit by its Id; unlike
            // UnitChanged, no unit-type name is sent because each parameter row has a single unit.
            var args = new FunctionArgument().WithDomainKey(parameterDecimalsValue.DomainKey).WithInt(unit.Id);

            // Keeps the parameters grid marked busy until the server call completes.
            using (new BusyIndicator(this, UnitSystemParametersGridContext))
            {
                await ExecuteFunction(ApiFunction.SetParameterForUnitSystemForeignKey,
                    Entity,
                    args);
            }
        }

        private void CurrentParameterFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFoldersIds)
        {
            // A selected folder whose HierarchicalId is not -1 narrows the grid to parameters in
            // exactly that folder. A null folder or the -1 entry instead shows rows whose
            // parameter sits in any of allFoldersIds.
            UnitSystemParametersGridContext.FixedFilter = folder != null && folder.HierarchicalId != -1 ?
                new NorrorelFilter<ParameterDecimalsValue>(x => x.Parameter.FolderId, folder.Id)
                : new NorrorelFilter<ParameterDecimalsValue>(x => x.Parameter.FolderId, allFoldersIds);
        }

        private void CurrentNutrientFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFoldersIds)
        {
            // Same rule as the parameter callback, applied to the nutrient's FolderId on the
            // nutrients grid.
            NutrientsGridContext.FixedFilter = folder != null && folder.HierarchicalId != -1 ?
                new NorrorelFilter<NutrientDisplayFormatter>(x => x.Nutrient.FolderId, folder.Id)
                : new NorrorelFilter<NutrientDisplayFormatter>(x => x.Nutrient.FolderId, allFoldersIds);
        }

        /// <summary>
        /// This method is used in the view model base in the <see cref="RowCellValueUpdated"/> method. With this you are now able
        /// to check if the referenced parameter triggers validation updates for a given tab within the view.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            // Only the general tab reports bound fields, taken from the header form. Any other
            // index, such as 1 for nutrients, yields an empty list, so no fields are attributed to
            // the grid tabs.
            return tabIndex switch
            {
                TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext),
                _ => []
            };
        }

        /// <summary>
        /// This list is used on the client side to mark the wpf tabs with an error indicator highlighting that an error is present.
        /// It is not used at the server side.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];
    }
}
