/*
 * Runs the edit screen for a nutrient set, where each animal type holds an ordered list of
 * nutrient rows shown in a grid. After the entity opens, a validator is attached and the first tab
 * may be forced. Before a save, the code blocks it on min/max decimal errors or duplicate rows.
 * The grid columns are built in SetPerSelectedAnimalTypesContextFields, and their change callbacks
 * route each edit through shared functions on Entity rather than writing the row directly.
 * Duplicate state drives both a threshold cell icon and red row coloring, so paths that can change
 * duplicates run the duplicate check and then SetRowColors. A copy button added to the row grid
 * duplicates the selected rows and rebuilds the grid.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.FunctionArguments.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using bt = Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public class NutrientSetEditViewModel:EntitySetEditViewModelWrapper<NutrientSet, ListNutrient, PerSelectedAnimalTypeValue>
    {
        /// <summary>
        /// Used after opening to decide whether the selections tab may stay selected.
        /// </summary>
        public bool IsSelectionsTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientSet_Tab_Selections);
        /// <summary>
        /// Each grid and layout gets its own nutrient-set user setting key, so their layouts are
        /// stored apart from other entity-set editors.
        /// </summary>
        protected override NorrorelUserSettingKey SelectionsLayoutControlSettingKey => GetOrCreateSettingsKey(UserSettingKey.NutrientSet_Edit_SelectionsLayout);
        protected override NorrorelUserSettingKey SelectionsAnimalTypesGridControlSettingKey => GetOrCreateSettingsKey(UserSettingKey.NutrientSet_AnimalTypesGrid);
        protected override NorrorelUserSettingKey SelectionsPerSelectedAnimalTypesGridControlSettingKey => GetOrCreateSettingsKey(UserSettingKey.NutrientSet_PerSelectedAnimalTypesGrid);
        /// <summary>
        /// These shared functions plug nutrient-specific server operations into the add, remove and
        /// copy actions of the base editor.
        /// </summary>
        protected override NorrorelSharedFunction AddPerSelectedAnimalTypeValuesFunction => SharedFunction.AddPerSelectedAnimalTypeValues;
        protected override NorrorelSharedFunction RemovePerSelectedAnimalTypeValuesFunction => SharedFunction.RemovePerSelectedAnimalTypeValues;
        protected override NorrorelSharedFunction CopyEntitiesToSelectedAnimalTypesFunction => SharedFunction.CopyNutrientsToSelectedAnimalTypes;

        /// <summary>
        /// Passes the translate tokens for the add, remove, copy and move labels and the remove
        /// confirmation box, all worded for nutrients.
        /// </summary>
        public NutrientSetEditViewModel() 
            : base(
                new EntitySetWrapperData(
                    bt.UiLabel_AddNutrient,
                    bt.Button_RemoveNutrients,
                    bt.MsgBox_RemoveSelectedNutrients,
                    bt.MsgBox_RemoveSelectedNutrientsTitle,
                    bt.Button_CopyNutrients,
                    bt.UiLabel_CopyNutrientsFromAnimalType,
                    bt.Button_MoveNutrientsUp,
                    bt.Button_MoveNutrientsDown
                    )
                )
        {
        }

        public override async Task OnAfterEntityOpened()
        {
            // The base opening logic runs first, so the validator below is set up against an
            // entity the base has already loaded.
            await base.OnAfterEntityOpened();

            // A new validator is built on each open and bound to this view model.
            Validator = new NutrientSetValidator(this);

            // Without the selections permission, index 0 is selected so a hidden tab cannot stay
            // active.
            if (!IsSelectionsTabVisible)
            {
                SelectedTabIndex = 0;
            }
        }

        /// <summary>
        /// Checks run in order: if a set has both min/max errors and duplicates, only the min/max
        /// message appears. Any failed check returns false to stop the save, and only a set that
        /// passes both reaches the base decision.
        /// </summary>
        public override async Task<bool> OnBeforeEntitySave()
        {
            if (Entity.HasSelectedAnimalTypeValuesMinMaxErrors())
            {
                DialogProvider.ShowMessageBox(
                    this,
                    bt.MsgBox_SaveNotPossibleMinHigherThanMaxDeximals,
                    bt.MsgBox_SaveNotPossibleDecimalsNotCorrectTitle,
                    MsgBoxButton.OK,
                    MsgBoxImage.Warning,
                    false,
                    false,
                    MsgBoxResult.None);

                return false;
            }

            if (Entity.HasSelectedAnimalTypeDuplicateErrors())
            {
                DialogProvider.ShowMessageBox(
                    this,
                    bt.MsgBox_SaveNotPossibleDuplicateNutrientRows,
                    bt.MsgBox_SaveNotPossibleDuplicateNutrientRowsTitle,
                    MsgBoxButton.OK,
                    MsgBoxImage.Warning,
                    false,
                    false,
                    MsgBoxResult.None);

                // Recoloring here marks the duplicate rows in light red right when the user is
                // told about them.
                SetRowColors();

                return false;
            }

            return await base.OnBeforeEntitySave();
        }

        protected override void RefreshPerSelectedAnimalTypesGridCtx()
        {
            // Rebuilds the grid rows from the entity for the selected animal type, ordered by
            // Sequence. For example, rows with Sequence 3, 1, 2 show as 1, 2, 3. A selected animal
            // type is required, since SelectedItem.Id is read without a check.
            PerSelectedAnimalTypeValues = new NorrorelObservableCollection<PerSelectedAnimalTypeValue>(
                Entity.PerSelectedAnimalTypeValues.Where(x => x.AnimalTypeId == AnimalTypesGridContext.SelectedItem.Id)
                .OrderBy(x => x.Sequence));

            OrderCtxItemsAndSetSequencer();
            // The duplicate check's result is discarded here and runs before SetRowColors, which
            // colors each row from its DuplicateErrors flag.
            Entity.HasSelectedAnimalTypeDuplicateErrors();
            SetRowColors();
        }

        protected override async Task SetPerSelectedAnimalTypesContextFields(
            NorrorelGridContext<PerSelectedAnimalTypeValue> ctx)
        {
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            // The extended description column is added but hidden by default.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(
                false);
            
            // The filter compares the unit type name, and each lookup below pairs it with the
            // row's nutrient unit type name. The unit list is fetched once and shared by the unit,
            // volume unit and absolute unit lookups.
            var unitTypeFilter = new NorrorelFilter<ListUnit>(x => x.UnitType.Name, NorrorelFilterOperator.Is);
            var units = await ApiClient.GetListObjects<ListUnit>();
            
            ctx.AddFieldForeignKeyLookup(
                this,
                bt.Field_Unit,
                x => x.Unit,
                units,
                unitTypeFilter, 
                x => x.Nutrient.UnitTypeName,
                SetUnitId
            );

            // The volume unit is optional: null input and a clear button are allowed, and
            // SetVolumeUnitId forwards a null id when the field is cleared.
            ctx.AddFieldForeignKeyLookup(
                this,
                bt.Field_VolumeUnit,
                x => x.VolumeUnit,
                units,
                unitTypeFilter,
                x => x.Nutrient.UnitTypeName,
                SetVolumeUnitId, false)
                .WithAllowNullInput()
                .WithShowClearButton();

            // The absolute unit column exists only with the FoodOrPetFood feature. Its filter also
            // requires UseWeightBase to be true, and the column starts hidden.
            if (Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
            {
                var absoluteUnitTypeFilter = new NorrorelFilter<ListUnit>(x => x.UnitType.Name, NorrorelFilterOperator.Is);
                absoluteUnitTypeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.UseWeightBase, NorrorelFilterOperator.Is, true);

                ctx.AddFieldForeignKeyLookup(
                    this,
                    bt.Field_AbsoluteUnit,
                    x => x.AbsoluteUnit,
                    units,
                    absoluteUnitTypeFilter,
                    x => x.Nutrient.UnitTypeName,
                    SetAbsoluteUnitId
                    ).WithIsVisible(false);
            }

            // Both decimal columns share MinMaxDecorator, so a row with min above max flags both
            // cells.
            ctx.AddFieldNumericInt(bt.Field_MinDecimals, x => x.MinDecimals).WithDecorator<PerSelectedAnimalTypeValue>(MinMaxDecorator);
            ctx.AddFieldNumericInt(bt.Field_MaxDecimals, x => x.MaxDecimals).WithDecorator<PerSelectedAnimalTypeValue>(MinMaxDecorator);
            // The mask takes a leading sign or digit followed by digits, dots or commas. For
            // example, "-0,5" and "+12.25" fit the mask, while "a1" does not.
            ctx.AddFieldText(bt.Field_RoundingFactor, x => x.RoundingFactor).RegexMask = @"[\+\-0-9][\.\,0-9]*";
            // The user edits VisualThreshold, with decimals taken from the row's formatter.
            // OnThresholdChanged then passes the edited value on through the shared function.
            ctx.AddFieldNumeric(
                bt.Field_Threshold,
                x => x.VisualThreshold,
                true,
                x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                OnThresholdChanged).WithDecorator<PerSelectedAnimalTypeValue>(ThresholdDecorator);

            ctx.AddFieldCheckBox(bt.Field_PrintValue, x => x.PrintValue);
            ctx.AddFieldCheckBox(bt.Field_Bold, x => x.PrintBold);

            // Both deviation columns follow the same visual-value pattern, with their own
            // callbacks.
            ctx.AddFieldNumeric(
                bt.Field_MinimumGuaranteedDeviation,
                x => x.VisualMinimumGuaranteedDeviation,
                true,
                x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                OnMinimumGuaranteedDeviationChanged);

            ctx.AddFieldNumeric(
                bt.Field_MaximumGuaranteedDeviation,
                x => x.VisualMaximumGuaranteedDeviation,
                true,
                x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                OnMaximumGuaranteedDeviationChanged);
            
            ctx.AddFieldEnumLookup(
                bt.Field_GuaranteedDeviationType,
                x => x.GuaranteedDeviationType,
                GuaranteedDeviationType.GetAll()
                );
            
            // Candidate nutrients are limited to those with HasReadPermission set. No per-row
            // value is paired with the filter, and the field can be cleared or picked from a list.
            ctx.AddFieldForeignKeyLookup(
                this,
                bt.Field_AltThresholdNutrient,
                x => x.AltThresholdNutrient,
                await ApiClient.GetListObjects<ListNutrient>(),
                new NorrorelFilter<ListNutrient>(x => x.HasReadPermission, NorrorelFilterOperator.Is, true),
                null,
                SetAltThresholdNutrientId, false)
                .WithShowClearButton()
                .ShowSelectFromList = true;
            
            ctx.AddFieldMultiLanguage(bt.Field_ReplaceValueWith, x => x.TextToPrint);
            
            // Turns on per-row coloring, which SetRowColors feeds through RowColor and
            // AlternateRowColor.
            ctx.EnableCustomRowColoring = true;
        }

        /// <summary>
        /// Puts a cancel icon on the threshold cell of any row flagged with DuplicateErrors; other
        /// rows get an empty decoration.
        /// </summary>
        private NorrorelGridCellDecoration ThresholdDecorator(RowCellValue<PerSelectedAnimalTypeValue> arg)
        {
            var decoration = new NorrorelGridCellDecoration();
            
            if (arg.CurrentRow.DuplicateErrors)
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, bt.ErrMsg_CombinationNutrientThresholdIsNotUnique));
                return decoration;
            }

            return decoration;
        }

        /// <summary>
        /// Flags a row only when both decimal values are set and min exceeds max. For example, min
        /// 4 and max 2 get the icon, while min 4 with max null does not. A negative integer in the
        /// cell adds the positive-value icon.
        /// </summary>
        private NorrorelGridCellDecoration MinMaxDecorator(RowCellValue<PerSelectedAnimalTypeValue> arg)
        {
            var decoration = new NorrorelGridCellDecoration();
            
            var currentRow = arg.CurrentRow;

            if (currentRow.MinDecimals > currentRow.MaxDecimals && currentRow.MinDecimals != null && currentRow.MaxDecimals != null)
            {
                decoration.Icons.Add(
                    new NorrorelGridIcon(
                        NorrorelImage.Cancel, 
                        bt.ErrMsg_MinimumGreaterThanMaximum));
            }
                
            if (arg.CellValue is int intValue && intValue < 0)
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, bt.ErrMsg_PositiveValue));
                return decoration;
            }
        
            return decoration;
        }

        private void SetRowColors()
        {
            // Returns early before the row grid has been built.
            if (PerSelectedAnimalTypesGridContext == null) return;
            
            // Walks every row of the entity, not only the selected animal type's rows, so colors
            // stay right after switching animal types.
            foreach (var row in Entity.PerSelectedAnimalTypeValues)
            {
                if (row.DuplicateErrors)
                {
                    row.RowColor = BestmixColor.GridCellColorLightRed;
                    row.AlternateRowColor = BestmixColor.GridCellColorLightRed;
                }
                else
                {
                    // Clearing the colors to null removes the red from rows whose duplicate has
                    // been resolved.
                    row.RowColor = null;
                    row.AlternateRowColor = null;
                }
            }
        }

        /// <summary>
        /// Sends the edited VisualThreshold under the property name Threshold, keyed by the row's
        /// DomainKey.
        /// </summary>
        private async Task OnThresholdChanged(RowCellValue arg)
        {
            var current = (PerSelectedAnimalTypeValue)arg.CurrentRow;
            await ExecuteSharedFunction(
                SharedFunction.SetBaseValueForPerSelectedAnimalTypeValue,
                Entity,
                new SetBaseValueForPerSelectedAnimalTypeValueArg(
                    current.DomainKey,
                    nameof(PerSelectedAnimalTypeValue.Threshold), 
                    current.VisualThreshold));
            
            // The duplicate check and recoloring run again after a threshold edit, since the
            // threshold cell carries the error for a non-unique nutrient and threshold
            // combination.
            Entity.HasSelectedAnimalTypeDuplicateErrors();
            SetRowColors();
        }

        /// <summary>
        /// Sends VisualMinimumGuaranteedDeviation under the name MinimumGuaranteedDeviation. There
        /// is no duplicate recheck afterwards.
        /// </summary>
        private async Task OnMinimumGuaranteedDeviationChanged(RowCellValue arg)
        {
            var current = (PerSelectedAnimalTypeValue)arg.CurrentRow;
            await ExecuteSharedFunction(
                SharedFunction.SetBaseValueForPerSelectedAnimalTypeValue,
                Entity,
                new SetBaseValueForPerSelectedAnimalTypeValueArg(
                    current.DomainKey,
                    nameof(PerSelectedAnimalTypeValue.MinimumGuaranteedDeviation), 
                    current.VisualMinimumGuaranteedDeviation));
        }

        /// <summary>
        /// Mirrors the minimum deviation callback for MaximumGuaranteedDeviation.
        /// </summary>
        private async Task OnMaximumGuaranteedDeviationChanged(RowCellValue arg)
        {
            var current = (PerSelectedAnimalTypeValue)arg.CurrentRow;
            await ExecuteSharedFunction(
                SharedFunction.SetBaseValueForPerSelectedAnimalTypeValue,
                Entity,
                new SetBaseValueForPerSelectedAnimalTypeValueArg(
                    current.DomainKey,
                    nameof(PerSelectedAnimalTypeValue.MaximumGuaranteedDeviation), 
                    current.VisualMaximumGuaranteedDeviation));
        }

        /// <summary>
        /// Names the UnitId property and the chosen unit's id for the row's DomainKey, then returns
        /// a completed task to the lookup.
        /// </summary>
        private Task SetUnitId(PerSelectedAnimalTypeValue perSelectedAnimalTypeValue, ListUnit chosenUnit)
        {
            ExecuteSharedFunction(
                SharedFunction.SetForeignKeyForPerSelectedAnimalTypeValue,
                Entity,
                new SetForeignKeyForPerSelectedAnimalTypeValueArg(
                    perSelectedAnimalTypeValue.DomainKey,
                    nameof(PerSelectedAnimalTypeValue.UnitId),
                    chosenUnit.Id));
            
            return Task.CompletedTask;   
        }

        /// <summary>
        /// Uses chosenUnit?.Id, so a cleared volume unit is sent as a null id.
        /// </summary>
        private Task SetVolumeUnitId(PerSelectedAnimalTypeValue perSelectedAnimalTypeValue, ListUnit chosenUnit)
        {
            ExecuteSharedFunction(
                SharedFunction.SetForeignKeyForPerSelectedAnimalTypeValue,
                Entity,
                new SetForeignKeyForPerSelectedAnimalTypeValueArg(
                    perSelectedAnimalTypeValue.DomainKey,
                    nameof(PerSelectedAnimalTypeValue.VolumeUnitId),
                    chosenUnit?.Id));
            
            return Task.CompletedTask;   
        }

        /// <summary>
        /// Same pattern as SetUnitId, for AbsoluteUnitId.
        /// </summary>
        private Task SetAbsoluteUnitId(PerSelectedAnimalTypeValue perSelectedAnimalTypeValue, ListUnit chosenUnit)
        {
            ExecuteSharedFunction(
                SharedFunction.SetForeignKeyForPerSelectedAnimalTypeValue,
                Entity,
                new SetForeignKeyForPerSelectedAnimalTypeValueArg(
                    perSelectedAnimalTypeValue.DomainKey,
                    nameof(PerSelectedAnimalTypeValue.AbsoluteUnitId),
                    chosenUnit.Id));
            
            return Task.CompletedTask;   
        }

        /// <summary>
        /// Uses chosenNutrient?.Id, so clearing the alternative threshold nutrient sends a null id.
        /// </summary>
        private Task SetAltThresholdNutrientId(PerSelectedAnimalTypeValue perSelectedAnimalTypeValue, ListNutrient chosenNutrient)
        {
            ExecuteSharedFunction(
                SharedFunction.SetForeignKeyForPerSelectedAnimalTypeValue,
                Entity,
                new SetForeignKeyForPerSelectedAnimalTypeValueArg(
                    perSelectedAnimalTypeValue.DomainKey,
                    nameof(PerSelectedAnimalTypeValue.AltThresholdNutrientId),
                    chosenNutrient?.Id));
            
            return Task.CompletedTask;   
        }
        
        /// <summary>
        /// Inserts Copy at position 0 so it comes before the base buttons. It is bound to Ctrl+C,
        /// and its availability check always returns true.
        /// </summary>
        protected override NorrorelMenuItemCollection AddPerSelectedAnimalTypesCtxButtons()
        {
            var buttons = base.AddPerSelectedAnimalTypesCtxButtons();
            
            buttons.Insert(0, new NorrorelMenuButton(
                NorrorelTranslateToken.Button_Copy,
                NorrorelImage.Copy,
                CommandBuilder.CreateAsync(
                    CopyNutrientRow,
                    key: Key.C,
                    modifier: ModifierKeys.Control),
                () => true,
                noHintInTooltip: false));
            
            return buttons;
        }

        /// <summary>
        /// Does nothing when no rows are selected. Otherwise it passes the DomainKeys of the
        /// selected rows as a string list and rebuilds the grid only when the shared function
        /// reports success.
        /// </summary>
        private async Task CopyNutrientRow()
        {
            if (PerSelectedAnimalTypesGridContext.SelectedItems.IsNullOrEmpty())
            {
                return;
            }

            var args = new FunctionArgument().WithStringList(PerSelectedAnimalTypesGridContext.SelectedItems.Select(x => x.DomainKey));

            var result = await ExecuteSharedFunction(SharedFunction.CopyPerSelectedAnimalTypeValues, Entity, args);

            if (result.Success)
            {
                RefreshPerSelectedAnimalTypesGridCtx();
            }
        }
    }
}
