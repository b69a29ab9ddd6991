/*
 * Builds and runs the grid that edits the ordered combination rows of a layout component.
 * BuildCombinationGridContext awaits three set lists from the API, each filtered on read
 * permission, and defines the columns. Per-row flags decide which columns can be edited, and
 * decorators mark required sets that are missing. Rows are read from the entity sorted by
 * Sequence, then resequenced and given a fresh sequencer after every reload, move or drop; a drag
 * removes the sequencer until the drop ends. Set choices made in the grid are sent to the server
 * as functions on Entity, each keyed by the row's DomainKey.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Windows.Input;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation,
        IHasVersionLinkedToProduct, IHasIncludedProductionOrders
    {

        #region combination

        /// <summary>
        /// The three list fetches are awaited one after another before the context is returned.
        /// Rows come from a lambda, so the grid reads whatever LayoutSettingCombinationValues holds
        /// when it asks, not a copy taken here.
        /// </summary>
        private async Task<NorrorelGridContext<LayoutSettingCombinationValue>> BuildCombinationGridContext()
        {
            var context = new NorrorelGridContext<LayoutSettingCombinationValue>();

            context.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.LayoutComponent.Code, false);

            context.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.LayoutComponent.DescriptionText, false);

            context.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.LayoutComponent.ExtendedDescriptionText, false).WithIsVisible(false);

            context.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.LayoutComponent.DomainSubType.DisplayValue, false);

            // Only sets the user may read are offered; the same read-permission filter is built
            // again for allergen and claim sets.
            var nutrientSetFilter = new ApiFilter()
            {
                {nameof(ISecurityItem.HasReadPermission), "True"}
            };

            var nutrientSets = await ApiClient.GetListObjects<ListNutrientSet>(nutrientSetFilter);

            // Picking a value calls SetNutrientSet. The cell is read-only when the row says so,
            // and DecoratingRequiredNutrientSet flags it when it is empty on an analysis or
            // serving row.
            context.AddFieldForeignKeyLookup(this, BestmixToken.Field_NutrientSet, x => x.NutrientSetId, nutrientSets, null, null,
                    SetNutrientSet, true)
                .WithDynamicIsReadonly<LayoutSettingCombinationValue>(x => x.IsNutrientSetReadOnly)
                .WithDecorator(x => DecoratingRequiredNutrientSet((LayoutSettingCombinationValue)x.CurrentRow));

            // The RI nutrient set is optional. Null input and a clear button are allowed, so
            // SetNutrientSetForRi can receive null when the value is cleared.
            context.AddFieldForeignKeyLookup(this, BestmixToken.Field_NutrientSetForRi, x => x.NutrientSetForRiId, nutrientSets, null, null,
                    SetNutrientSetForRi, true)
                .WithDynamicIsReadonly<LayoutSettingCombinationValue>(x => x.IsNutrientSetForRiReadOnly)
                .WithIsRequired(false)
                .WithAllowNullInput(true)
                .WithShowClearButton(true);

            var allergenSetFilter = new ApiFilter()
            {
                {nameof(ISecurityItem.HasReadPermission), "True"}
            };

            var allergenSets = await ApiClient.GetListObjects<ListAllergenSet>(allergenSetFilter);

            context.AddFieldForeignKeyLookup(this, BestmixToken.Field_AllergenSet, x => x.AllergenSetId, allergenSets, null, null,
                    SetAllergenSet, true)
                .WithDynamicIsReadonly<LayoutSettingCombinationValue>(x => x.IsNotTypeAllergens)
                .WithDecorator(x => DecoratingRequiredAllergenSet((LayoutSettingCombinationValue)x.CurrentRow));

            var claimSetFilter = new ApiFilter()
            {
                {nameof(ISecurityItem.HasReadPermission), "True"}
            };

            var claimSets = await ApiClient.GetListObjects<ListClaimSet>(claimSetFilter);

            context.AddFieldForeignKeyLookup(this, BestmixToken.Field_ClaimSet, x => x.ClaimSetId, claimSets, null, null,
                    SetClaimSet, true)
                .WithDynamicIsReadonly<LayoutSettingCombinationValue>(x => x.IsNotTypeClaim)
                .WithDecorator(x => DecoratingRequiredClaimSet((LayoutSettingCombinationValue)x.CurrentRow));

            // The parameters cell is a one-way display value that is changed only through the
            // select and clear commands, and only on composition rows.
            context.AddFieldMultiSelect(BestmixToken.Field_Parameters, x => x.ParametersDisplayValue, CommandBuilder.CreateAsync(SelectParameters),
                CommandBuilder.CreateAsync(ClearParameters), false)
                    .WithIsOneWayBinding(true).WithWidthInPixels(200).WithDynamicIsReadonly<LayoutSettingCombinationValue>(x => x.IsNotTypeComposition);

            context.AddFieldCheckBox(BestmixToken.Field_PrintIfData, x => x.PrintIfData, true)
                    .WithDynamicIsReadonly<LayoutSettingCombinationValue>(x => x.IsNotTypeText);

            // The first row cannot be edited here, because ApplyNewSequencers sets StartAtNewLine
            // to true on the row with Sequence 0.
            context.AddFieldCheckBox(BestmixToken.Field_StartAtNewLine, x => x.StartAtNewLine, true).WithDynamicIsReadonly<LayoutSettingCombinationValue>(x => x.IsFirst);

            // The remove command is also bound to the Delete key and acts on the grid's current
            // selection; whether it is offered depends on HasAccessRead.
            context.ContextMenuItems = new NorrorelMenuItemCollection()
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_RemoveLayoutComponents,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(async o => await RemoveLayoutComponent(context.SelectedItems), null, Key.Delete),
                    () => HasAccessRead)
            };


            // Sorting and filtering are off so that the order on screen is always the Sequence
            // order that moves and drops rely on.
            context.ShowAutoFilterRow = false;
            context.AllowSorting = false;
            context.AllowColumnFiltering = false;

            // Rows can only be moved within the list. The grid control relocates the rows itself,
            // and the three callbacks detach and then rebuild the sequencer around that move.
            context.DragDropMode = NorrorelGridDragDropMode.Move | NorrorelGridDragDropMode.Scroll | NorrorelGridDragDropMode.UseActiveDataObjectsSelection;
            context.ItemsStartDrag = CombinationStartDrag;
            context.ItemsDropping = CombinationDropping;
            context.ItemsAfterDropped = CombinationAfterDropped;
            context.DragDropRelocationHandledByGridControl = true;
            context.ImmediateUpdateRowPosition = true;

            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LayoutComponent_Edit_CombinationGrid);

            // Double-click editing of the row's component is wired only in internal scope, and it
            // does nothing when the user lacks read permission on that component.
            if (NorrorelApplication.CurrentApplication.IsInternalScope)
            {
                context.RowDoubleClicked = async combinationValue =>
                {
                    if (combinationValue.LayoutComponent.HasReadPermission)
                    {
                        await EditEntity(combinationValue.LayoutComponent, null);
                    }
                };
            }

            context.DynamicItems = () => LayoutSettingCombinationValues;

            return context;
        }

        /// <summary>
        /// Returns an empty decoration by default. Example: a serving row with NutrientSetId null
        /// gets the error colour, the cancel image and the RequiredValue text; a text row with a
        /// null set stays plain.
        /// </summary>
        private NorrorelGridCellDecoration DecoratingRequiredNutrientSet(LayoutSettingCombinationValue layoutSettingCombinationValue)
        {
            var itemDecoration = new NorrorelGridCellDecoration();

            if (layoutSettingCombinationValue.IsTypeAnalysis || layoutSettingCombinationValue.IsTypeServing)
            {
                if (layoutSettingCombinationValue.NutrientSetId == null)
                {
                    itemDecoration =
                        new NorrorelGridCellDecoration(BestmixColor.GridCellColorError, NorrorelImage.Cancel, NorrorelTranslateToken.RequiredValue);
                }
            }
            return itemDecoration;
        }

        /// <summary>
        /// Same pattern as the nutrient set: only allergen rows without an AllergenSetId are
        /// flagged.
        /// </summary>
        private NorrorelGridCellDecoration DecoratingRequiredAllergenSet(LayoutSettingCombinationValue layoutSettingCombinationValue)
        {
            var itemDecoration = new NorrorelGridCellDecoration();

            if (layoutSettingCombinationValue.IsTypeAllergens)
            {
                if (layoutSettingCombinationValue.AllergenSetId == null)
                {
                    itemDecoration =
                        new NorrorelGridCellDecoration(BestmixColor.GridCellColorError, NorrorelImage.Cancel, NorrorelTranslateToken.RequiredValue);
                }
            }
            return itemDecoration;
        }

        /// <summary>
        /// Only claim rows without a ClaimSetId are flagged; every other row gets the empty
        /// decoration.
        /// </summary>
        private NorrorelGridCellDecoration DecoratingRequiredClaimSet(LayoutSettingCombinationValue layoutSettingCombinationValue)
        {
            var itemDecoration = new NorrorelGridCellDecoration();

            if (layoutSettingCombinationValue.IsTypeClaim)
            {
                if (layoutSettingCombinationValue.ClaimSetId == null)
                {
                    itemDecoration =
                        new NorrorelGridCellDecoration(BestmixColor.GridCellColorError, NorrorelImage.Cancel, NorrorelTranslateToken.RequiredValue);
                }
            }
            return itemDecoration;
        }

        /// <summary>
        /// Rebuilds the list from the entity in ascending Sequence order, then resequences it so
        /// the stored numbers match that order.
        /// </summary>
        private void PopulateLayoutSettingCombinationValues()
        {
            LayoutSettingCombinationValues.Clear();

            Entity.LayoutSettingsCombination.LayoutComponents.OrderBy(x => x.Sequence).ForEach(x =>
                LayoutSettingCombinationValues.Add(x));

            ApplyNewSequencers();
        }

        /// <summary>
        /// Must run after any change to row order. It renumbers the rows, replaces the grid's
        /// sequencer, and forces StartAtNewLine on the first row. If the list is empty, or no row
        /// has Sequence 0, no flag is changed.
        /// </summary>
        private void ApplyNewSequencers()
        {
            LayoutSettingCombinationValues.ResequenceAllByOrder();

            _contextSequencer = LayoutSettingCombinationValues.CreateSequencer();
            ApplyNewSequencerToContext(CombinationGridContext, _contextSequencer);
            var firstLayoutSettingCombinationValues = LayoutSettingCombinationValues.FirstOrDefault(x => x.Sequence == 0);
            if (firstLayoutSettingCombinationValues != null)
            {
                firstLayoutSettingCombinationValues.StartAtNewLine = true;
            }
        }

        /// <summary>
        /// The sort-cleared flag is set before the sequencer is assigned, so clearing a sort falls
        /// back to this sequencer.
        /// </summary>
        private static void ApplyNewSequencerToContext(INorrorelGridContext<LayoutSettingCombinationValue> context, INorrorelSequencer sequencer)
        {
            context.ForceSequencerOnSortingCleared = true;
            context.Sequencer = sequencer;
        }

        /// <summary>
        /// The helper moves the selected rows; ApplyNewSequencers then renumbers them so the
        /// first-row rule still holds.
        /// </summary>
        private void MoveCombinationUp()
        {
            MoveItemsHelper.MoveItemsUp(CombinationGridContext, LayoutSettingCombinationValues);
            ApplyNewSequencers();
        }

        /// <summary>
        /// Mirror of MoveCombinationUp: move the selection, then renumber and attach a new
        /// sequencer.
        /// </summary>
        private void MoveCombinationDown()
        {
            MoveItemsHelper.MoveItemsDown(CombinationGridContext, LayoutSettingCombinationValues);
            ApplyNewSequencers();
        }

        /// <summary>
        /// Detaches the sequencer for the duration of the drag; CombinationAfterDropped attaches a
        /// new one.
        /// </summary>
        private Task CombinationStartDrag()
        {
            CombinationGridContext.Sequencer = null;
            return Task.CompletedTask;
        }

        private Task<bool> CombinationDropping(IList<object> objects, LayoutSettingCombinationValue row, DragDropTargetMode mode, object sourceDataContext,
            bool isSelfOriginated)
        {
            // A drop is accepted only when it starts in this same grid; drops from any other
            // source are refused.
            return Task.FromResult(isSelfOriginated);
        }

        private Task CombinationAfterDropped(IList<object> objects, LayoutSettingCombinationValue row, DragDropTargetMode mode,
            INorrorelGridContext sourceContext)
        {
            // After the grid has moved the rows, Sequence values and the first row's
            // StartAtNewLine are brought back in line with the new order.
            ApplyNewSequencers();

            return Task.FromResult(true);
        }

        private async Task SetNutrientSet(LayoutSettingCombinationValue row, ListNutrientSet nutrientSet)
        {
            // Sends the chosen set id and the row's DomainKey as a function on the whole Entity
            // rather than setting the row property locally.
            await ExecuteFunction(ApiFunction.SetNutrientSetForCombinationAnalysis, Entity, new FunctionArgument()
                .WithInt(nutrientSet.Id).WithString(row.DomainKey));
        }

        private async Task SetNutrientSetForRi(LayoutSettingCombinationValue row, ListNutrientSet nutrientSetForRi)
        {
            // The null-conditional passes a null id when the optional RI set is cleared through
            // the clear button.
            await ExecuteFunction(ApiFunction.SetNutrientSetForRiForCombinationServing, Entity, new FunctionArgument()
                .WithInt(nutrientSetForRi?.Id).WithString(row.DomainKey));
        }

        private async Task SetAllergenSet(LayoutSettingCombinationValue row, ListAllergenSet allergenSet)
        {
            // Allergen and claim sets go through ExecuteSharedFunction, whereas nutrient sets use
            // ExecuteFunction; the arguments are built the same way.
            await ExecuteSharedFunction(SharedFunction.SetAllergenSetForCombinationAllergens, Entity, new FunctionArgument()
                .WithInt(allergenSet.Id).WithString(row.DomainKey));
        }

        private async Task SetClaimSet(LayoutSettingCombinationValue row, ListClaimSet claimSet)
        {
            await ExecuteSharedFunction(SharedFunction.SetClaimSetForCombinationClaims, Entity, new FunctionArgument()
                .WithInt(claimSet.Id).WithString(row.DomainKey));
        }

        #endregion

    }
}
