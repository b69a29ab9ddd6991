/*
 * Lets the user build a list of nutrient constraint rows for a batch change. The rows live in a
 * shared state object that the wizard passes in. OnInitialized builds three things: a plus-button
 * flyout for picking nutrients, a form for choosing a nutrient whose constraints to reuse (plus an
 * optional end-product checkbox), and a grid that reads the shared rows live. Each edit marks the
 * shared state as having pending changes, and most edits also mark the page. EvaluatePage accepts
 * the page only when there is at least one row and no nutrient repeats a constraint type.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    public class SelectNutrientConstraintsToChangeViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// Single owner of the page's data: the grid reads its rows from here and the form edits it
        /// directly, so changes show up without copying.
        /// </summary>
        private readonly RecipeChangeNutrientConstraintsSharedState _sharedState;

        /// <summary>
        /// Supplies the UnitSystemId stamped on each row added through the plus button.
        /// </summary>
        private readonly WorkingDataSet _wds;

        private NorrorelMenuItemCollection? _nutrientPlusButton;
        /// <summary>
        /// Only UsePremix is read, to decide whether the end-product checkbox is shown.
        /// </summary>
        private ApplicationSettings _applicationSettings;

        /// <summary>
        /// Comes from the constructor; the checkbox needs this and UsePremix both true.
        /// </summary>
        private bool _showValuesOnEndProduct;

        private NorrorelGridContext<BatchProcessingChangeNutrientConstraintsRow>? _nutrientContext;

        private NorrorelFormContext<RecipeChangeNutrientConstraintsSharedState>? _nutrientForConstraintFormContext;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Nutrients;

        public NorrorelMenuItemCollection? NutrientPlusButton
        {
            get => _nutrientPlusButton;

            private set
            {
                if (Equals(_nutrientPlusButton, value)) return;

                _nutrientPlusButton = value;
                OnPropertyChanged(nameof(NutrientPlusButton));
            }
        }

        public NorrorelGridContext<BatchProcessingChangeNutrientConstraintsRow>? NutrientContext
        {
            get => _nutrientContext;

            set
            {
                if (Equals(_nutrientContext, value)) return;

                _nutrientContext = value;
                OnPropertyChanged(nameof(NutrientContext));
            }
        }

        public NorrorelFormContext<RecipeChangeNutrientConstraintsSharedState>? NutrientForConstraintFormContext
        {
            get => _nutrientForConstraintFormContext;

            private set
            {
                if (Equals(_nutrientForConstraintFormContext, value)) return;

                _nutrientForConstraintFormContext = value;
                OnPropertyChanged(nameof(NutrientForConstraintFormContext));
            }
        }

        /// <summary>
        /// A null state throws ArgumentNullException. The cast to the concrete class means any
        /// other implementation of the interface throws InvalidCastException here.
        /// </summary>
        public SelectNutrientConstraintsToChangeViewModel(IRecipeChangeNutrientConstraintsSharedState sharedState, bool showValuesOnEndProduct = true)
        {
            if (sharedState is null) throw new ArgumentNullException(nameof(sharedState));

            _sharedState = (RecipeChangeNutrientConstraintsSharedState)sharedState;

            Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixToken.UiLabel_Nutrients);

            _wds = new WorkingDataSet(ApplicationServices.ClientContext);

            _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            _showValuesOnEndProduct = showValuesOnEndProduct;
        }

        /// <summary>
        /// The form context is awaited before the grid is built, because building the form first
        /// loads the nutrient list from the API. The grid is assigned last.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            NutrientPlusButton = new NorrorelMenuItemCollection
            {
                CreatePlusButton(),
            };

            await CreateNutrientForConstraintFormContext();

            NutrientContext = CreateNutrientGridContext();
        }

        private NorrorelGridContext<BatchProcessingChangeNutrientConstraintsRow> CreateNutrientGridContext()
        {
            var ctx = new NorrorelGridContext<BatchProcessingChangeNutrientConstraintsRow>();

            ctx
                .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            ctx
                .AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);

            ctx
                .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
                .WithIsVisible(false);

            ctx
                .AddFieldLabel(NorrorelTranslateToken.Field_Sequence, x => x.Nutrient.Sequence);
            ctx
                .AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientUnit.DescriptionOrNoDescription);

            // Matches constraint types whose FilterCharacter starts with the typed text, used by
            // the type column's lookup.
            var nutrientConstraintsFilter = new NorrorelFilter<BestmixFormulaNutrientValueType>(x => x.FilterCharacter, operation: NorrorelFilterOperator.Starts);

            // Only non-concentrate value types are offered. Picking one calls ColumnTypeChanged,
            // which just marks pending changes.
            ctx
                .AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ConstraintType, FormulaNutrientConstraintHelper.GetAllNonConcentrate(false), nutrientConstraintsFilter, x => x.ConstraintTypeNameFilter, selectedItemChanged: ColumnTypeChanged);

            // Returns the shared list on every call, so rows added or removed elsewhere appear
            // without reassigning the grid's items.
            ctx.DynamicItems = () => _sharedState.NutrientConstraintsRows;

            ctx.ContextMenuItems = new NorrorelMenuItemCollection();

            // Both the menu entry and the Delete key pass the grid's current selection to
            // RemoveNutrients.
            ctx.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, CommandBuilder.Create(_ => RemoveNutrients(NutrientContext?.SelectedItems), null, Key.Delete)));

            return ctx;
        }

        /// <summary>
        /// Both arguments are ignored; the grid has already written the new type to the row.
        /// </summary>
        private Task ColumnTypeChanged(BatchProcessingChangeNutrientConstraintsRow row, BestmixFormulaNutrientValueType type)
        {
            _sharedState.HasPendingChanges = HasPendingChanges = true;

            return Task.CompletedTask;
        }

        protected async Task CreateNutrientForConstraintFormContext()
        {
            NorrorelFormContext<RecipeChangeNutrientConstraintsSharedState> ctx = new NorrorelFormContext<RecipeChangeNutrientConstraintsSharedState>();

            // Loads every nutrient; the filter below limits the lookup to those the user may read.
            IList<ListNutrient> nutrients = await ApiClient.GetListObjects<ListNutrient>();

            var nutrientFilter = new NorrorelFilter<ListNutrient>(x => x.HasReadPermission);

            // Picking or clearing a nutrient calls SetUseConstraintsOfNutrient, which keeps the id
            // and the object in step.
            ctx
                .AddFieldForeignKeyLookup<RecipeChangeNutrientConstraintsSharedState, ListNutrient>(null, this, BestmixToken.Field_UseConstraintsOfNutrient, x => x.UseConstraintsOfNutrient, nutrients, nutrientFilter, null, SetUseConstraintsOfNutrient, true)
                .WithDisplayWidth(DisplayWidth.Small);

            // The checkbox exists only when premix is in use and the caller allowed end-product
            // values.
            if (_applicationSettings.UsePremix && _showValuesOnEndProduct)
            {
                ctx
                    .AddFieldCheckBox(BestmixToken.Field_ShowValuesOnEndProduct, x => x.ShowValuesOnEndProduct, _ =>
                    {
                        // Unlike the other handlers, this sets the flag only on the shared state,
                        // not on the page.
                        _sharedState.HasPendingChanges = true;
                        return Task.CompletedTask;
                    });
            }

            // Binds the fields to the shared state, so edits in the form write straight into it.
            ctx.Entity = _sharedState;

            NutrientForConstraintFormContext = ctx;
        }

        private Task SetUseConstraintsOfNutrient(ListNutrient? nutrient)
        {
            // The id and the object are set together; choosing nothing sets both to null.
            _sharedState.UseConstraintsOfNutrientId = nutrient?.Id;
            _sharedState.UseConstraintsOfNutrient = nutrient;

            _sharedState.HasPendingChanges = HasPendingChanges = true;

            return Task.CompletedTask;
        }

        private void RemoveNutrients(NorrorelObservableCollection<BatchProcessingChangeNutrientConstraintsRow>? selection)
        {
            // An empty selection does nothing. Otherwise the user must confirm, and only a Yes
            // (true) removes rows; No or closing the dialog leaves them.
            if (selection.Any())
            {
                bool? result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing, BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.YesNo, MsgBoxImage.QuestionMark);

                if (result is true)
                {
                    _sharedState.NutrientConstraintsRows.RemoveRange(selection);

                    // Clears the selection so the grid no longer holds rows that were just
                    // removed.
                    NutrientContext?.SelectedItems.Clear();

                    _sharedState.HasPendingChanges = HasPendingChanges = true;
                }
            }
        }

        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddNutrient, CreateSelectNutrientsViewModel());
        }

        private ISelectModelsFromSearchableFlyoutViewModel CreateSelectNutrientsViewModel()
        {
            var vm = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();

            var filter = new NorrorelFilter<ListNutrient>(x => x.HasReadPermission);

            vm.Filter = filter;

            // Each confirmed pick in the flyout is forwarded to PlusButtonEntitiesSelected.
            vm.EntitiesSelected += (_, args) => PlusButtonEntitiesSelected(args);

            return vm;
        }

        private Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args)
        {
            // Adds one row per picked nutrient, defaulting to OnProduct and the current unit
            // system. Nothing is deduplicated here; EvaluatePage reports repeats instead.
            var ids = args.Entities.Select(x => x.Id).ToList();

            foreach (var id in ids)
            {
                _sharedState.NutrientConstraintsRows.Add(new BatchProcessingChangeNutrientConstraintsRow
                {
                    NutrientId = id,
                    UnitSystemId = _wds.UnitSystemId,
                    ConstraintTypeName = BestmixFormulaNutrientValueType.OnProduct.Name,
                });
            }

            _sharedState.HasPendingChanges = HasPendingChanges = true;

            return Task.CompletedTask;
        }

        public bool CheckForDuplicatesInNutrientsSelection()
        {
            // Groups rows by nutrient, then by constraint type within each nutrient. Example: (N1,
            // OnProduct), (N1, OnProduct), (N2, OnProduct) gives N1 an OnProduct group of two, so
            // the method returns false. The same nutrient with two different types passes, and
            // true means no duplicates.
            var groupings = _sharedState.NutrientConstraintsRows.ToLookup(x => x.NutrientId, x => x);

            foreach (var grouping in groupings)
            {
                var hasDuplicateConstraints = grouping.GroupBy(x => x.ConstraintTypeName).Any(x => x.Count() > 1);

                if (hasDuplicateConstraints)
                    return false;
            }

            return true;
        }

        public override async Task<bool> EvaluatePage()
        {
            // Clears the previous evaluation's messages so fixed problems stop showing.
            Errors.Clear();

            bool canContinue = _sharedState.NutrientConstraintsRows.Any();
            // Both checks run before either error is added, so both messages can show at once.
            bool hasNoDuplicateNutrients = CheckForDuplicatesInNutrientsSelection();

            if (!canContinue)
                Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneNutrient);

            if (!hasNoDuplicateNutrients)
                Errors.Add(BestmixToken.UILabel_CannotSelectSameNutrientMoreThanOnce);

            // Awaits nothing real; all checks above are synchronous.
            await Task.CompletedTask;

            return canContinue && hasNoDuplicateNutrients;
        }
    }
}
