/*
 * Shows and saves recipe nutrient cost-constraint rows as a processing page of a wizard. The
 * constructor builds a helper from the shared state. It then creates a view-option form, recipe
 * and nutrient navigation grids, and three data grids that all read the one ProcessingRows
 * collection. On activation, if the shared state flags pending changes, the page reloads the
 * selected recipes and distinct nutrients, refetches the rows through the helper and clears the
 * flag. It then preselects the first navigation entry for the current view. The per-recipe and
 * per-nutrient grids narrow ProcessingRows through filters replaced on each navigation selection,
 * and Save hands a list of the rows back to the helper.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Jaldatia.EquationKeywordParser.Enums;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaCostConstraints
{
    /// <summary>
    /// Takes part in the wizard as both finisher and saver: persisting happens in Save, while
    /// OnFinish does no work and only reports success.
    /// </summary>
    public class RecipeNutrientCostConstraintsProcessingViewModel : WizardPageViewModelBase,
        IWizardFinisher, ICanSave
    {
        #region Fields

        /// <summary>
        /// Read for the pending-changes flag, the recipe configuration and the chosen nutrients.
        /// The flag is also cleared here once rows are reloaded. The same instance is handed to the
        /// helper.
        /// </summary>
        private readonly RecipeChangeNutrientCostConstraintsSharedState _sharedState;
        /// <summary>
        /// Read only while building the per-nutrient grid, to decide whether the version and status
        /// columns are added.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Loads the rows and saves the edited rows. It is built in the constructor from the same
        /// shared state as _sharedState, so both see the same selection.
        /// </summary>
        private readonly BatchProcessingRecipeNutrientCostConstraintsHelper _batchProcessingRecipeNutrientCostConstraintsHelper;

        #endregion

        #region ViewModelFunction Properties

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

        /// <summary>
        /// Holds the Name of the chosen view option. The ordinal check means only an identical
        /// string skips the change notification.
        /// </summary>
        private string viewOptionName;

        public string ViewOptionName
        {
            get
            {
                return viewOptionName;
            }
            set
            {
                if (string.Equals(viewOptionName, value, StringComparison.Ordinal)) { return; }

                viewOptionName = value;

                OnPropertyChanged(nameof(ViewOptionName));
            }
        }

        private bool viewPerRecipe;

        /// <summary>
        /// This flag and the two below are always recomputed together from ViewOptionName, in
        /// CreateViewOptionsContext and ViewChanged, so they never disagree with it.
        /// </summary>
        public bool ViewPerRecipe
        {
            get
            {
                return viewPerRecipe;
            }
            set
            {
                if (viewPerRecipe == value) { return; }

                viewPerRecipe = value;

                OnPropertyChanged(nameof(ViewPerRecipe));
            }
        }

        private bool viewPerNutrient;

        public bool ViewPerNutrient
        {
            get
            {
                return viewPerNutrient;
            }
            set
            {
                if (viewPerNutrient == value) { return; }

                viewPerNutrient = value;

                OnPropertyChanged(nameof(ViewPerNutrient));
            }
        }

        private bool viewPerRecipeAndNutrient;

        public bool ViewPerRecipeAndNutrient
        {
            get
            {
                return viewPerRecipeAndNutrient;
            }
            set
            {
                if (viewPerRecipeAndNutrient == value) { return; }

                viewPerRecipeAndNutrient = value;

                OnPropertyChanged(nameof(ViewPerRecipeAndNutrient));
            }
        }

        /// <summary>
        /// Form holding the single "view per" lookup. It is built once in the constructor and bound
        /// to ViewOptionName.
        /// </summary>
        private NorrorelFormContext2<RecipeNutrientCostConstraintsProcessingViewModel> viewOptionsContext;

        public NorrorelFormContext2<RecipeNutrientCostConstraintsProcessingViewModel> ViewOptionsContext
        {
            get
            {
                return viewOptionsContext;
            }
            set
            {
                if (Equals(viewOptionsContext, value)) { return; }

                viewOptionsContext = value;

                OnPropertyChanged(nameof(ViewOptionsContext));
            }
        }

        /// <summary>
        /// User setting for the recipe navigation grid, fetched or created once in the constructor.
        /// </summary>
        private IControlUserSetting recipeNavigationGridUserSetting;

        public IControlUserSetting RecipeNavigationGridUserSetting
        {
            get
            {
                return recipeNavigationGridUserSetting;
            }
            set
            {
                if (Equals(recipeNavigationGridUserSetting, value)) { return; }

                recipeNavigationGridUserSetting = value;

                OnPropertyChanged(nameof(RecipeNavigationGridUserSetting));
            }
        }

        /// <summary>
        /// Lists SelectedNutrients through a delegate that reads the property when called, so it
        /// shows whichever list the property holds at that moment.
        /// </summary>
        private NorrorelGridContext<ListNutrient> nutrientNavigationGridContext;

        public NorrorelGridContext<ListNutrient> NutrientNavigationGridContext
        {
            get
            {
                return nutrientNavigationGridContext;
            }
            set
            {
                if (Equals(nutrientNavigationGridContext, value)) { return; }

                nutrientNavigationGridContext = value;

                OnPropertyChanged(nameof(NutrientNavigationGridContext));
            }
        }

        /// <summary>
        /// Filled on activation with pending changes, holding each nutrient once by Id. Selecting
        /// an entry in it drives ViewPerNutrientFilter.
        /// </summary>
        private List<ListNutrient> selectedNutrients;

        public List<ListNutrient> SelectedNutrients
        {
            get
            {
                return selectedNutrients;
            }
            set
            {
                if (Equals(selectedNutrients, value)) { return; }

                selectedNutrients = value;

                OnPropertyChanged(nameof(SelectedNutrients));
            }
        }

        private NorrorelGridContext<ListRecipe> recipeNavigationGridContext;

        public NorrorelGridContext<ListRecipe> RecipeNavigationGridContext
        {
            get
            {
                return recipeNavigationGridContext;
            }
            set
            {
                if (Equals(recipeNavigationGridContext, value)) { return; }

                recipeNavigationGridContext = value;

                OnPropertyChanged(nameof(RecipeNavigationGridContext));
            }
        }

        /// <summary>
        /// Starts as an empty list, so PreSelectFirstRecipeInNavigation gets null from
        /// FirstOrDefault and falls back to an empty filter until recipes are loaded.
        /// </summary>
        private List<ListRecipe> selectedRecipes = new List<ListRecipe>();

        public List<ListRecipe> SelectedRecipes
        {
            get
            {
                return selectedRecipes;
            }
            set
            {
                if (Equals(selectedRecipes, value)) { return; }

                selectedRecipes = value;

                OnPropertyChanged(nameof(SelectedRecipes));
            }
        }

        private NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> viewPerRecipeGridContext;

        public NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> ViewPerRecipeGridContext
        {
            get
            {
                return viewPerRecipeGridContext;
            }
            set
            {
                if (Equals(viewPerRecipeGridContext, value)) { return; }

                viewPerRecipeGridContext = value;

                OnPropertyChanged(nameof(ViewPerRecipeGridContext));
            }
        }

        /// <summary>
        /// Replaced with a new instance on each recipe selection rather than changed in place. The
        /// per-recipe grid reads it through its DynamicFixedFilter delegate. It matches rows by
        /// RecipeId, or is an empty filter when no recipe is selected.
        /// </summary>
        private NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>? viewPerRecipeFilter;

        public NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>? ViewPerRecipeFilter
        {
            get
            {
                return viewPerRecipeFilter;
            }
            set
            {
                if (Equals(viewPerRecipeFilter, value)) { return; }

                viewPerRecipeFilter = value;

                OnPropertyChanged(nameof(ViewPerRecipeFilter));
            }
        }


        private NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> viewPerNutrientGridContext;

        public NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> ViewPerNutrientGridContext
        {
            get
            {
                return viewPerNutrientGridContext;
            }
            set
            {
                if (Equals(viewPerNutrientGridContext, value))
                { return; }

                viewPerNutrientGridContext = value;

                OnPropertyChanged(nameof(ViewPerNutrientGridContext));
            }
        }

        /// <summary>
        /// Counterpart of ViewPerRecipeFilter for the per-nutrient grid, matching rows by
        /// NutrientId.
        /// </summary>
        private NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>? viewPerNutrientFilter;

        public NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>? ViewPerNutrientFilter
        {
            get
            {
                return viewPerNutrientFilter;
            }
            set
            {
                if (Equals(viewPerNutrientFilter, value)) { return; }

                viewPerNutrientFilter = value;

                OnPropertyChanged(nameof(ViewPerNutrientFilter));
            }
        }

        /// <summary>
        /// Grid that lists every row with both recipe and nutrient columns. No fixed filter is set
        /// on it.
        /// </summary>
        private NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> viewPerRecipeAndNutrientGridContext;

        public NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> ViewPerRecipeAndNutrientGridContext
        {
            get
            {
                return viewPerRecipeAndNutrientGridContext;
            }
            set
            {
                if (Equals(viewPerRecipeAndNutrientGridContext, value)) { return; }

                viewPerRecipeAndNutrientGridContext = value;

                OnPropertyChanged(nameof(ViewPerRecipeAndNutrientGridContext));
            }
        }


        /// <summary>
        /// The one row collection read by all three data grids. GetBatchProcessingRows clears and
        /// refills it in place, so the instance the grids were given stays the same.
        /// </summary>
        private NorrorelObservableCollection<BatchProcessingRecipeNutrientCostConstraintRow> processingRows = new NorrorelObservableCollection<BatchProcessingRecipeNutrientCostConstraintRow>();
        public NorrorelObservableCollection<BatchProcessingRecipeNutrientCostConstraintRow> ProcessingRows
        {
            get
            {
                return processingRows;
            }
            set
            {
                if (Equals(processingRows, value)) { return; }

                processingRows = value;

                OnPropertyChanged(nameof(ProcessingRows));
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// The helper is created first and the grids last. The grids reach the selections and rows
        /// only through delegates, so they can be built before any data exists.
        /// UserSettingsService, ClientContext and SharedBusinessServices are used here without
        /// being declared in this class.
        /// </summary>
        public RecipeNutrientCostConstraintsProcessingViewModel(RecipeChangeNutrientCostConstraintsSharedState sharedState)
        {
            _batchProcessingRecipeNutrientCostConstraintsHelper = new BatchProcessingRecipeNutrientCostConstraintsHelper(SharedBusinessServices, sharedState);

            _sharedState = sharedState;

            _applicationSettings = new ApplicationSettings(ClientContext);

            // The key is built from the Recipe domain type name passed as both arguments.
            RecipeNavigationGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name, BestmixDomainType.Recipe.Name));


            // Sets the default view before the grids exist. PreSelectFirstNavigationItem is not
            // called here, so nothing is preselected until activation.
            CreateViewOptionsContext();

            CreateRecipeNavigationGridContext();

            CreateNutrientNavigationGridContext();

            CreateDataGridContexts();
        }

        #endregion

        #region ViewModelFunctions

        /// <summary>
        /// Reloads only when the shared state says something changed, so returning to the page
        /// without changes keeps the loaded rows and any edits made in the grids. The first-item
        /// preselection runs on every activation, so the navigation selection is reset each time.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (_sharedState.HasPendingChanges)
            {
                SelectedRecipes = _sharedState.Configuration.GetEntities<ListRecipe>(ConfigurationObjectIndex.Main);

                // Keeps one entry per nutrient Id. For example, if the shared selection holds
                // nutrient 7 twice and nutrient 9 once, the navigation lists 7 and 9.
                SelectedNutrients = _sharedState.SelectedNutrients.Select(r => r.Nutrient).DistinctBy(r => r.Id).ToList();

                await GetBatchProcessingRows();

                // Cleared only after the rows are loaded. If fetching throws, the flag stays set
                // and the next activation tries again.
                _sharedState.HasPendingChanges = false;
            }

            PreSelectFirstNavigationItem();
        }

        /// <summary>
        /// Empties the rows before awaiting the helper, so the grids show no rows while the fetch
        /// runs. The results are then added in one AddRange call.
        /// </summary>
        private async Task GetBatchProcessingRows()
        {
            ProcessingRows.Clear();

            List<BatchProcessingRecipeNutrientCostConstraintRow> batchProcessingRows = await _batchProcessingRecipeNutrientCostConstraintsHelper.GetRecipeCostConstraintRows();

            ProcessingRows.AddRange(batchProcessingRows);
        }

        /// <summary>
        /// The default view is per-nutrient, so after this ViewPerNutrient is true and the other
        /// two flags are false.
        /// </summary>
        private void CreateViewOptionsContext()
        {
            ViewOptionName = BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients.Name;
            ViewPerRecipe = ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipe.Name;
            ViewPerNutrient = ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients.Name;
            ViewPerRecipeAndNutrient = ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipeAndNutrients.Name;

            var viewOptionsContext = new NorrorelFormContext2<RecipeNutrientCostConstraintsProcessingViewModel>(this);
            // ViewChanged is passed as the callback for a new choice in the lookup. The options
            // come from BatchProcessingRecipeNutrientConstraintViewOptions.GetAll().
            viewOptionsContext
                .AddFieldEnumLookup(BestmixToken.UILabel_ViewPer, x => x.ViewOptionName,
                    BatchProcessingRecipeNutrientConstraintViewOptions.GetAll(),
                    ViewChanged,
                    DisplayWidth.Eight,
                    false
                    );
            viewOptionsContext.LabelWidth = 100;
            ViewOptionsContext = viewOptionsContext;
        }

        /// <summary>
        /// Called by the view-option lookup. It stores the chosen name, recomputes the three flags
        /// from it and preselects the first navigation entry of the new view. It completes
        /// synchronously.
        /// </summary>
        private Task ViewChanged(string viewOptionName)
        {
            ViewOptionName = viewOptionName;

            ViewPerRecipe = ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipe.Name;
            ViewPerNutrient = ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients.Name;
            ViewPerRecipeAndNutrient = ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipeAndNutrients.Name;

            PreSelectFirstNavigationItem();

            return Task.CompletedTask;
        }

        /// <summary>
        /// The recipe navigation lists SelectedRecipes through a delegate. Each selection change
        /// builds a new RecipeId filter, and assigning that filter raises the property change for
        /// the per-recipe grid.
        /// </summary>
        private void CreateRecipeNavigationGridContext()
        {
            RecipeNavigationGridContext = CommonGridContexts.CreateEntityNavigationGridContext(() => SelectedRecipes);

            RecipeNavigationGridContext.SelectedItemChanged = (recipe) =>
            {
                ViewPerRecipeFilter = new NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>(x => x.RecipeId, recipe.Id);

                return Task.CompletedTask;
            };
        }

        

        /// <summary>
        /// Same pattern as the recipe navigation, keyed on the nutrient Id and feeding
        /// ViewPerNutrientFilter.
        /// </summary>
        private void CreateNutrientNavigationGridContext()
        {
            NutrientNavigationGridContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => SelectedNutrients);

            NutrientNavigationGridContext.SelectedItemChanged = (nutrient) =>
            {
                ViewPerNutrientFilter = new NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>(x => x.NutrientId, nutrient.Id);

                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// Compares ViewOptionName with the member identifiers of the view options. The
        /// recipe-and-nutrient view has no case, so switching to it leaves both navigation
        /// selections and filters as they were.
        /// </summary>
        private void PreSelectFirstNavigationItem()
        {
            switch (ViewOptionName)
            {
                case nameof(BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipe):
                    PreSelectFirstRecipeInNavigation();
                    break;

                case nameof(BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients):
                    PreSelectFirstNutrientInNavigation();
                    break;
            }
        }

        private void PreSelectFirstRecipeInNavigation()
        {
            // FirstOrDefault returns null on an empty list, and then the filter below is built
            // with no condition.
            ListRecipe? firstRecipe = SelectedRecipes.FirstOrDefault();

            // The chained assignment sets SelectedItem and CurrentItem to the same recipe. The
            // filter is then assigned directly on the next line instead of through the
            // SelectedItemChanged handler.
            RecipeNavigationGridContext.CurrentItem = RecipeNavigationGridContext.SelectedItem = firstRecipe;

            ViewPerRecipeFilter = firstRecipe is null ? new NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>() : new NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>(x => x.RecipeId, firstRecipe.Id);
        }

        private void PreSelectFirstNutrientInNavigation()
        {
            // Same as the recipe preselection, using the first nutrient and the NutrientId filter.
            ListNutrient? firstNutrient = SelectedNutrients.FirstOrDefault();

            NutrientNavigationGridContext.CurrentItem = NutrientNavigationGridContext.SelectedItem = firstNutrient;

            ViewPerNutrientFilter = firstNutrient is null ? new NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>() : new NorrorelFilter<BatchProcessingRecipeNutrientCostConstraintRow>(x => x.NutrientId, firstNutrient.Id);
        }

        /// <summary>
        /// Reads the price decimals once, for all three grids. A missing setting gives 2. A stored
        /// JSON value such as 4 gives 4 decimals on the two max-cost columns, while the other
        /// numeric columns take each row's NumberOfDecimals.
        /// </summary>
        private void CreateDataGridContexts()
        {
            string? priceValuesDecimalsValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);

            int priceValuesDecimals = priceValuesDecimalsValue == null ?
                                                               2 :
                                                               priceValuesDecimalsValue.FromJson<int>();

            CreateViewPerNutrientGridContext(priceValuesDecimals);

            CreateViewPerRecipeGridContext(priceValuesDecimals);

            CreateViewPerRecipeAndNutrientGridContext(priceValuesDecimals);
        }

        /// <summary>
        /// Rows here are filtered to one nutrient, so the identifying columns describe the recipe
        /// of each row. The version and status columns depend on application settings, and status
        /// and extended description start hidden.
        /// </summary>
        private void CreateViewPerNutrientGridContext(int priceValuesDecimals)
        {
            NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> ctx = new();

            // Two untitled bands that cannot be moved: the first holds the identifying and
            // nutrient-constraint columns, the second the cost-constraint columns.
            NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
            NorrorelGridBand constraintBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

            ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            {
                emptyBand,
                constraintBand
            };

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeCostConstraintResult.DisplayValue);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionOrNoDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.Site.DescriptionOrNoDescription);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.Customer.DescriptionOrNoDescription);

            if (_applicationSettings.UseRecipeVersions)
            {
                ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
            }

            if (_applicationSettings.UseRecipeStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Recipe.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }

            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);

            // Must run before the cost fields are added. Run later, it would also move the cost
            // columns out of constraintBand into emptyBand.
            ctx.GridFields.ForEach(x => x.Band = emptyBand);

            AddNutrientConstraintFields(ctx, emptyBand);

            AddCostConstraintFields(ctx, constraintBand, priceValuesDecimals);

            // A delegate rather than a value, so each evaluation picks up the filter last assigned
            // by navigation or preselection.
            ctx.DynamicFixedFilter = () => ViewPerNutrientFilter;

            ctx.DynamicItems = () => ProcessingRows;

            ViewPerNutrientGridContext = ctx;
        }

        /// <summary>
        /// Rows here are filtered to one recipe, so the identifying columns describe the nutrient
        /// of each row. The band layout matches the per-nutrient grid.
        /// </summary>
        private void CreateViewPerRecipeGridContext(int priceValuesDecimals)
        {
            NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> ctx = new();

            NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
            NorrorelGridBand constraintBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

            ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            {
                emptyBand,
                constraintBand
            };

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeCostConstraintResult.DisplayValue);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);

            ctx.GridFields.ForEach(x => x.Band = emptyBand);

            AddNutrientConstraintFields(ctx, emptyBand);

            AddCostConstraintFields(ctx, constraintBand, priceValuesDecimals);

            ctx.DynamicFixedFilter = () => ViewPerRecipeFilter;

            ctx.DynamicItems = () => ProcessingRows;

            ViewPerRecipeGridContext = ctx;
        }

        /// <summary>
        /// Shows all rows at once, so a RecipeInformation column is added ahead of the nutrient
        /// columns to tell rows of different recipes apart.
        /// </summary>
        private void CreateViewPerRecipeAndNutrientGridContext(int priceValuesDecimals)
        {
            NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> ctx = new();

            NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
            NorrorelGridBand constraintBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

            ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            {
                emptyBand,
                constraintBand
            };

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeCostConstraintResult.DisplayValue);
            ctx.AddFieldLabel(BestmixToken.Field_Recipe, x => x.RecipeInformation);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);

            ctx.GridFields.ForEach(x => x.Band = emptyBand);

            AddNutrientConstraintFields(ctx, emptyBand);

            AddCostConstraintFields(ctx, constraintBand, priceValuesDecimals);

            ctx.DynamicItems = () => ProcessingRows;

            ViewPerRecipeAndNutrientGridContext = ctx;
        }

        /// <summary>
        /// Adds minimum, maximum, lower-limit and upper-limit columns from the row's nutrient
        /// constraint, each formatted with the row's own NumberOfDecimals. The boolean passed is
        /// false here, where every cost column passes true.
        /// </summary>
        private void AddNutrientConstraintFields(NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> ctx, NorrorelGridBand emptyBand)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.NutrientConstraint.VisualMinimum, false, x => x.NumberOfDecimals)
               .WithBand(emptyBand);

            ctx.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.NutrientConstraint.VisualMaximum, false, x => x.NumberOfDecimals)
               .WithBand(emptyBand);

            ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.NutrientConstraint.VisualLowerLimit, false, x => x.NumberOfDecimals)
               .WithBand(emptyBand);

            ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.NutrientConstraint.VisualUpperLimit, false, x => x.NumberOfDecimals)
               .WithBand(emptyBand);
        }

        /// <summary>
        /// Every caller passes its constraintBand as the parameter named emptyBand, so these five
        /// columns land in the second band. The deviation columns use the row's decimals, and the
        /// two max-cost columns use the price decimals.
        /// </summary>
        private void AddCostConstraintFields(NorrorelGridContext<BatchProcessingRecipeNutrientCostConstraintRow> ctx, NorrorelGridBand emptyBand, int priceValuesDecimals)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_DeviationMinimum, x => x.VisualDeviationMinimum, true, x => x.NumberOfDecimals)
               .WithBand(emptyBand);

            ctx.AddFieldNumeric(BestmixToken.Field_DeviationMaximum, x => x.VisualDeviationMaximum, true, x => x.NumberOfDecimals)
               .WithBand(emptyBand);

            ctx.AddFieldNumeric(BestmixToken.Field_MaxCostForMin, x => x.VisualMaximalCostMinimum, true, priceValuesDecimals)
               .WithBand(emptyBand);

            ctx.AddFieldNumeric(BestmixToken.Field_MaxCostForMax, x => x.VisualMaximalCostMaximum, true, priceValuesDecimals)
               .WithBand(emptyBand);

            // The Use column is keyed by FormulaCompositionGridFieldKey.Use rather than by a
            // translate token like the other columns.
            ctx.AddFieldCheckBox(FormulaCompositionGridFieldKey.Use, x => x.Use, true)
               .WithBand(emptyBand);
        }

        #endregion

        #region Save

        /// <summary>
        /// Hands the helper a list built from the current rows, including edits made in any of the
        /// three grids, and returns its result unchanged.
        /// </summary>
        public async Task<bool> Save()
        {
            bool somethingSaved = await _batchProcessingRecipeNutrientCostConstraintsHelper.SaveChanges(ProcessingRows.ToList());

            return somethingSaved;
        }

        #endregion

        #region IWizardFinisher

        /// <summary>
        /// Always true, so saving is never blocked by this page.
        /// </summary>
        public bool CanSave => true;

        /// <summary>
        /// Does no work and always reports success; saving happens in Save.
        /// </summary>
        public Task<bool> OnFinish()
        {
            return Task.FromResult(true);
        }

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;

        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;

        /// <summary>
        /// Always false.
        /// </summary>
        public bool FinishFast => false;

        #endregion
    }
}
