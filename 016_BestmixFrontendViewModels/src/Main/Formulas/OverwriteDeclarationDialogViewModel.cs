/*
 * Drives a dialog that shows the declaration rows of one composition value for one declaration
 * set, filtered by declaration method, and lets the user replace them with an edited override.
 * OnInitialized must run before anything else: it creates the helper that builds the buttons and
 * the grid, copies the rows into DeclarationValues, and picks the starting mode from whether an
 * override already exists. The grid reads DeclarationValues and DeclarationValuesFilter through
 * delegates. Every change to the rows, the method or the mode is followed by
 * CalculatePercentageSum, so the total matches the visible rows. Confirm validates the rows, then
 * writes the override and the chosen method id back to the composition value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;

#pragma warning disable CS0436 // Type conflicts with imported type
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class OverwriteDeclarationDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Stays null until OnInitialized assigns it, so the button and grid builders and the
        /// validation can only run after initialization.
        /// </summary>
        private IngredientDeclarationViewModelHelper _viewModelHelper = null!;
        /// <summary>
        /// The only object the dialog writes back to, and only in Confirm; until then all edits go
        /// to cloned rows.
        /// </summary>
        private readonly IHasDeclarationValues _selectedDeclarationCompositionValue;
        private readonly ListDeclarationSet _selectedDeclarationSet;

        public override NorrorelImage Image => BestmixImage.Label;

        /// <summary>
        /// The title follows the mode: one label for an override being edited, another for the
        /// ingredient's own declaration.
        /// </summary>
        public NorrorelTranslateToken TitleToken =>
            IsOverwriteDeclarationSelected ? BestmixToken.UiLabel_DeclarationForThisRecipe : BestmixToken.UiLabel_DeclarationOnIngredient;

        /// <summary>
        /// Shows PercentageSum with two decimals; the PercentageSum setter raises the change for
        /// this token.
        /// </summary>
        public NorrorelTranslateToken TotalToken => BestmixToken.UiLabel_TotalPercentage.WithParams(PercentageSum.FormatWithNumberOfDecimals(2));

        private NorrorelMenuItemCollection? _editDeclarationButtons;
        public NorrorelMenuItemCollection? EditDeclarationButtons
        {
            get => _editDeclarationButtons;
            private set
            {
                if (Equals(_editDeclarationButtons, value)) return;
                _editDeclarationButtons = value;
                OnPropertyChanged(nameof(EditDeclarationButtons));
            }
        }

        private INorrorelGridContext? _editDeclarationIngredientGridCtx;
        public INorrorelGridContext? EditDeclarationGridContext
        {
            get => _editDeclarationIngredientGridCtx;
            private set
            {
                if (Equals(_editDeclarationIngredientGridCtx, value)) return;
                _editDeclarationIngredientGridCtx = value;
                // IsRemoveEnabled depends on the grid's selected item, so replacing the grid must
                // refresh it.
                OnPropertyChanged(nameof(IsRemoveEnabled));
                OnPropertyChanged(nameof(EditDeclarationGridContext));
            }
        }

        private INorrorelFormContext? _declarationMethodFormCtx;
        public INorrorelFormContext? DeclarationMethodFormContext
        {
            get => _declarationMethodFormCtx;
            private set
            {
                if (Equals(_declarationMethodFormCtx, value)) return;
                _declarationMethodFormCtx = value;
                OnPropertyChanged(nameof(DeclarationMethodFormContext));
            }
        }

        private IEnumerable<ListDeclarationCategory>? _categories;

        public IEnumerable<ListDeclarationCategory>? Categories
        {
            get => _categories;
            private set
            {
                if (Equals(_categories, value)) return;
                _categories = value;
                OnPropertyChanged(nameof(Categories));
            }
        }

        private ICommand? _overwriteCommand;
        public ICommand? OverwriteCommand
        {
            get => _overwriteCommand;
            private set
            {
                if (Equals(_overwriteCommand, value)) return;
                _overwriteCommand = value;
                OnPropertyChanged(nameof(OverwriteCommand));
            }
        }

        private IList<IngredientDeclarationValue>? _declarationValues;
        public IList<IngredientDeclarationValue>? DeclarationValues
        {
            get => _declarationValues;
            private set
            {
                if (Equals(_declarationValues, value)) return;
                _declarationValues = value;
                OnPropertyChanged(nameof(DeclarationValues));
            }
        }

        private IngredientDeclarationMethodDto? _selectedDeclarationMethod;
        public IngredientDeclarationMethodDto? SelectedDeclarationMethod
        {
            get => _selectedDeclarationMethod;
            set
            {
                if (Equals(_selectedDeclarationMethod, value)) return;
                _selectedDeclarationMethod = value;
                OnPropertyChanged(nameof(SelectedDeclarationMethod));
            }
        }

        private bool _isOverwriteDeclarationSelected;
        public bool IsOverwriteDeclarationSelected
        {
            get => _isOverwriteDeclarationSelected;
            private set
            {
                if (_isOverwriteDeclarationSelected == value) return;
                _isOverwriteDeclarationSelected = value;
                // TitleToken and IsRemoveEnabled both read this flag, so they are notified with
                // it.
                OnPropertyChanged(nameof(TitleToken));
                OnPropertyChanged(nameof(IsRemoveEnabled));
                OnPropertyChanged(nameof(IsOverwriteDeclarationSelected));
            }
        }

        private bool _hasDeclarationMethods;
        public bool HasDeclarationMethods
        {
            get => _hasDeclarationMethods;
            private set
            {
                if (_hasDeclarationMethods == value) return;
                _hasDeclarationMethods = value;
                OnPropertyChanged(nameof(HasDeclarationMethods));
            }
        }

        private double _percentageSum;
        public double PercentageSum
        {
            get => _percentageSum;
            private set
            {
                if (_percentageSum == value) return;
                _percentageSum = value;
                // TotalToken and IsPercentageSum100 are computed from the sum, so each change is
                // announced for them too.
                OnPropertyChanged(nameof(TotalToken));
                OnPropertyChanged(nameof(IsPercentageSum100));
                OnPropertyChanged(nameof(PercentageSum));
            }
        }

        /// <summary>
        /// Compares the two-decimal sum to 100 through a tolerance check rather than exact
        /// equality.
        /// </summary>
        public bool IsPercentageSum100 => PercentageSum.EqualsWithinTolerance(100);

        /// <summary>
        /// Rows can be removed only while an override is being edited and a grid row is selected;
        /// this also gates the Delete key in the context menu.
        /// </summary>
        public bool IsRemoveEnabled => IsOverwriteDeclarationSelected && EditDeclarationGridContext?.SelectedItem is not null;

        private bool _isDeclarationMethodEnabled = true;

        public bool IsDeclarationMethodEnabled
        {
            get => _isDeclarationMethodEnabled;
            private set
            {
                if (_isDeclarationMethodEnabled == value) return;
                _isDeclarationMethodEnabled = value;
                OnPropertyChanged(nameof(IsDeclarationMethodEnabled));
            }
        }

        /// <summary>
        /// Starts empty, and InitializeDeclarationMethods always inserts its fallback entry at
        /// index 0. UpdateDeclarationMethodState relies on that when it picks FirstOrDefault.
        /// </summary>
        private List<IngredientDeclarationMethodDto> _declarationMethods = new();

        public List<IngredientDeclarationMethodDto> DeclarationMethods
        {
            get => _declarationMethods;
            private set
            {
                if (Equals(_declarationMethods, value)) return;
                _declarationMethods = value;
                OnPropertyChanged(nameof(DeclarationMethods));
            }
        }

        private INorrorelFilter? _declarationValuesFilter;
        public INorrorelFilter? DeclarationValuesFilter
        {
            get => _declarationValuesFilter;
            private set
            {
                if (Equals(_declarationValuesFilter, value)) return;
                _declarationValuesFilter = value;
                OnPropertyChanged(nameof(DeclarationValuesFilter));
            }
        }

        public OverwriteDeclarationDialogViewModel(IHasDeclarationValues selectedDeclarationCompositionValue, ListDeclarationSet selectedDeclarationSet, string materialDescription)
        {
            _selectedDeclarationCompositionValue = selectedDeclarationCompositionValue;
            _selectedDeclarationSet = selectedDeclarationSet;
            // The title is built once from the translated label. For a material "Wheat" it reads
            // "Wheat - " followed by that label.
            DialogTitle = string.Join(" - ", materialDescription, BestmixToken.UiLabel_DeclarationForThisRecipe.TokenTranslatedValue).AsToken();
            UseModernStyle = false;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            
            _viewModelHelper = new IngredientDeclarationViewModelHelper(this, null);
            _viewModelHelper.UpdateSelectedDeclarationSet(_selectedDeclarationSet);
            
            EditDeclarationButtons = CreateEditDeclarationButtons();
            EditDeclarationGridContext = CreateEditDeclarationGridContext();

            OverwriteCommand = CommandBuilder.CreateAsync(OverwriteDeclaration);

            // Works on a deep clone, so the composition value's own list stays untouched unless
            // Confirm writes back.
            DeclarationValues = new NorrorelObservableCollection<IngredientDeclarationValue>(NorrorelCloner.Clone(_selectedDeclarationCompositionValue.DeclarationValues));

            // The dialog opens in overwrite mode only when an override already exists.
            // UpdateOverwriteStatus must run after InitializeDeclarationMethods, because
            // disabling the picker resets SelectedDeclarationMethod to the first entry.
            InitializeDeclarationMethods();
            UpdateOverwriteStatus(_selectedDeclarationCompositionValue.OverwrittenDeclarationValues != null);
            CalculatePercentageSum();
        }

        private void InitializeDeclarationMethods()
        {
            // Collects the distinct methods used by the ingredient's rows that belong to the
            // selected set, ordered by description. The query is deferred, so Any and the later
            // Select each enumerate it again.
            var available = _selectedDeclarationCompositionValue.IngredientDeclarationValues!
                .Where(x => x.DeclarationMethodId.HasValue)
                .Select(x => x.DeclarationMethod)
                .Where(x => x.DeclarationSetId == _selectedDeclarationSet?.Id)
                .DistinctBy(x => x.Id)
                .OrderBy(x => x.DescriptionOrNoDescription);

            HasDeclarationMethods = available.Any();

            var fallbackMethod = new IngredientDeclarationMethodDto();

            // The fallback goes first so it is both the default selection and the entry chosen
            // when the picker is disabled.
            DeclarationMethods.Add(fallbackMethod);
            DeclarationMethods.AddRange(available.Select(x => new IngredientDeclarationMethodDto(x.Id)));

            // Restores the method already stored on the composition value and uses the fallback
            // when none of the listed entries matches.
            SelectedDeclarationMethod = DeclarationMethods.FirstOrDefault(x => x.DeclarationMethodId == _selectedDeclarationCompositionValue.DeclarationMethodId) ?? fallbackMethod;

            SetDeclarationValuesFilter();

            // The method picker form exists only when the set has at least one method; otherwise
            // DeclarationMethodFormContext stays null.
            if (HasDeclarationMethods) DeclarationMethodFormContext = CreateDeclarationMethodFormContext();
        }

        private void SetDeclarationValuesFilter()
        {
            // Shows the rows of the chosen method, or the rows without a method when the selection
            // has no id. CalculatePercentageSum sums over the same rows.
            DeclarationValuesFilter = SelectedDeclarationMethod!.DeclarationMethodId.HasValue
                ? new NorrorelFilter<IngredientDeclarationValue>(x => x.DeclarationMethodId, NorrorelFilterOperator.EqualTo, SelectedDeclarationMethod.DeclarationMethodId)
                : new NorrorelFilter<IngredientDeclarationValue>(x => x.DeclarationMethodId, NorrorelFilterOperator.IsNull);
        }

        private INorrorelFormContext CreateDeclarationMethodFormContext()
        {
            var formCtx = new NorrorelFormContext<OverwriteDeclarationDialogViewModel>(null);
            // Combo box over DeclarationMethods that shows each description and returns the DTO
            // itself as the value.
            var propertyLookupGridCtx = GridContextBuilder!.CreateComboBoxContext(DeclarationMethods, null, x => x.DescriptionOrNoDescription, x => x);

            // Null input and clearing are turned off, so the selection always holds an entry. The
            // field is enabled only while IsDeclarationMethodEnabled is true, which is only
            // outside overwrite mode.
            formCtx.AddFieldLookupedit(BestmixToken.Button_Method, x => x.SelectedDeclarationMethod!, propertyLookupGridCtx, DisplayWidth.W300, OnDeclarationMethodChanged)
                .WithAllowNullInput(false)
                .WithHideClear()
                .WithDynamicIsEnabled(() => IsDeclarationMethodEnabled);

            // The form binds to this view model, so the field edits SelectedDeclarationMethod
            // directly.
            formCtx.Entity = this;
            return formCtx;
        }

        private async Task OnDeclarationMethodChanged(IngredientDeclarationMethodDto? method)
        {
            SelectedDeclarationMethod = method;
            SetDeclarationValuesFilter();
            CalculatePercentageSum();

            // In overwrite mode, a method change discards the edited rows and returns to the
            // ingredient's own declaration.
            if (IsOverwriteDeclarationSelected)
                await ResetDeclaration();
        }

        private NorrorelMenuItemCollection CreateEditDeclarationButtons()
        {
            NorrorelMenuItemCollection collection = [];

            // The plus button feeds the chosen declaration ingredients to
            // DeclarationIngredientsSelected.
            collection.Add(_viewModelHelper.CreateIngredientDeclarationPlusButton(DeclarationIngredientsSelected));

            collection.Add([
                new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null!, () => true)
                {
                    Items =
                    [
                        new NorrorelMenuButton(BestmixToken.UiLabel_ResetDeclaration, NorrorelImage.ResetData, CommandBuilder.CreateAsync(ResetDeclaration), () => true),
                    ],
                },
            ]);

            return collection;
        }

        /// <summary>
        /// canEdit is fixed when the context is built, so UpdateOverwriteStatus builds a new
        /// context each time the mode changes.
        /// </summary>
        private INorrorelGridContext CreateEditDeclarationGridContext(bool canEdit = false)
        {
            _viewModelHelper.UpdateSelectedDeclarationSet(_selectedDeclarationSet);
            var ctx = _viewModelHelper.CreateIngredientDeclarationContext(() => Categories, canEdit);

            ctx.GetField(x => x.Percentage).OnGridCellUserEdited = OnPercentageEdited;
            ctx.SelectedItemChanged = OnSelectedDeclarationIngredientChanged;
            // Items and filter are read through delegates, so list changes and filter changes show
            // without rebuilding the context.
            ctx.DynamicItems = () => DeclarationValues;
            ctx.DynamicFixedFilter = () => DeclarationValuesFilter;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_RecipeDeclarationForIngredientGrid);

            ctx.ContextMenuItems =
            [
                new NorrorelMenuButton(BestmixToken.MsgBox_RemoveSelectedDeclarationIngredientsTitle, NorrorelImage.Delete, CommandBuilder.Create(() =>
                {
                    if (DialogProvider!.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedDeclarationIngredientsInIngredient, BestmixToken.MsgBox_RemoveSelectedDeclarationIngredientsTitle, MsgBoxButton.OkCancel, MsgBoxImage.Question) == true)
                    {
                        // ToList takes a snapshot of the selection before any row is removed from
                        // DeclarationValues.
                        foreach (var item in ctx.SelectedItems!.ToList())
                            DeclarationValues!.Remove(item);

                        CalculatePercentageSum();
                    }
                }, () => IsRemoveEnabled, Key.Delete), () => true),
            ];

            return ctx;
        }

        /// <summary>
        /// Only switches to overwrite mode; the current rows become the editable starting point of
        /// the override.
        /// </summary>
        public Task OverwriteDeclaration()
        {
            UpdateOverwriteStatus(true);

            return Task.CompletedTask;
        }

        private Task ResetDeclaration()
        {
            DeclarationValues!.Clear();
            // Refills from the ingredient's own rows, not the override, so any stored or edited
            // override rows are dropped from the grid.
            DeclarationValues!.AddRange(NorrorelCloner.Clone(_selectedDeclarationCompositionValue.IngredientDeclarationValues));
            UpdateOverwriteStatus(false);
            CalculatePercentageSum();

            return Task.CompletedTask;
        }

        private void UpdateDeclarationMethodState(bool isEnabled)
        {
            IsDeclarationMethodEnabled = isEnabled;

            // When the picker is disabled, the selection falls back to entry 0 and the filter and
            // total follow it.
            if (!IsDeclarationMethodEnabled)
            {
                SelectedDeclarationMethod = DeclarationMethods.FirstOrDefault();
                SetDeclarationValuesFilter();
                CalculatePercentageSum();
            }
        }

        private void DeclarationIngredientsSelected(object? sender, EntitiesSelectedEventArgs args)
        {
            var selectedIngredients = args.Entities.Cast<ListDeclarationIngredient>();

            // The helper appends rows for the picked ingredients in the selected set directly into
            // DeclarationValues.
            IngredientDeclarationHelper.AddDeclarationValues(selectedIngredients, _selectedDeclarationSet, DeclarationValues!);

            CalculatePercentageSum();
        }

        private Task OnPercentageEdited(RowCellValue arg)
        {
            CalculatePercentageSum();

            return Task.CompletedTask;
        }

        private Task OnSelectedDeclarationIngredientChanged(IngredientDeclarationValue? arg)
        {
            // A null argument, such as a cleared selection, keeps the previous categories.
            if (arg != null)
                Categories = arg.DeclarationIngredient.Categories!.ListObjects.Cast<ListDeclarationCategory>();

            return Task.CompletedTask;
        }

        private void CalculatePercentageSum()
        {
            // Sums only the rows of the selected method, matching the grid filter, then rounds to
            // two decimals. For example, rows of 60 and 39.999 give 99.999, which rounds to
            // 100.00; no rows give 0.
            PercentageSum = DeclarationValues!.Where(x => x.DeclarationMethodId == SelectedDeclarationMethod!.DeclarationMethodId).Select(x => x.Percentage).Sum().Round(2, MidpointRounding.AwayFromZero) ?? 0;
        }

        private void UpdateOverwriteStatus(bool isOverwriteDeclarationSelected)
        {
            // Method state is set first, so the selection and filter are already reset when the
            // flag changes and the grid is rebuilt.
            UpdateDeclarationMethodState(!isOverwriteDeclarationSelected);
            IsOverwriteDeclarationSelected = isOverwriteDeclarationSelected;
            EditDeclarationGridContext = CreateEditDeclarationGridContext(isOverwriteDeclarationSelected);
        }

        public override Task<bool> Confirm()
        {
            // On failed validation Confirm returns false without writing anything back.
            if (!PerformValidation()) return Task.FromResult(false);

            // The override keeps only rows with a non-zero percentage and no method id; leaving
            // overwrite mode stores null, which removes the override.
            _selectedDeclarationCompositionValue.OverwrittenDeclarationValues = IsOverwriteDeclarationSelected
                ? DeclarationValues!.Where(x => x.Percentage.IsNonZeroNumericValue() && x.DeclarationMethodId == null).ToList()
                : null;

            // Recipe composition values also lose their DeclareAsName and
            // CalculationOfPercentageName names.
            if (_selectedDeclarationCompositionValue is RecipeDeclarationCompositionValue recipe)
            {
                recipe.DeclareAsName = null;
                recipe.CalculationOfPercentageName = null;
            }

            // In overwrite mode this is the id of entry 0, because the picker was reset when the
            // mode was entered.
            _selectedDeclarationCompositionValue.DeclarationMethodId = SelectedDeclarationMethod!.DeclarationMethodId;

            return base.Confirm();
        }

        private bool PerformValidation()
        {
            // The checks short-circuit in order, so only the first failing check runs and reports.
            return _viewModelHelper.ValidateDeclarationUnicity(DeclarationValues!) &&
                   _viewModelHelper.ValidateCategoryForAdditiveDeclarationIngredient(DeclarationValues!) &&
                   IsDeclared();
        }

        private bool IsDeclared()
        {
            // An override needs at least one non-zero percentage. Only the rows Confirm keeps
            // count here.
            if (IsOverwriteDeclarationSelected && DeclarationValues!.Where(x => x.Percentage.IsNonZeroNumericValue() && x.DeclarationMethodId == null).IsNullOrEmpty())
            {
                // Reached when every kept row is zero or tied to a method, for example when all
                // rows were removed.
                DialogProvider!.ShowMessageBox(this, BestmixToken.MsgBox_NotPossibleToRemoveAllDeclarationIngredients, BestmixToken.MsgBox_RemoveSelectedDeclarationIngredientsTitle, MsgBoxButton.Ok);

                return false;
            }

            return true;
        }
    }
}
#pragma warning restore CS0436 // Type conflicts with imported type
