/*
 * Backs a wizard page that edits the material constraints of many recipes at once. It can show the
 * same change-composition rows in three layouts: per recipe, per material, or per recipe and
 * material. BaseProcessingRows is the source list. The per-material and per-recipe-and-material
 * lists are built from it row by row, and an edit in any one list is copied into the other two by
 * matching RecipeId and MaterialTypedId. ViewChanged rebuilds the navigation grid and the
 * processing grid for the chosen layout, and OnActivated recalculates the rows first whenever the
 * shared state reports pending changes. Constraint-type and Use edits go through a shared function
 * whose returned rows overwrite the base rows before being copied onward.
 */
using System.Linq.Expressions;
using System.Linq;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Newtonsoft.Json.Linq;
using Bestmix.Domain.SharedFunctions;
using System;
using Bestmix.Domain.Dtos.Multiblend;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend
{
    /// <summary>
    /// Subclasses supply the material navigation grid and the row calculation, and may override the
    /// Set All and cell-edit callbacks, which do nothing here. Finishing and saving both report
    /// success without doing further work unless Save is overridden.
    /// </summary>
    public abstract class MultiblendChangeCompositionProcessingViewModel :
        WizardPageViewModelBase,
        IWizardFinisher, ICanSave
    {
        /// <summary>
        /// Wizard state shared with the other pages. It supplies Configuration and the
        /// HasPendingChanges flag, and it receives the FormulaTranslatedEnumHelper built in
        /// GetTranslatedMaterialConstraintTypes.
        /// </summary>
        protected readonly RecipeChangeCompositionSharedState _sharedState;
        /// <summary>
        /// Handed to the shared function as its pass-through object whenever a constraint or Use
        /// edit is sent.
        /// </summary>
        protected readonly RecipeMultiblendSharedState _multiblendSharedState;
        /// <summary>
        /// Translated constraint types offered in the grids. They are loaded only once, on the
        /// first SetProcessingGridContext call, and kept for every later rebuild.
        /// </summary>
        private List<BestmixFormulaMaterialConstraintType> _constraintTypes;
        private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> _materialNavigationContext;
        /// <summary>
        /// Number of decimals used to display composition values, read once in the constructor and
        /// defaulting to 4.
        /// </summary>
        private readonly int _compositionDecimals;
        protected readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Refreshed from application settings each time the constraint types are loaded; null
        /// means no reference external constraint is configured.
        /// </summary>
        private int? _referenceExternalConstraintId;
        private NorrorelGridContext<ListRecipe> _recipeNavigationContext;
        /// <summary>
        /// Columns the processing grids allow editing; rebuilt from GetEditableGridColumns on every
        /// processing grid build.
        /// </summary>
        protected HashSet<FormulaCompositionGridFieldKey> EditableGridColumnKeys;
        /// <summary>
        /// False until the first view build has run; while false, the navigation grid reloads its
        /// data and OnActivated recalculates the rows.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Maps each recipe Id to the HasPushPullData flag of its recipe. It is rebuilt from
        /// BaseProcessingRows on every navigation grid build and passed to each processing grid the
        /// helper creates.
        /// </summary>
        private readonly Dictionary<int, bool> _hasPushPullDataForRecipeDict = new Dictionary<int, bool>();

        public abstract INorrorelGridContext CreateMaterialNavigationGridContext();
        public abstract Task ExecuteCalculateBatchProcessingRows();

        private List<BestmixFormulaMaterialConstraintType> ConstraintTypes
        {
            get { return _constraintTypes; }
            set
            {
                if (Equals(_constraintTypes, value)) return;

                _constraintTypes = value;

                this.OnPropertyChanged(x => x.ConstraintTypes);
            }
        }

        public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> MaterialNavigationContext
        {
            get { return _materialNavigationContext; }
            set
            {
                if (Equals(_materialNavigationContext, value)) return;

                _materialNavigationContext = value;

                this.OnPropertyChanged(x => x.MaterialNavigationContext);
            }
        }

        /// <summary>
        /// Enables the Set All menu command only when rows are selected and the selected column is
        /// editable, is not the constraint Type column and is not the take-over amount column; for
        /// example, selecting rows while the Type column is active leaves the command disabled.
        /// </summary>
        private bool CanSetAllChangeCompositionProcessing
        {
            get
            {
                return ProcessingGridContext?.SelectedItems != null
                       && ProcessingGridContext.SelectedColumn != null
                       && ProcessingGridContext.SelectedColumn.IsEditable
                       && ProcessingGridContext.SelectedColumn.Key != FormulaCompositionGridFieldKey.Type
                       && ProcessingGridContext.SelectedColumn.HeaderTokenName != "UILabel_TakeOverAmount";
            }
        }

        private bool _showEditMaterialConstrainsColumns;

        /// <summary>
        /// Fixed by the constructor argument and forwarded to the helper when each processing grid
        /// is created.
        /// </summary>
        private bool ShowEditMaterialConstrainsColumns
        {
            get { return _showEditMaterialConstrainsColumns; }
            set
            {
                if (_showEditMaterialConstrainsColumns == value) return;
                _showEditMaterialConstrainsColumns = value;
                this.OnPropertyChanged(x => x.ShowEditMaterialConstrainsColumns);
            }
        }

        private bool _showTakeOverAmountColumn;

        /// <summary>
        /// Fixed by the constructor argument; decides whether the helper adds the take-over amount
        /// column.
        /// </summary>
        private bool ShowTakeOverAmountColumn
        {
            get { return _showTakeOverAmountColumn; }
            set
            {
                if (_showTakeOverAmountColumn == value) return;
                _showTakeOverAmountColumn = value;
                this.OnPropertyChanged(x => x.ShowTakeOverAmountColumn);
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Processing;


        private bool _constraintChanged;

        /// <summary>
        /// Set to true by a constraint-type or Use edit; nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool ConstraintChanged
        {
            get { return _constraintChanged; }
            protected set
            {
                if (_constraintChanged == value) return;
                _constraintChanged = value;
                this.OnPropertyChanged(x => x.ConstraintChanged);
            }
        }

        private ChangeCompositionBatchProcessingHelper _changeCompositionBatchProcessingHelper;

        public ChangeCompositionBatchProcessingHelper ChangeCompositionBatchProcessingHelper
        {
            get { return _changeCompositionBatchProcessingHelper; }
            set
            {
                if (Equals(_changeCompositionBatchProcessingHelper, value)) return;
                _changeCompositionBatchProcessingHelper = value;
                this.OnPropertyChanged(x => x.ChangeCompositionBatchProcessingHelper);
            }
        }

       private NorrorelFilter<BatchProcessingChangeCompositionPerRecipeRow> _recipeFilter;

       /// <summary>
       /// Set by the recipe navigation grid's selection handler. The per-recipe processing grid
       /// reads it lazily as its fixed filter, so a new selection narrows that grid to one recipe.
       /// </summary>
       public NorrorelFilter<BatchProcessingChangeCompositionPerRecipeRow> RecipeFilter
       {
           get { return _recipeFilter; }
           set
           {
               if (Equals(_recipeFilter, value)) return;
               _recipeFilter = value;
               this.OnPropertyChanged(x => x.RecipeFilter);
           }
       }

       private NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow> _materialFilter;

       /// <summary>
       /// Read lazily by the per-material processing grid as its fixed filter; this class only
       /// reads it and never assigns it.
       /// </summary>
       public NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow> MaterialFilter
       {
           get { return _materialFilter; }
           set
           {
               if (Equals(_materialFilter, value)) return;
               _materialFilter = value;
               this.OnPropertyChanged(x => x.MaterialFilter);
           }
       }

       private List<BatchProcessingChangeCompositionPerMaterialRow> _materialProcessingRows = new List<BatchProcessingChangeCompositionPerMaterialRow>();

       /// <summary>
       /// One entry per base row, built by CalculateMaterialProcessingRows. It is cleared only when
       /// a refresh is requested, so edits made in the per-material view survive a switch to
       /// another view.
       /// </summary>
       public List<BatchProcessingChangeCompositionPerMaterialRow> MaterialProcessingRows
       {
           get { return _materialProcessingRows; }
           set
           {
               if (Equals(_materialProcessingRows, value)) return;
               _materialProcessingRows = value;
               this.OnPropertyChanged(x => x.MaterialProcessingRows);
           }
       }

        private List<BatchProcessingChangeCompositionPerRecipeAndMaterialRow> _recipeAndMaterialProcessingRows = new List<BatchProcessingChangeCompositionPerRecipeAndMaterialRow>();
       /// <summary>
       /// One entry per base row, cleared and rebuilt from the base rows on every processing grid
       /// build. Edits survive only because they are also copied into the base rows.
       /// </summary>
       public List<BatchProcessingChangeCompositionPerRecipeAndMaterialRow> RecipeAndMaterialProcessingRows
       {
           get { return _recipeAndMaterialProcessingRows; }
           set
           {
               if (Equals(_recipeAndMaterialProcessingRows, value)) return;
               _recipeAndMaterialProcessingRows = value;
               this.OnPropertyChanged(x => x.RecipeAndMaterialProcessingRows);
           }
       }

       private List<ListRecipe> _recipes;

       /// <summary>
       /// Loaded lazily from Configuration by the recipe navigation grid and set back to null on a
       /// refresh so that it is loaded again.
       /// </summary>
       public List<ListRecipe> Recipes
       {
           get { return _recipes; }
           set
           {
               if (Equals(_recipes, value)) return;
               _recipes = value;
               this.OnPropertyChanged(x => x.Recipes);
           }
       }

        private NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> _materials;

        /// <summary>
        /// Set back to null on a navigation refresh; this class never fills it.
        /// </summary>
        public NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> Materials
        {
            get { return _materials; }
            set
            {
                if (Equals(_materials, value)) return;
                _materials = value;
                this.OnPropertyChanged(x => x.Materials);
            }
        }

        private INorrorelGridContext _processingGridContext;
        /// <summary>
        /// Besides its own notification, the setter also announces
        /// CanSetAllChangeCompositionProcessing, because that value depends on this grid's
        /// selection and columns.
        /// </summary>
        public INorrorelGridContext ProcessingGridContext
        {
            get { return _processingGridContext; }
            set
            {
                if (Equals(_processingGridContext, value)) return;
                _processingGridContext = value;
                this.OnPropertyChanged(x => x.CanSetAllChangeCompositionProcessing);
                this.OnPropertyChanged(x => x.ProcessingGridContext);
            }
        }

        private NorrorelUserSettingKey _processingUserSettingKey;
        public NorrorelUserSettingKey ProcessingUserSettingKey
        {
            get { return _processingUserSettingKey; }
            set
            {
                if (Equals(_processingUserSettingKey, value)) return;
                _processingUserSettingKey = value;
                this.OnPropertyChanged(x => x.ProcessingUserSettingKey);
            }
        }

        private List<NorrorelDomainType> _optionViewDomainTypes;

        public List<NorrorelDomainType> OptionViewDomainTypes
        {
            get { return _optionViewDomainTypes; }
            set
            {
                if (Equals(_optionViewDomainTypes, value)) return;
                _optionViewDomainTypes = value;
                this.OnPropertyChanged(x => x.OptionViewDomainTypes);
            }
        }

        private INorrorelFormContext _optionViewContext;
        public INorrorelFormContext OptionViewContext
        {
            get { return _optionViewContext; }
            set
            {
                if (Equals(_optionViewContext, value)) return;
                _optionViewContext = value;
                this.OnPropertyChanged(x => x.OptionViewContext);
            }
        }

        /// <summary>
        /// Null when no shared state was supplied.
        /// </summary>
        public Configuration Configuration => _sharedState?.Configuration;

        private string _viewOptionName;

        /// <summary>
        /// Bound to the "view per" lookups. Compared with the view option names to choose which
        /// grids to build, so any name other than the three view options makes the grid builders
        /// throw.
        /// </summary>
        public string ViewOptionName
        {
            get { return _viewOptionName; }
            set
            {
                if (string.Equals(_viewOptionName, value, StringComparison.Ordinal)) return;
                _viewOptionName = value;
                this.OnPropertyChanged(x => x.ViewOptionName);
            }
        }

        private List<BatchProcessingChangeCompositionPerRecipeRow> _baseProcessingRows;

        /// <summary>
        /// Per-recipe rows that every other list is derived from. They must be set before any
        /// ViewChanged call, because the navigation build enumerates them without a null check.
        /// </summary>
        public List<BatchProcessingChangeCompositionPerRecipeRow> BaseProcessingRows
        {
            get { return _baseProcessingRows; }
            set
            {
                if (Equals(_baseProcessingRows, value)) return;
                _baseProcessingRows = value;
                this.OnPropertyChanged(x => x.BaseProcessingRows);
            }
        }

        private INorrorelFormContext _customFieldViewContext;
        public INorrorelFormContext CustomFieldViewContext
        {
            get { return _customFieldViewContext; }
            set
            {
                if (Equals(_customFieldViewContext, value)) return;
                _customFieldViewContext = value;
                this.OnPropertyChanged(x => x.CustomFieldViewContext);
            }
        }

        private INorrorelGridContext _navigationGridContext;
        public INorrorelGridContext NavigationGridContext
        {
            get { return _navigationGridContext; }
            set
            {
                if (Equals(_navigationGridContext, value)) return;
                _navigationGridContext = value;
                this.OnPropertyChanged(x => x.NavigationGridContext);
            }
        }

        private IControlUserSetting _processingUserSetting;
        public IControlUserSetting ProcessingUserSetting
        {
            get { return _processingUserSetting; }
            set
            {
                if (Equals(_processingUserSetting, value)) return;
                _processingUserSetting = value;
                this.OnPropertyChanged(x => x.ProcessingUserSetting);
            }
        }

        private bool _hasNavigationGrid = true;
        /// <summary>
        /// True for the per-recipe and per-material views, and false for the
        /// per-recipe-and-material view, which has no navigation grid.
        /// </summary>
        public bool HasNavigationGrid
        {
            get { return _hasNavigationGrid; }
            set
            {
                if (_hasNavigationGrid == value) return;
                _hasNavigationGrid = value;
                this.OnPropertyChanged(x => x.HasNavigationGrid);
            }
        }

        /// <summary>
        /// The decimals setting is stored as JSON. An absent value gives 4 decimals, while a stored
        /// value such as 2 is deserialized and used as it is.
        /// </summary>
        public MultiblendChangeCompositionProcessingViewModel(RecipeChangeCompositionSharedState sharedState,
            RecipeMultiblendSharedState multiblendSharedState,
            NorrorelUserSettingKey processingUserSettingKey,
            bool showEditMaterialConstrainsColumns = false,
            bool showTakeOverAmountColumn = false)
        {
            _sharedState = sharedState;
            _multiblendSharedState = multiblendSharedState;
            ProcessingUserSettingKey = processingUserSettingKey;
            // The helper builds all three processing grids and is given the application services
            // at construction.
            ChangeCompositionBatchProcessingHelper = new ChangeCompositionBatchProcessingHelper(ApplicationServices);
            ShowEditMaterialConstrainsColumns = showEditMaterialConstrainsColumns;
            ShowTakeOverAmountColumn = showTakeOverAmountColumn;
            var jsonDecimals = this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            _compositionDecimals = jsonDecimals == null
                ? 4
                : jsonDecimals.FromJson<int>();
            _applicationSettings = new ApplicationSettings(this.ClientContext);
        }

        /// <summary>
        /// Runs from the Set All menu button. recipeProcessingContext is true when the button comes
        /// from the per-recipe or per-recipe-and-material grid and false when it comes from the
        /// per-material grid. The base version does nothing.
        /// </summary>
        public virtual Task SetAllFormulaMaterialValues(bool recipeProcessingContext)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Passed to the helper as the cell-value callback for every processing grid; the base
        /// version does nothing.
        /// </summary>
        public virtual Task SetFormulaMaterialValueTask(string fieldName, List<RowCellValue> listRowCellArg)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds Use, Min, Max, LowerLimit and UpperLimit to the given set, or to a new set if none
        /// is given. An override can pass its own set to extend it, and keys already present are
        /// ignored because the collection is a HashSet.
        /// </summary>
        protected virtual HashSet<FormulaCompositionGridFieldKey> GetEditableGridColumns(HashSet<FormulaCompositionGridFieldKey> columns = null)
        {
            if(columns == null)
                columns = new HashSet<FormulaCompositionGridFieldKey>(5);

            columns.Add(FormulaCompositionGridFieldKey.Use);
            columns.Add(FormulaCompositionGridFieldKey.Min);
            columns.Add(FormulaCompositionGridFieldKey.Max);
            columns.Add(FormulaCompositionGridFieldKey.LowerLimit);
            columns.Add(FormulaCompositionGridFieldKey.UpperLimit);

            return columns;
        }

        /// <summary>
        /// The processing user setting is fetched before the form contexts are created, and both
        /// happen before the base initialization completes.
        /// </summary>
        public override Task OnInitialized()
        {   
            ProcessingUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(ProcessingUserSettingKey);
            CreateFormContexts();
            return base.OnInitialized();
        }

        /// <summary>
        /// Rebuilds both grids for the chosen view. The navigation grid is built first and its
        /// first item is selected, then the processing grid is built on top of that.
        /// </summary>
        protected async Task ViewChanged(string viewOptionName)
        {
            ViewOptionName = viewOptionName;
            // Nulling both contexts first forces a change notification even when the builder
            // returns the same cached instance, as the recipe navigation grid does; otherwise the
            // setter's equality check would suppress it.
            NavigationGridContext = null;
            ProcessingGridContext = null;

            // The first build always reloads the navigation data. Later builds reload only while
            // the shared state has pending changes.
            if (!_isInitialized)
            {
                NavigationGridContext = SetNavigationGridContext(true);
                _isInitialized = true;
            }
            else
            {
                NavigationGridContext = SetNavigationGridContext(_sharedState.HasPendingChanges);
            }

            // Null in the per-recipe-and-material view, where no navigation grid exists and
            // nothing is preselected.
            if (NavigationGridContext != null)
            {
                // DynamicItems is an expression, so it is compiled and invoked to read the current
                // items; the first item, or null when the list is empty, becomes both the current
                // and the selected item.
                NavigationGridContext.CurrentItem = NavigationGridContext.SelectedItem =
                NavigationGridContext.DynamicItems.Compile()().Cast<object>().FirstOrDefault();
            }

            // Material rows are cleared and recalculated when either this page or the shared
            // wizard state has pending changes.
            var processingGridContext = await SetProcessingGridContext(HasPendingChanges || _sharedState.HasPendingChanges);
            ProcessingGridContext = processingGridContext;

        }
        /// <summary>
        /// Sets the view to per-material and offers every change-composition view option in a
        /// lookup; picking an option calls ViewChanged.
        /// </summary>
        public void CreateCustomFieldViewContext()
        {
            ViewOptionName = BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;
            var formContext = new NorrorelFormContext<MultiblendChangeCompositionProcessingViewModel>();
            formContext.AddFieldEnumLookup(
                BestmixToken.UILabel_ViewPer,
                x => x.ViewOptionName,
                BatchProcessingRecipeChangeCompositionViewOptions.GetAll(),
                ViewChanged,
                DisplayWidth.Width150);
            formContext.Entity = this;
            formContext.ShowLabels = true;
            formContext.LabelWidth = 100;
            CustomFieldViewContext = formContext;
        }

        /// <summary>
        /// The option view context is created only when domain types are present. Because
        /// CreateCustomFieldViewContext runs afterwards, ViewOptionName always ends up as the
        /// per-material view, even though CreateOptionViewContext first sets it to the first domain
        /// type's name.
        /// </summary>
        private void CreateFormContexts()
        {
            if (OptionViewDomainTypes != null && OptionViewDomainTypes.Any())
            {
                OptionViewContext = CreateOptionViewContext();
            }
            CreateCustomFieldViewContext();
        }

        /// <summary>
        /// The wider 300 display width is used when any offered domain type is a recipe or
        /// ingredient production property; otherwise the width is 150. Picking a type calls
        /// ViewChanged.
        /// </summary>
        private INorrorelFormContext CreateOptionViewContext()
        {
            // First() needs a non-empty list, which CreateFormContexts checks before calling this
            // method.
            ViewOptionName = OptionViewDomainTypes.First().Name;
                
            var formContext = new NorrorelFormContext<MultiblendChangeCompositionProcessingViewModel>();
            var width = OptionViewDomainTypes.Any(x => x == BestmixDomainType.RecipeProductionProperty
                                                       || x == BestmixDomainType.IngredientProductionProperty)
                ? DisplayWidth.Width300
                : DisplayWidth.Width150;

            formContext.AddFieldEnumLookup(
                BestmixToken.UILabel_ViewPer,
                x => x.ViewOptionName,
                OptionViewDomainTypes,
                ViewChanged,
                width);

            formContext.Entity = this;
            formContext.LabelWidth = 100;
            return formContext;
        }

        /// <summary>
        /// Chooses the navigation grid for the current view. Before that, it rebuilds the
        /// per-recipe push/pull map that the processing grids later receive.
        /// </summary>
        private INorrorelGridContext SetNavigationGridContext(bool refreshData)
        {
            HasNavigationGrid = true;

            // Nulling the cached lists makes the recipe navigation grid reload Recipes from
            // Configuration on its next read.
            if (refreshData)
            {
                Recipes = null;
                Materials = null;
            }

            _hasPushPullDataForRecipeDict.Clear();
            // DistinctBy keeps one row per recipe, so Add never sees a duplicate key. For example,
            // three rows for recipe 7 produce a single entry for 7, taken from the first row's
            // recipe.
            foreach (var row in BaseProcessingRows.DistinctBy(x => x.RecipeId))
            {
                _hasPushPullDataForRecipeDict.Add(row.RecipeId,row.Recipe.HasPushPullData);
            }

            if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name)
            {
                return CreateRecipeNavigationGridContext();
            }
            if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name)
            {
                return CreateMaterialNavigationGridContext();
            }
            if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name)
            {
                // The per-recipe-and-material view shows its processing grid alone, so the page
                // hides the navigation area and no context is returned.
                HasNavigationGrid = false;
                return null;
            }

            // Any view name other than the three view options ends here with an exception.
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        private INorrorelGridContext CreateRecipeNavigationGridContext()
        {
            // Loaded only when null, that is on first use or after a refresh set it back to null.
            if (Recipes == null)
            {
                Recipes = Configuration.GetEntities<ListRecipe>();
            }

            // The grid context is created once and reused. Its item source is a lambda over
            // Recipes, so a reloaded list is picked up without creating a new context.
            if (_recipeNavigationContext == null)
            {
                _recipeNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext<ListRecipe>(() => Recipes);

                // Selecting a recipe filters the per-recipe processing rows to that recipe's Id,
                // and clearing the selection removes the filter.
                _recipeNavigationContext.SelectedItemChanged = async (ListRecipe recipe) =>
                {
                    RecipeFilter = recipe == null
                        ? null
                        : new NorrorelFilter<BatchProcessingChangeCompositionPerRecipeRow>(
                            x => x.RecipeId,
                            recipe.Id);

                    await Task.CompletedTask;
                };
            }

            return _recipeNavigationContext;
        }

        /// <summary>
        /// Makes sure the derived row lists are filled, then asks the helper for the grid that
        /// matches the current view.
        /// </summary>
        private async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
        {
            // Without a refresh, the per-material rows and their edits are kept.
            if(refreshData)
                MaterialProcessingRows.Clear();

            RecipeAndMaterialProcessingRows.Clear();

            // Rebuilt on every call so an override of GetEditableGridColumns takes effect.
            EditableGridColumnKeys = GetEditableGridColumns();

            // Loading the constraint types also installs the FormulaTranslatedEnumHelper on the
            // shared state. Its token is read by the row calculations below, so this line has to
            // come before them.
            ConstraintTypes ??= await GetTranslatedMaterialConstraintTypes();
            // Rows are rebuilt only when the list is empty and there are base rows to copy from.
            if (!MaterialProcessingRows.Any() && !BaseProcessingRows.IsNullOrEmpty())
            {
                CalculateMaterialProcessingRows();
            }
            if (!RecipeAndMaterialProcessingRows.Any() && !BaseProcessingRows.IsNullOrEmpty())
            {
                CalculateRecipeAndMaterialProcessingRows();
            }
            
            if ( ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name)
                return CreateRecipeProcessingGridContext();
            if ( ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name)
                return CreateMaterialProcessingGridContext();
            if ( ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name)
                return CreateRecipeAndMaterialProcessingGridContext();
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        /// <summary>
        /// Stamps the current translation token on each base row, then appends one per-material row
        /// copying that base row's key, result names, constraint, filter value, take-over amount
        /// and token.
        /// </summary>
        private void CalculateMaterialProcessingRows()
        {
            foreach (var baseRow in BaseProcessingRows)
            {
                baseRow.TranslatedEnumKey = _sharedState.FormulaTranslatedEnumHelper.Token;
                MaterialProcessingRows.Add(new BatchProcessingChangeCompositionPerMaterialRow
                {
                    AlternateChangeCompositionResultName = baseRow.AlternateChangeCompositionResultName,
                    ChangeCompositionResultName = baseRow.ChangeCompositionResultName,
                    RecipeId = baseRow.RecipeId,
                    MaterialTypeName = baseRow.MaterialTypeName,
                    MaterialId = baseRow.MaterialId,
                    MaterialConstraint = baseRow.MaterialConstraint,
                    PossibleConstraintTypesFilterValue = baseRow.PossibleConstraintTypesFilterValue,
                    TakeOverAmount = baseRow.TakeOverAmount,
                    TranslatedEnumKey = baseRow.TranslatedEnumKey
                });
            }
        }

        /// <summary>
        /// Same copy as CalculateMaterialProcessingRows, but into the per-recipe-and-material list.
        /// </summary>
        private void CalculateRecipeAndMaterialProcessingRows()
        {

            foreach (var baseRow in BaseProcessingRows)
            {
                baseRow.TranslatedEnumKey = _sharedState.FormulaTranslatedEnumHelper.Token;
                RecipeAndMaterialProcessingRows.Add(new BatchProcessingChangeCompositionPerRecipeAndMaterialRow
                {
                    AlternateChangeCompositionResultName = baseRow.AlternateChangeCompositionResultName,
                    ChangeCompositionResultName = baseRow.ChangeCompositionResultName,
                    RecipeId = baseRow.RecipeId,
                    MaterialTypeName = baseRow.MaterialTypeName,
                    MaterialId = baseRow.MaterialId,
                    MaterialConstraint = baseRow.MaterialConstraint,
                    PossibleConstraintTypesFilterValue = baseRow.PossibleConstraintTypesFilterValue,
                    TakeOverAmount = baseRow.TakeOverAmount,
                    TranslatedEnumKey = baseRow.TranslatedEnumKey
                });
            }
        }


        /// <summary>
        /// The per-recipe grid shows BaseProcessingRows directly, filtered by the recipe navigation
        /// selection. The permission to manage lower and upper limits is checked once, when the
        /// grid is built.
        /// </summary>
        private INorrorelGridContext CreateRecipeProcessingGridContext()
        {
            var gridContext = ChangeCompositionBatchProcessingHelper.CreateRecipeProcessingGridContext(
                ConstraintTypes, EditableGridColumnKeys, SetFormulaMaterialValueTask, 
                    ConstraintTypeChanged, _compositionDecimals, 
                    Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits, false), _hasPushPullDataForRecipeDict, 
                    ShowEditMaterialConstrainsColumns, ShowTakeOverAmountColumn, TakeOverAmountChanged, MaterialUseChanged);
            // Both lambdas read the property at the moment they run, so later reassignments reach
            // the grid without a rebuild.
            gridContext.DynamicItems = () => BaseProcessingRows;
            gridContext.DynamicFixedFilter = () => RecipeFilter;
            gridContext.ContextMenuItems = CreateContextMenuButtons(true);
            return gridContext;
        }

        /// <summary>
        /// The per-material grid shows MaterialProcessingRows filtered by MaterialFilter; its Set
        /// All button passes false as the recipe processing context.
        /// </summary>
        private INorrorelGridContext CreateMaterialProcessingGridContext()
        {
            var gridContext = ChangeCompositionBatchProcessingHelper.CreateMaterialProcessingGridContext(
                ConstraintTypes, EditableGridColumnKeys, SetFormulaMaterialValueTask, 
                ConstraintTypeChanged, _compositionDecimals, 
                Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits, false),
                _hasPushPullDataForRecipeDict,
                ShowEditMaterialConstrainsColumns,
                ShowTakeOverAmountColumn,
                TakeOverAmountChanged,
                MaterialUseChanged);

            gridContext.DynamicItems = () => MaterialProcessingRows;
            gridContext.DynamicFixedFilter = () => MaterialFilter;
            gridContext.ContextMenuItems = CreateContextMenuButtons(false);
            return gridContext;
        }

        /// <summary>
        /// The per-recipe-and-material grid has no fixed filter, because there is no navigation
        /// grid whose selection could provide one.
        /// </summary>
        private INorrorelGridContext CreateRecipeAndMaterialProcessingGridContext()
        {
            var gridContext = ChangeCompositionBatchProcessingHelper.CreateRecipeAndMaterialProcessingGridContext(
                ConstraintTypes, EditableGridColumnKeys, SetFormulaMaterialValueTask, 
                ConstraintTypeChanged, _compositionDecimals, 
                Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits, false), 
                _hasPushPullDataForRecipeDict,
                ShowEditMaterialConstrainsColumns,
                ShowTakeOverAmountColumn,
                TakeOverAmountChanged,
                MaterialUseChanged);

            gridContext.DynamicItems = () => RecipeAndMaterialProcessingRows;
            gridContext.ContextMenuItems = CreateContextMenuButtons(true);
            return gridContext;
        }

        /// <summary>
        /// Copies a take-over amount edit from whichever list the edited row belongs to into the
        /// matching rows of the other two lists. All three rows are marked changed, and then their
        /// current and alternate result names are swapped.
        /// </summary>
        public async Task TakeOverAmountChanged(RowCellValue rowCellArg)
        {
            // Edit in the per-recipe view: the base row itself was edited, so the per-material and
            // per-recipe-and-material rows receive the copy.
            if (rowCellArg.CurrentRow is BatchProcessingChangeCompositionPerRecipeRow recipeRow)
            {
                var materialRow = MaterialProcessingRows.FirstOrDefault(x => x.RecipeId == recipeRow.RecipeId && x.MaterialTypedId == recipeRow.MaterialTypedId);
                materialRow.TakeOverAmount = recipeRow.TakeOverAmount;
                materialRow.IsRowChanged = recipeRow.IsRowChanged = true;

                var recipeAndMaterialRow = RecipeAndMaterialProcessingRows.FirstOrDefault(x => x.RecipeId == recipeRow.RecipeId && x.MaterialTypedId == recipeRow.MaterialTypedId);
                recipeAndMaterialRow.TakeOverAmount = recipeRow.TakeOverAmount;
                // recipeRow.IsRowChanged was set to true just above, so this also marks the row as
                // changed.
                recipeAndMaterialRow.IsRowChanged = recipeRow.IsRowChanged;

                var row = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == recipeRow.RecipeId && x.MaterialTypedId == recipeRow.MaterialTypedId);
                await ChangeResultName(row, materialRow, recipeAndMaterialRow);

            }
            else if (rowCellArg.CurrentRow is BatchProcessingChangeCompositionPerMaterialRow materialRow)
            {
                // Edit in the per-material view: the base row and the per-recipe-and-material row
                // receive the copy.
                var baseRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == materialRow.RecipeId && x.MaterialTypedId == materialRow.MaterialTypedId);
                baseRow.TakeOverAmount = materialRow.TakeOverAmount;
                baseRow.IsRowChanged = materialRow.IsRowChanged = true;

                
                var recipeAndMaterialRow = RecipeAndMaterialProcessingRows.FirstOrDefault(x => x.RecipeId == materialRow.RecipeId && x.MaterialTypedId == materialRow.MaterialTypedId);
                recipeAndMaterialRow.TakeOverAmount = materialRow.TakeOverAmount;
                recipeAndMaterialRow.IsRowChanged = materialRow.IsRowChanged;


                var row = MaterialProcessingRows.FirstOrDefault(x => x.RecipeId == materialRow.RecipeId && x.MaterialTypedId == materialRow.MaterialTypedId);
                await ChangeResultName(baseRow, row, recipeAndMaterialRow);
            }
            else if (rowCellArg.CurrentRow is BatchProcessingChangeCompositionPerRecipeAndMaterialRow recipeAndMaterialRow)
            {
                // Edit in the per-recipe-and-material view: the per-material row and the base row
                // receive the copy.
                var perMaterialRow = MaterialProcessingRows.FirstOrDefault(x => x.RecipeId == recipeAndMaterialRow.RecipeId && x.MaterialTypedId == recipeAndMaterialRow.MaterialTypedId);
                perMaterialRow.TakeOverAmount = recipeAndMaterialRow.TakeOverAmount;
                perMaterialRow.IsRowChanged = recipeAndMaterialRow.IsRowChanged = true;

                var baseRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == recipeAndMaterialRow.RecipeId && x.MaterialTypedId == recipeAndMaterialRow.MaterialTypedId);
                baseRow.TakeOverAmount = recipeAndMaterialRow.TakeOverAmount;
                baseRow.IsRowChanged = recipeAndMaterialRow.IsRowChanged;


                var row = RecipeAndMaterialProcessingRows.FirstOrDefault(x => x.RecipeId == recipeAndMaterialRow.RecipeId && x.MaterialTypedId == recipeAndMaterialRow.MaterialTypedId);
                await ChangeResultName(baseRow, perMaterialRow, row);

            }
            else
            {
                // A row of any other type is ignored.
                return;
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Builds the single Set All menu entry. The entry is always visible, while its command is
        /// enabled only when CanSetAllChangeCompositionProcessing holds.
        /// </summary>
        private NorrorelMenuItemCollection CreateContextMenuButtons(bool recipeProcessingContext)
        {
            var setAllButtonCommand = CommandBuilder.CreateAsync(() => SetAllFormulaMaterialValues(recipeProcessingContext),
                () => CanSetAllChangeCompositionProcessing);

            return new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, setAllButtonCommand, () => true)
            };
        }

        /// <summary>
        /// Swaps the current and alternate result names in each of the three rows. If a row shows
        /// Update with NoAction as its alternate, it afterwards shows NoAction with Update as its
        /// alternate, so two take-over edits in a row restore the original names.
        /// </summary>
        private async Task ChangeResultName(BatchProcessingChangeCompositionPerRecipeRow recipeRow, BatchProcessingChangeCompositionPerMaterialRow materialRow, BatchProcessingChangeCompositionPerRecipeAndMaterialRow recipeAndMaterialRow)
        {
            var temp = recipeRow.ChangeCompositionResultName;
            recipeRow.ChangeCompositionResultName = recipeRow.AlternateChangeCompositionResultName;
            recipeRow.AlternateChangeCompositionResultName = temp;

            var temp2 = materialRow.ChangeCompositionResultName;
            materialRow.ChangeCompositionResultName = materialRow.AlternateChangeCompositionResultName;
            materialRow.AlternateChangeCompositionResultName = temp2;

            var temp3 = recipeAndMaterialRow.ChangeCompositionResultName;
            recipeAndMaterialRow.ChangeCompositionResultName = recipeAndMaterialRow.AlternateChangeCompositionResultName;
            recipeAndMaterialRow.AlternateChangeCompositionResultName = temp3;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Sends the given base rows to the shared constraint-type function with the multiblend
        /// state passed through. The JSON it returns holds the changed rows, which overwrite the
        /// matching base rows by Id; the edited field is then copied into the other two lists.
        /// </summary>
        protected async Task SetFormulaMaterialConstraint(string fieldName, List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingRowList)
        {
            var changeCompositionArg = new RecipeMultiblendBatchProcessingSetConstraintTypeChangeCompositionArg(batchProcessingRowList);
            FunctionArgument functionArgument = changeCompositionArg;
            functionArgument.PassThroughObject = _multiblendSharedState;
            var result = await ExecuteSharedFunction<Configuration>(
                SharedFunction.RecipeMultiblendBatchProcessingSetConstraintTypeChangeComposition,
                _sharedState.Configuration,
                functionArgument);
            var recipeIds = batchProcessingRowList.Select(x => x.RecipeId).ToList();
            var norrorelTypedIds = batchProcessingRowList.Select(x => x.MaterialTypedId).ToList();
            var changedRows = result.Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();
            // ToDictionary requires every base row Id to be unique, otherwise it throws.
            var baseRowsDict = BaseProcessingRows.ToDictionary(x => x.Id);

            foreach (var changedRow in changedRows)
            {
                // Returned rows whose Id matches no base row are skipped.
                var baseRow = baseRowsDict.GetValueForKey(changedRow.Id);
                baseRow?.OverwriteFrom(changedRow);
            }
            // These copies read from the base rows, so they must run after the overwrite loop
            // above.
            UpdateMaterialProcessingRows(norrorelTypedIds, recipeIds, fieldName);
            UpdateRecipeAndMaterialProcessingRows(norrorelTypedIds, recipeIds, fieldName);
        }

        /// <summary>
        /// Refreshes the per-material rows whose material is in the typed-id list and whose recipe
        /// is in the recipe-id list. The two tests are separate, so with pairs (1, A) and (2, B) a
        /// row for recipe 1 and material B also matches.
        /// </summary>
        protected void UpdateMaterialProcessingRows(List<NorrorelTypedId> norrorelTypedIds, List<int> recipeIds, string fieldName)
        {       
            foreach (var materialProcessingRowToUpdate in MaterialProcessingRows
                                .Where(x => norrorelTypedIds.Contains(x.MaterialTypedId) && recipeIds.Contains(x.RecipeId)))
            {
                var baseRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == materialProcessingRowToUpdate.RecipeId && x.MaterialTypedId == materialProcessingRowToUpdate.MaterialTypedId);
                var materialConstrain = baseRow.MaterialConstraint;
                // For each bounded field, both the visual value and its underlying value are
                // copied from the base row's constraint. Constraint type and Use copy one value
                // each, and any other field name throws.
                switch (fieldName)
                {
                    case nameof(materialConstrain.VisualMinimum):
                        materialProcessingRowToUpdate.MaterialConstraint.VisualMinimum = materialConstrain.VisualMinimum;
                        materialProcessingRowToUpdate.MaterialConstraint.Minimum = materialConstrain.Minimum;
                        break;
                    case nameof(materialConstrain.VisualMaximum):
                        materialProcessingRowToUpdate.MaterialConstraint.VisualMaximum = materialConstrain.VisualMaximum;
                        materialProcessingRowToUpdate.MaterialConstraint.Maximum = materialConstrain.Maximum;
                        break;
                    case nameof(materialConstrain.VisualLowerLimit):
                        materialProcessingRowToUpdate.MaterialConstraint.VisualLowerLimit = materialConstrain.VisualLowerLimit;
                        materialProcessingRowToUpdate.MaterialConstraint.LowerLimit = materialConstrain.LowerLimit;
                        break;
                    case nameof(materialConstrain.VisualUpperLimit):
                        materialProcessingRowToUpdate.MaterialConstraint.VisualUpperLimit = materialConstrain.VisualUpperLimit;
                        materialProcessingRowToUpdate.MaterialConstraint.UpperLimit = materialConstrain.UpperLimit;
                        break;
                    case nameof(materialConstrain.VisualProductionMinimum):
                        materialProcessingRowToUpdate.MaterialConstraint.VisualProductionMinimum = materialConstrain.VisualProductionMinimum;
                        materialProcessingRowToUpdate.MaterialConstraint.VisualProductionParametersProductionMinimum = materialConstrain.VisualProductionParametersProductionMinimum;
                        break;
                    case nameof(materialConstrain.VisualCapacity):
                        materialProcessingRowToUpdate.MaterialConstraint.VisualCapacity = materialConstrain.VisualCapacity;
                        materialProcessingRowToUpdate.MaterialConstraint.VisualParametersCapacity = materialConstrain.VisualParametersCapacity;
                        break;
                    case nameof(materialConstrain.VisualStepValue):
                        materialProcessingRowToUpdate.MaterialConstraint.VisualStepValue = materialConstrain.VisualStepValue;
                        materialProcessingRowToUpdate.MaterialConstraint.VisualProductionParametersStepValue = materialConstrain.VisualProductionParametersStepValue;
                        break;
                    case nameof(materialConstrain.ConstraintTypeName):
                        materialProcessingRowToUpdate.MaterialConstraint.ConstraintTypeName = materialConstrain.ConstraintTypeName;
                        break;
                    case nameof(materialConstrain.Use):
                        materialProcessingRowToUpdate.MaterialConstraint.Use = materialConstrain.Use;
                        break;

                    default:
                        throw new Exception("Unsupported fieldName");
                }
                // The result names are taken from the base row as well, since the overwrite can
                // change them.
                materialProcessingRowToUpdate.AlternateChangeCompositionResultName =
                    baseRow.AlternateChangeCompositionResultName;
                materialProcessingRowToUpdate.ChangeCompositionResultName = baseRow.ChangeCompositionResultName;
            }
        }

        /// <summary>
        /// Same refresh as UpdateMaterialProcessingRows, applied to the per-recipe-and-material
        /// rows.
        /// </summary>
        protected void UpdateRecipeAndMaterialProcessingRows(List<NorrorelTypedId> norrorelTypedIds, List<int> recipeIds, string fieldName)
        {
            foreach (var RecipeAndMaterialProcessingRowToUpdate in RecipeAndMaterialProcessingRows
                                .Where(x => norrorelTypedIds.Contains(x.MaterialTypedId) && recipeIds.Contains(x.RecipeId)))
            {
                var baseRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == RecipeAndMaterialProcessingRowToUpdate.RecipeId && x.MaterialTypedId == RecipeAndMaterialProcessingRowToUpdate.MaterialTypedId);
                var materialConstrain = baseRow.MaterialConstraint;
                // For each bounded field, both the visual value and its underlying value are
                // copied from the base row's constraint. Constraint type and Use copy one value
                // each, and any other field name throws.
                switch (fieldName)
                {
                    case nameof(materialConstrain.VisualMinimum):
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualMinimum = materialConstrain.VisualMinimum;
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.Minimum = materialConstrain.Minimum;
                        break;
                    case nameof(materialConstrain.VisualMaximum):
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualMaximum = materialConstrain.VisualMaximum;
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.Maximum = materialConstrain.Maximum;
                        break;
                    case nameof(materialConstrain.VisualLowerLimit):
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualLowerLimit = materialConstrain.VisualLowerLimit;
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.LowerLimit = materialConstrain.LowerLimit;
                        break;
                    case nameof(materialConstrain.VisualUpperLimit):
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualUpperLimit = materialConstrain.VisualUpperLimit;
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.UpperLimit = materialConstrain.UpperLimit;
                        break;
                    case nameof(materialConstrain.VisualProductionMinimum):
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualProductionMinimum = materialConstrain.VisualProductionMinimum;
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualProductionParametersProductionMinimum = materialConstrain.VisualProductionParametersProductionMinimum;
                        break;
                    case nameof(materialConstrain.VisualCapacity):
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualCapacity = materialConstrain.VisualCapacity;
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualParametersCapacity = materialConstrain.VisualParametersCapacity;
                        break;
                    case nameof(materialConstrain.VisualStepValue):
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualStepValue = materialConstrain.VisualStepValue;
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.VisualProductionParametersStepValue = materialConstrain.VisualProductionParametersStepValue;
                        break;
                    case nameof(materialConstrain.ConstraintTypeName):
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.ConstraintTypeName = materialConstrain.ConstraintTypeName;
                        break;
                    case nameof(materialConstrain.Use):
                        RecipeAndMaterialProcessingRowToUpdate.MaterialConstraint.Use = materialConstrain.Use;
                        break;

                    default:
                        throw new Exception("Unsupported fieldName");
                }
                RecipeAndMaterialProcessingRowToUpdate.AlternateChangeCompositionResultName =
                    baseRow.AlternateChangeCompositionResultName;
                RecipeAndMaterialProcessingRowToUpdate.ChangeCompositionResultName = baseRow.ChangeCompositionResultName;
            }
        }

        /// <summary>
        /// Sets the new constraint type on the edited row and sends its base row to the shared
        /// function. Afterwards, if the edited row still shows NoAction, it is switched to Update
        /// and NoAction is kept as its alternate result name.
        /// </summary>
        private async Task ConstraintTypeChanged(BatchProcessingChangeCompositionMaterialRow row, BestmixFormulaMaterialConstraintType constraintType)
        {
            row.ConstraintType = constraintType;
            ConstraintChanged = true;
            // The base row is found by recipe and material, so an edit made in any view reaches
            // the single base row that the shared function receives.
            var changedRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == row.RecipeId && x.MaterialTypedId == row.MaterialTypedId);

            var changedRows = new List<BatchProcessingChangeCompositionPerRecipeRow>() { changedRow };

            await SetFormulaMaterialConstraint(nameof(row.MaterialConstraint.ConstraintTypeName), changedRows);

            if (row.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
            {
                row.AlternateChangeCompositionResultName = row.ChangeCompositionResultName;
                row.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
            }
        }
        
        /// <summary>
        /// Same flow as ConstraintTypeChanged, for the Use field. The edited row must be a
        /// BatchProcessingChangeCompositionMaterialRow, or the cast throws.
        /// </summary>
        private async Task MaterialUseChanged(RowCellValue rowCell)
        {
                var row = (BatchProcessingChangeCompositionMaterialRow)rowCell.CurrentRow;
                ConstraintChanged = true;
                var changedRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == row.RecipeId && x.MaterialTypedId == row.MaterialTypedId);

                var changedRows = new List<BatchProcessingChangeCompositionPerRecipeRow>() { changedRow };

                await SetFormulaMaterialConstraint(nameof(row.MaterialConstraint.Use), changedRows);

                if (row.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
                {
                    row.AlternateChangeCompositionResultName = row.ChangeCompositionResultName;
                    row.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                }
        }

        #region IWizardFinisher Members

        /// <summary>
        /// Finishing needs no extra work on this page and always reports success.
        /// </summary>
        public Task<bool> OnFinish()
        {
            return Task.FromResult(true);
        }

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
        /// <summary>
        /// False, so the wizard does not jump straight to finishing from this page.
        /// </summary>
        public bool FinishFast => false;

        #endregion

        #region ICanSave

        /// <summary>
        /// Saving is always allowed from this page.
        /// </summary>
        public bool CanSave => true;

        /// <summary>
        /// Reports success without saving anything unless a subclass overrides it.
        /// </summary>
        public virtual Task<bool> Save()
        {
            return Task.FromResult(true);
        }

        #endregion

        /// <summary>
        /// On the first activation, or whenever the shared state has pending changes, the rows are
        /// recalculated and the grids rebuilt. Otherwise only the grids are rebuilt for the current
        /// view.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            if (_sharedState.HasPendingChanges || !_isInitialized)
            {
                // The busy indicator is tied to the current processing grid, which is still null
                // on the first activation.
                using (new BusyIndicator(this, ProcessingGridContext))
                {
                    await ExecuteCalculateBatchProcessingRows();
                }
                // ViewChanged reads the pending flag to decide whether to refresh, so the flag is
                // cleared only after this rebuild.
                await ViewChanged(ViewOptionName);
                _sharedState.HasPendingChanges = false;
                _isInitialized = true;
                // Calls the navigation grid's selection handler directly for the item ViewChanged
                // preselected, so the processing grid's filter matches that selection.
                if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name)
                    await MaterialNavigationContext.SelectedItemChanged(MaterialNavigationContext.SelectedItem);
                else if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name)
                    await _recipeNavigationContext.SelectedItemChanged(_recipeNavigationContext.SelectedItem);
            }
            else
            {
                // Without pending shared changes, the grids are still rebuilt. Material rows
                // refresh only if this page itself has pending changes.
                await ViewChanged(ViewOptionName);
            }
            
        }

        /// <summary>
        /// Builds the translated constraint types from the working data set: the composition unit's
        /// description, whether composition is shown on batch weight, and the description of the
        /// reference external constraint. As a side effect it replaces the shared state's
        /// FormulaTranslatedEnumHelper.
        /// </summary>
        protected virtual async Task<List<BestmixFormulaMaterialConstraintType>> GetTranslatedMaterialConstraintTypes()
        {
            var workingDataSet = new WorkingDataSet(ClientContext);

            // Empty when the unit system or its composition unit is missing.
            var companyDescription = workingDataSet
                .UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            var isOnBatchWeight =
                workingDataSet.CompositionDisplayTypeName ==
                BestmixCompositionDisplayType.OnBatchWeight.Name;

            _referenceExternalConstraintId = new ApplicationSettings(ClientContext).ReferenceExternalConstraintId;
            // When an Id is configured, the external constraints are fetched filtered on that Id
            // and the first one's description is used; with no Id, no match or no description, the
            // token is an empty string.
            var token = (_referenceExternalConstraintId.HasValue
                ? await ApiClient.GetListObjects<ListExternalConstraint>(
                    ApiFilter.ForField(nameof(Configuration.Id), _referenceExternalConstraintId.Value),false)
                : null)
                ?.FirstOrDefault()?.DescriptionOrNoDescription ?? string.Empty;

            // The new helper is stored on the shared state and registers the translated constraint
            // enums before the list below is read.
            _sharedState.FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(isOnBatchWeight, companyDescription, token, true);
            _sharedState.FormulaTranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();

            // The translated types for the helper's token, sorted by DisplaySequence so the grid
            // lookups show them in that order.
            return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(_sharedState.FormulaTranslatedEnumHelper?.Token).OrderBy(x => x.DisplaySequence).ToList();
        }
    }
}
