/*
 * Provides a batch-processing wizard step where the user picks a unit system or a nutrient in a
 * navigation grid, then edits the rows that match it. For each row the user sets units and decimal
 * counts on weight base, volume base and absolute. ViewOptionName selects one of two modes, and
 * each mode keeps its own cached navigation context and processing grid context. Selecting a
 * navigation item replaces UnitSystemFilter or NutrientFilter. The processing grid reads that
 * filter and BaseProcessingRows through delegates, so it follows the current selection and row set
 * without being rebuilt. Row calculation and execution are routed to the unit-system/nutrient API
 * functions given by the overrides.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using AutoMapper;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    [UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
    public class UnitSystemNutrientProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingUnitSystemNutrientRow>
    {
        /// <summary>
        /// Built once by CreateUnitSystemNavigationGridContext and kept even across refreshes; its
        /// items come from a delegate over UnitSystems, so a reloaded list still reaches it.
        /// </summary>
        private NorrorelGridContext<ListUnitSystem> _unitSystemNavigationContext;

        /// <summary>
        /// Cleared when SetProcessingGridContext is called with refreshData, then rebuilt lazily on
        /// the next request in unit-system mode.
        /// </summary>
        private INorrorelGridContext _unitSystemProcessingGridContext;

        /// <summary>
        /// Like the unit-system navigation context, created once and fed through a delegate over
        /// Nutrients.
        /// </summary>
        private NorrorelGridContext<ListNutrient> _nutrientNavigationContext;

        /// <summary>
        /// Cleared on refresh and rebuilt lazily on the next request in nutrient mode.
        /// </summary>
        private INorrorelGridContext _nutrientProcessingGridContext;

        protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingUnitSystemNutrientRows;
        protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingUnitSystemNutrient;
        protected override NorrorelApiFunction SetBatchProcessingValue => null;

        /// <summary>
        /// Null until the first unit system is selected; after that it holds a UnitSystemId
        /// condition for the selected item, read by the unit-system processing grid.
        /// </summary>
        private NorrorelFilter<BatchProcessingUnitSystemNutrientRow> _unitSystemFilter;

        public NorrorelFilter<BatchProcessingUnitSystemNutrientRow> UnitSystemFilter
        {
            get
            {
                return _unitSystemFilter;
            }
            set
            {
                // Uses object.Equals, so assigning the same instance raises no PropertyChanged;
                // each navigation selection creates a new filter instance.
                if (Equals(_unitSystemFilter, value))
                {
                    return;
                }

                _unitSystemFilter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null until the first nutrient is selected; after that it holds a NutrientId condition
        /// read by the nutrient processing grid.
        /// </summary>
        private NorrorelFilter<BatchProcessingUnitSystemNutrientRow> _nutrientFilter;

        public NorrorelFilter<BatchProcessingUnitSystemNutrientRow> NutrientFilter
        {
            get
            {
                return _nutrientFilter;
            }
            set
            {
                if (Equals(_nutrientFilter, value))
                {
                    return;
                }

                _nutrientFilter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null means not yet loaded; loaded from configuration index Main in either mode.
        /// </summary>
        private List<ListUnitSystem> _unitSystems;

        public List<ListUnitSystem> UnitSystems
        {
            get
            {
                return _unitSystems;
            }
            set
            {
                // List<T> keeps reference equality, so a freshly loaded list always notifies, even
                // with identical contents.
                if (Equals(_unitSystems, value))
                {
                    return;
                }

                _unitSystems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loaded from configuration index Index2, and only when the nutrient navigation context is
        /// requested.
        /// </summary>
        private List<ListNutrient> _nutrients;

        public List<ListNutrient> Nutrients
        {
            get
            {
                return _nutrients;
            }
            set
            {
                if (Equals(_nutrients, value))
                {
                    return;
                }

                _nutrients = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The two listed domain types are the view options; both grid-context overrides compare
        /// ViewOptionName with their Name values and throw for anything else.
        /// </summary>
        public UnitSystemNutrientProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(sharedState)
        {
            ProcessingUserSettingKey = processingUserSettingKey;

            OptionViewDomainTypes = new List<NorrorelDomainType>
            {
                BestmixDomainType.UnitSystem, BestmixDomainType.Nutrient
            };
        }

        /// <summary>
        /// On refresh both lists are dropped; UnitSystems is reloaded right away, while Nutrients
        /// waits until nutrient mode asks for it.
        /// </summary>
        protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
        {
            if (refreshData)
            {
                UnitSystems = null;
                Nutrients = null;
            }

            if (UnitSystems == null)
            {
                UnitSystems = Configuration.GetEntities<ListUnitSystem>(ConfigurationObjectIndex.Main);
            }

            // For example, in nutrient mode UnitSystems is still loaded first, then the nutrient
            // navigation context is returned.
            if (ViewOptionName == BestmixDomainType.UnitSystem.Name)
            {
                return CreateUnitSystemNavigationGridContext();
            }

            if (ViewOptionName == BestmixDomainType.Nutrient.Name)
            {
                return CreateNutrientNavigationContext();
            }

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        private INorrorelGridContext CreateUnitSystemNavigationGridContext()
        {
            if (_unitSystemNavigationContext == null)
            {
                var ctx = CommonGridContexts.CreateEntityNavigationGridContext(() => UnitSystems);
                // The selected item's Id becomes the filter value; nothing is awaited, so the
                // handler completes synchronously.
                ctx.SelectedItemChanged = async unitSystem =>
                {
                    UnitSystemFilter = new NorrorelFilter<BatchProcessingUnitSystemNutrientRow>(x => x.UnitSystemId, unitSystem.Id);
                    await Task.CompletedTask;
                };

                _unitSystemNavigationContext = ctx;
            }

            return _unitSystemNavigationContext;
        }

        private INorrorelGridContext CreateNutrientNavigationContext()
        {
            if (Nutrients == null)
            {
                Nutrients = Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2);
            }

            if (_nutrientNavigationContext == null)
            {
                // Uses the entity-with-unit variant of the navigation grid, unlike the plain
                // entity grid used for unit systems.
                var ctx = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => Nutrients);
                ctx.SelectedItemChanged = async nutrient =>
                {
                    NutrientFilter = new NorrorelFilter<BatchProcessingUnitSystemNutrientRow>(x => x.NutrientId, nutrient.Id);
                    await Task.CompletedTask;
                };

                _nutrientNavigationContext = ctx;
            }

            return _nutrientNavigationContext;
        }

        /// <summary>
        /// A refresh discards both contexts; the current mode's context is rebuilt now, the other
        /// mode's on its next request, so column setup is reused between mode switches.
        /// </summary>
        protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
        {
            if (refreshData)
            {
                _unitSystemProcessingGridContext = null;
                _nutrientProcessingGridContext = null;
            }

            if (ViewOptionName == BestmixDomainType.UnitSystem.Name)
            {
                if (_unitSystemProcessingGridContext == null)
                {
                    _unitSystemProcessingGridContext = await CreateProcessingGridContext(ViewOptionName);
                }

                return _unitSystemProcessingGridContext;
            }

            if (ViewOptionName == BestmixDomainType.Nutrient.Name)
            {
                if (_nutrientProcessingGridContext == null)
                {
                    _nutrientProcessingGridContext = await CreateProcessingGridContext(ViewOptionName);
                }

                return _nutrientProcessingGridContext;
            }

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        /// <summary>
        /// In unit-system mode the descriptive columns show each row's nutrient, and in nutrient
        /// mode they show each row's unit system; the extended description column starts hidden in
        /// both. The unit and decimal columns that follow are identical for both modes.
        /// </summary>
        private async Task<INorrorelGridContext> CreateProcessingGridContext(string viewOptionName)
        {
            var ctx = new NorrorelGridContext<BatchProcessingUnitSystemNutrientRow>();

            if (viewOptionName == BestmixDomainType.UnitSystem.Name)
            {
                ctx.AddFieldLabel(BestmixToken.Field_NutrientCode, x => x.Nutrient.Code);
                ctx.AddFieldLabel(BestmixToken.Field_NutrientDescription, x => x.Nutrient.DescriptionText);
                ctx.AddFieldLabel(BestmixToken.Field_NutrientExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Nutrient.Folder.DisplayValue);
            }
            else if (viewOptionName == BestmixDomainType.Nutrient.Name)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.UnitSystem.Code);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.UnitSystem.DescriptionText);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.UnitSystem.ExtendedDescriptionText).WithIsVisible(false);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.UnitSystem.Folder.DisplayValue);
            }

            // Units are fetched once per context creation and shared by all three unit lookups.
            var units = await ApiClient.GetListObjects<ListUnit>();

            // Both filters compare DomainSubTypeName with EqualsTo but carry no value here; each
            // lookup is also given the selector of its row unit's DomainSubTypeName.
            var unitFilter1 = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, NorrorelFilterOperator.EqualsTo);
            var unitFilter2 = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, NorrorelFilterOperator.EqualsTo);

            // The chosen unit is written to the row by WeightBaseUnitChanged.
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_OnWeightBase, x => x.WeightBaseUnit, units, unitFilter1, x => x.WeightBaseUnit.DomainSubTypeName, WeightBaseUnitChanged, true);
            // Every edited decimal count passes through AdjustWithinBounds before it is stored, so
            // rows only ever receive values from 0 to 8.
            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnWeightBase, x => x.WeightBaseDecimals, isEditable: true, onGridCellUserEdited: x =>
                {
                    ((BatchProcessingUnitSystemNutrientRow)x.CurrentRow).WeightBaseDecimals = AdjustWithinBounds((int?)x.CellValue);
                    return Task.CompletedTask;
                });

            // The report decimals are stored separately from the grid decimals and clamped the
            // same way.
            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnWeightBaseOnReport, x => x.WeightBaseReportDecimals, isEditable: true, onGridCellUserEdited: x =>
                {
                    ((BatchProcessingUnitSystemNutrientRow)x.CurrentRow).WeightBaseReportDecimals = AdjustWithinBounds((int?)x.CellValue);
                    return Task.CompletedTask;
                });

            // The chosen volume unit is written to the row by VolumeBaseUnitChanged.
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_OnVolumeBase, x => x.VolumeBaseUnit, units, unitFilter1, x => x.VolumeBaseUnit.DomainSubTypeName, VolumeBaseUnitChanged, true);
            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnVolumeBase, x => x.VolumeBaseDecimals, isEditable: true, onGridCellUserEdited: x =>
                {
                    ((BatchProcessingUnitSystemNutrientRow)x.CurrentRow).VolumeBaseDecimals = AdjustWithinBounds((int?)x.CellValue);
                    return Task.CompletedTask;
                });

            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnVolumeBaseOnReport, x => x.VolumeBaseReportDecimals, isEditable: true, onGridCellUserEdited: x =>
                {
                    ((BatchProcessingUnitSystemNutrientRow)x.CurrentRow).VolumeBaseReportDecimals = AdjustWithinBounds((int?)x.CellValue);
                    return Task.CompletedTask;
                });

            // The absolute unit lookup gets its own filter instance and writes through
            // AbsoluteUnitChanged.
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Absolute, x => x.AbsoluteUnit, units, unitFilter2, x => x.AbsoluteUnit.DomainSubTypeName, AbsoluteUnitChanged, true);
            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnAbsolute, x => x.AbsoluteDecimals, isEditable: true, onGridCellUserEdited: x =>
                {
                    ((BatchProcessingUnitSystemNutrientRow)x.CurrentRow).AbsoluteDecimals = AdjustWithinBounds((int?)x.CellValue);
                    return Task.CompletedTask;
                });

            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnAbsoluteOnReport, x => x.AbsoluteReportDecimals, isEditable: true, onGridCellUserEdited: x =>
                {
                    ((BatchProcessingUnitSystemNutrientRow)x.CurrentRow).AbsoluteReportDecimals = AdjustWithinBounds((int?)x.CellValue);
                    return Task.CompletedTask;
                });

            // Read through a delegate each time, so the grid shows whatever BaseProcessingRows
            // currently holds after the base class recalculates.
            ctx.DynamicItems = () => BaseProcessingRows;

            // The filter is also read through a delegate, so a later navigation selection narrows
            // the grid without rebuilding the context.
            if (viewOptionName == BestmixDomainType.UnitSystem.Name)
            {
                ctx.DynamicFixedFilter = () => UnitSystemFilter;
            }
            else
            {
                ctx.DynamicFixedFilter = () => NutrientFilter;
            }

            return ctx;
        }

        /// <summary>
        /// Null becomes 0 and values are clamped to 0 through 8: for example, -3 gives 0, 5 stays 5
        /// and 12 gives 8.
        /// </summary>
        private int AdjustWithinBounds(int? input)
        {
            return Math.Clamp(input.GetValueOrDefault(), 0, 8);
        }

        /// <summary>
        /// Assigns the picked unit to the edited row; the returned Task&lt;bool&gt; is already
        /// completed.
        /// </summary>
        private Task WeightBaseUnitChanged(BatchProcessingUnitSystemNutrientRow row, ListUnit unit)
        {
            row.WeightBaseUnit = unit;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Assigns the picked volume unit to the row and returns a completed task.
        /// </summary>
        private Task VolumeBaseUnitChanged(BatchProcessingUnitSystemNutrientRow row, ListUnit unit)
        {
            row.VolumeBaseUnit = unit;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Assigns the picked absolute unit to the row and returns a completed task.
        /// </summary>
        private Task AbsoluteUnitChanged(BatchProcessingUnitSystemNutrientRow row, ListUnit unit)
        {
            row.AbsoluteUnit = unit;
            return Task.FromResult(true);
        }
    }
}
