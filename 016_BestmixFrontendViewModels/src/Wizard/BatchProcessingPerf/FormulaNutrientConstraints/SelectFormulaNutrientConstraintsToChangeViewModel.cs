/*
 * Runs one wizard page where the user picks the nutrients whose constraints a batch formula change
 * will alter, chooses a nutrient whose constraints are reused, and optionally sets
 * show-values-on-end-product. OnInitialized builds three UI contexts: a plus button whose flyout
 * adds rows carrying the default constraint type, a form holding the reuse-nutrient lookup and the
 * optional checkbox, and a grid over the rows with a remove command. Each user edit sets the
 * pending-changes flag on the injected shared state, and most edits also set it on the page.
 * EvaluatePage checks the rows and copies the selection and form values into that shared state,
 * whether or not the checks pass.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientConstraints;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints
{
    /// <summary>
    /// Generic over the formula domain type and its list object, which must have code and
    /// description and implement IHasSite and IHasCustomer; TDomainObject also picks the constraint
    /// types offered.
    /// </summary>
    public class SelectFormulaNutrientConstraintsToChangeViewModel<TDomainObject, TListObject>
        : WizardPageViewModelBase
        where TDomainObject : class, IDomainObject
        where TListObject : ListObjectWithCodeDesc<TDomainObject>, IHasSite, IHasCustomer
    {
        /// <summary>
        /// Receives the page's results in EvaluatePage and the pending-changes flag on every edit.
        /// </summary>
        private readonly IFormulaChangeNutrientConstraintsSharedState<TDomainObject, TListObject> _nutrientConstraintSharedState;
        /// <summary>
        /// Read only for UsePremix, which together with _showValuesOnEndProduct decides whether the
        /// end-product checkbox is added.
        /// </summary>
        private ApplicationSettings _applicationSettings;
        /// <summary>
        /// Constructor flag that only gates adding the checkbox; the user's actual choice lives in
        /// the public ShowValuesOnEndProduct, which starts false whatever this flag is.
        /// </summary>
        private bool _showValuesOnEndProduct;
        /// <summary>
        /// Its Name becomes ConstraintTypeName on every row added through the plus button.
        /// </summary>
        private BestmixFormulaNutrientValueType _defaultConstraintType;

        public NorrorelMenuItemCollection? ActionButtons
        {
            get;
            set
            {
                // Raising PropertyChanged only when the reference really changes avoids needless
                // UI refreshes; the other properties follow the same rule.
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(ActionButtons));
            }
        }

        public NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<TDomainObject, TListObject>>? NutrientConstraintsGridContext
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(NutrientConstraintsGridContext));
            }
        }

        /// <summary>
        /// Starts empty; the grid's DynamicItems lambda reads this property on each call, so it
        /// returns whatever collection is current, even after a replacement.
        /// </summary>
        public NorrorelObservableCollection<BatchProcessingFormulaChangeNutrientConstraintsRow<TDomainObject, TListObject>> NutrientConstraintRows
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(NutrientConstraintRows));
            }
        } = [];

        /// <summary>
        /// Set once in the constructor: Recipe gets GetAllNonConcentrate(true), every other domain
        /// type gets GetAll(false); the grid's Type lookup draws its choices from this list.
        /// </summary>
        public List<BestmixFormulaNutrientValueType> PossibleNutrientConstraintTypes { get; }

        public NorrorelFormContext2<SelectFormulaNutrientConstraintsToChangeViewModel<TDomainObject, TListObject>>? NutrientConstraintFormContext
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(NutrientConstraintFormContext));
            }
        }

        /// <summary>
        /// Chosen through the form lookup; only its Id, or null when nothing is chosen, reaches the
        /// shared state.
        /// </summary>
        public ListNutrient? UseConstraintsOfNutrient
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(UseConstraintsOfNutrient));
            }
        }

        public bool ShowValuesOnEndProduct
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(ShowValuesOnEndProduct));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Nutrients;

        public SelectFormulaNutrientConstraintsToChangeViewModel(IFormulaChangeNutrientConstraintsSharedState<TDomainObject, TListObject> nutrientConstraintSharedState,
            bool showValuesOnEndProduct, BestmixFormulaNutrientValueType defaultConstraintType)
        {
            _nutrientConstraintSharedState = nutrientConstraintSharedState;
            _showValuesOnEndProduct = showValuesOnEndProduct;
            _defaultConstraintType = defaultConstraintType;
            // Built from the client context so UsePremix can be read when the form is created.
            _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
            Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixToken.UiLabel_Nutrients);

            // Set list of nutrient constraints available for this formula type
            PossibleNutrientConstraintTypes = typeof(TDomainObject) == typeof(Recipe) ?
                FormulaNutrientConstraintHelper.GetAllNonConcentrate(true) :
                FormulaNutrientConstraintHelper.GetAll(false);
        }

        /// <summary>
        /// The plus button comes first, then the form, awaited because it fetches nutrients from
        /// the API, then the grid.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            ActionButtons = new NorrorelMenuItemCollection { CreatePlusButton() };

            await CreateNutrientConstraintFormContext();
            CreateNutrientConstraintsGridContext();
        }

        public override Task<bool> EvaluatePage()
        {
            // Cleared first so errors from an earlier evaluation do not linger.
            Errors.Clear();

            bool hasItems = NutrientConstraintRows.Any();
            // Two or more rows with equal DomainKeyForSelection count as duplicates, for example
            // when the same nutrient is picked in two separate flyout selections.
            bool hasDuplicates = NutrientConstraintRows
                .GroupBy(r => r.DomainKeyForSelection)
                .Any(g => g.ToList().Count > 1);

            if (!hasItems)
            {
                Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneNutrient);
            }

            if (hasDuplicates)
            {
                Errors.Add(BestmixToken.UILabel_CannotSelectSameNutrientMoreThanOnce);
            }

            // ToList stores a snapshot of the collection, so later adds or removes on the page do
            // not change the stored list, though the row objects themselves are shared.
            _nutrientConstraintSharedState.NutrientSelection = NutrientConstraintRows.ToList();
            _nutrientConstraintSharedState.UseConstraintsOfNutrientId = UseConstraintsOfNutrient?.Id;
            _nutrientConstraintSharedState.ShowValuesOnEndProduct = ShowValuesOnEndProduct;

            // The page passes only with at least one row and no duplicates; an empty list with no
            // duplicates still fails.
            return Task.FromResult(hasItems && !hasDuplicates);
        }

        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            return NorrorelPlusButtonBuilder.Create(
                BestmixToken.UiLabel_AddNutrient,
                CreateSelectNutrientsViewModel());
        }

        private ISelectModelsFromSearchableFlyoutViewModel CreateSelectNutrientsViewModel()
        {
            var viewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();
            // The flyout offers only nutrients the user has read permission for.
            viewModel.Filter = new NorrorelFilter<ListNutrient>(x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true);
            // The handler only forwards the selection; rows are built in
            // PlusButtonEntitiesSelected.
            viewModel.EntitiesSelected += async (_, args) =>
            {
                await PlusButtonEntitiesSelected(args);
            };

            return viewModel;
        }

        private Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args)
        {
            // One new row per selected entity, with no check against rows already present, so
            // repeats are caught only by EvaluatePage.
            var nutrientIds = args.Entities.Select(x => x.Id).ToList();
            foreach (int nutrientId in nutrientIds)
            {
                NutrientConstraintRows.Add(new BatchProcessingFormulaChangeNutrientConstraintsRow<TDomainObject, TListObject>
                {
                    NutrientId = nutrientId,
                    ConstraintTypeName = _defaultConstraintType.Name,
                });
            }

            // Marks both the page and the shared state as changed.
            _nutrientConstraintSharedState.HasPendingChanges = HasPendingChanges = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Fetches the readable nutrients once and uses that same list both to build the lookup
        /// edit context and as the single-select source.
        /// </summary>
        private async Task CreateNutrientConstraintFormContext()
        {
            // Create form context
            var ctx = new NorrorelFormContext2<SelectFormulaNutrientConstraintsToChangeViewModel<TDomainObject, TListObject>>(this);

            // Use Constraints of Nutrient (lookup of readable nutrients)
            var allNutrients = await ApiClient.GetListObjects<ListNutrient>(ApiFilter.ForField("HasReadPermission", "True"), false);
            var contextLookup = GridContextBuilder.CreateLookupEditContext(allNutrients);
            // Both the list selection and the field's own change callback go through
            // SetUseConstraintsOfNutrient, so either path sets the property and both pending
            // flags.
            contextLookup.AddSelectFromListSingle(this, () => allNutrients, SetUseConstraintsOfNutrient);

            ctx.AddFieldLookupedit<ListNutrient>(
                BestmixToken.Field_UseConstraintsOfNutrient,
                x => x.UseConstraintsOfNutrient,
                contextLookup,
                Norrorel.Framework.Enums.DisplayWidth.Normal, false, SetUseConstraintsOfNutrient);

            // The checkbox appears only when the premix setting is on and the constructor asked
            // for it; otherwise ShowValuesOnEndProduct stays false and false is what reaches the
            // shared state.
            if (_applicationSettings.UsePremix && _showValuesOnEndProduct)
            {
                // Show values on end product
                ctx.AddFieldCheckBox(
                    BestmixToken.Field_ShowValuesOnEndProduct,
                    x => x.ShowValuesOnEndProduct, isChecked =>
                    {
                        // Unlike the other edits, this callback sets only the shared state's flag,
                        // not the page's HasPendingChanges.
                        _nutrientConstraintSharedState.HasPendingChanges = true;
                        return Task.CompletedTask;
                    });
            }

            NutrientConstraintFormContext = ctx;
        }

        private Task SetUseConstraintsOfNutrient(ListNutrient arg)
        {
            UseConstraintsOfNutrient = arg;
            _nutrientConstraintSharedState.HasPendingChanges = HasPendingChanges = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Label columns read through each row's Nutrient, with the extended description hidden by
        /// default.
        /// </summary>
        private void CreateNutrientConstraintsGridContext()
        {
            var context = new NorrorelGridContext<BatchProcessingFormulaChangeNutrientConstraintsRow<TDomainObject, TListObject>>();
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Sequence, x => x.Nutrient.Sequence);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
            // The Type column is an enum lookup over PossibleNutrientConstraintTypes, narrowed per
            // row by a NotContains condition between each type's FilterCharacter and the row's
            // PossibleConstraintTypesFilterValue.
            context.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ConstraintType, () => PossibleNutrientConstraintTypes,
                new NorrorelFilter<BestmixFormulaNutrientValueType>(x => x.FilterCharacter, NorrorelFilterOperator.NotContains), x => x.PossibleConstraintTypesFilterValue);
            context.DynamicItems = () => NutrientConstraintRows;

            // One context menu entry removes the selected rows; it is always enabled and is also
            // bound to the Delete key.
            context.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, CommandBuilder.Create(_ =>
                {
                    // Passes the grid's current selection, or null when the grid context is
                    // missing.
                    RemoveNutrients(NutrientConstraintsGridContext?.SelectedItems);
                }, null, Key.Delete), () => true)
            };

            NutrientConstraintsGridContext = context;
        }

        private void RemoveNutrients(IList<BatchProcessingFormulaChangeNutrientConstraintsRow<TDomainObject, TListObject>>? rowsToRemove)
        {
            // Null or empty input returns at once, without showing a dialog.
            if (rowsToRemove?.Any() == true)
            {
                bool? confirmResult = DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing,
                    BestmixToken.MsgBox_RemoveMaterialsTitle,
                    Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNo);

                if (confirmResult == true)
                {
                    // Rows are removed only after a Yes answer; No or a closed dialog leaves the
                    // collection unchanged.
                    NutrientConstraintRows.RemoveRange(rowsToRemove!);
                    // Clearing the selection keeps the grid from holding rows that are no longer
                    // in the collection.
                    NutrientConstraintsGridContext?.SelectedItems.Clear();
                    _nutrientConstraintSharedState.HasPendingChanges = HasPendingChanges = true;
                }
            }
        }
    }
}
