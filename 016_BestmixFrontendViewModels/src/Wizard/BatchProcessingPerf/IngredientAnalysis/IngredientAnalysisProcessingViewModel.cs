/*
 * Shows and edits nutrient analysis values for a batch of selected ingredients, as one page of a
 * wizard. The user can switch between two views: per ingredient, with one row per ingredient and a
 * column band per nutrient; or per nutrient, with one row per ingredient/nutrient pair, filtered
 * by the nutrient picked in a navigation grid. The shared state object carries the configuration,
 * the helper and the HasPendingChanges and ValuesChanged flags between pages. When activated with
 * pending changes, the page reloads the selections, fetches rows through the helper and rebuilds
 * both grids. An edit in either grid goes to the helper as a
 * SetIngredientAnalysisValuesBatchProcessingArg, and the returned values are copied into both
 * local row lists so the two views agree. Finishing the wizard saves through the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis
{
    /// <summary>
    /// Wizard page that also acts as the wizard's finisher and as a saver, so the finish button and
    /// Save both end up in the helper's SaveChanges.
    /// </summary>
    public class IngredientAnalysisProcessingViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
    {
        /// <summary>
        /// State shared with the other pages of this wizard; its flags decide whether this page
        /// reloads on activation and whether it may be left.
        /// </summary>
        private readonly SharedBatchProcessingIngredientAnalysis _sharedState;
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Unit system of a working data set created in the constructor; used only to put each
        /// nutrient's weight base unit in the band headers.
        /// </summary>
        private ListUnitSystem WdsUnitSystem { get; }

        /// <summary>
        /// Read through the shared state on every access, so this page always uses whatever helper
        /// the shared state holds at that moment.
        /// </summary>
        private BatchProcessingIngredientAnalysisHelper BatchProcessingIngredientAnalysisHelper => _sharedState.BatchProcessingIngredientAnalysisHelper;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;
        
        /// <summary>
        /// Backing fields for the bindable properties further down; each setter raises a change
        /// notification only when the value really changes.
        /// </summary>
        private bool hasNavigationGrid;
        private string viewOptionName;
        private INorrorelFormContext optionViewContext;
        private List<NorrorelDomainType> optionViewDomainTypes;
        private NorrorelGridContext<ListNutrient> nutrientNavigationGridContext;
        private NorrorelGridContext<IngredientAnalysisRow> viewPerNutrientGridContext;
        private List<IngredientAnalysisRow> viewPerNutrientRows;
        private NorrorelFilter<IngredientAnalysisRow> viewPerNutrientFilter;
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
        }
        /// <summary>
        /// Reloads only when another page has flagged pending changes; otherwise the rows and grids
        /// built on an earlier visit are kept. The selections must be set before the rows are
        /// fetched, because the helper is passed these lists. The per-ingredient grid must be
        /// rebuilt afterwards, because it creates one band per selected nutrient.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            if (_sharedState.HasPendingChanges)
            {
                SelectedIngredients = _sharedState.Configuration.GetEntities<ListIngredient>(ConfigurationObjectIndex.Main);
                SelectedNutrients = _sharedState.Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2);
                await GetBatchProcessingRows();
                // Clearing the flag lets EvaluatePage pass. ValuesChanged is set so that other
                // pages reading the shared state see that this page has new data.
                _sharedState.HasPendingChanges = false;
                _sharedState.ValuesChanged = true;
                CreateIngredientViewGridContext();
                CreateNutrientViewGridContext();
            }
        }

        /// <summary>
        /// When the wizard includes the ingredient equation preview page, this page counts as valid
        /// only once pending changes have been loaded by OnActivated; otherwise the base rule
        /// applies.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            if (Wizard.HasPage<IHasEquationPreview.IngredientEquationPreviewViewModel>())
                return _sharedState.HasPendingChanges == false;
            return await base.EvaluatePage();
        }

        /// <summary>
        /// On an empty selection the nutrient is null, both current and selected items become null,
        /// and the filter is built with no arguments instead of a NutrientId condition.
        /// </summary>
        private void PreSelectFirstNutrientInNavigation()
        {
            var nutrient = SelectedNutrients.FirstOrDefault();
            NutrientNavigationGridContext.CurrentItem = NutrientNavigationGridContext.SelectedItem = nutrient;
            ViewPerNutrientFilter = nutrient == null ? new NorrorelFilter<IngredientAnalysisRow>() : new NorrorelFilter<IngredientAnalysisRow>(x => x.NutrientId, nutrient.Id);
        }

        /// <summary>
        /// The helper returns both lists in one tuple, and both properties are replaced together.
        /// The grids read these properties through their DynamicItems lambdas, so they see the new
        /// lists.
        /// </summary>
        private async Task GetBatchProcessingRows()
        {
            (this.ViewPerIngredientRows, this.ViewPerNutrientRows) = await this.BatchProcessingIngredientAnalysisHelper.GetIngredientAnalysisRows(this, SelectedIngredients, SelectedNutrients);
        }

        /// <summary>
        /// Builds the View Per selector, bound to ViewOptionName and offering the entries of
        /// OptionViewDomainTypes. That list must already be set, as the constructor does. The
        /// starting view is Ingredient.
        /// </summary>
        private void CreateOptionViewContext()
        {
            ViewOptionName = BestmixDomainType.Ingredient.Name;
            NorrorelFormContext2<IngredientAnalysisProcessingViewModel> context = new NorrorelFormContext2<IngredientAnalysisProcessingViewModel>(this);
            // Wider lookup only when a production property type is among the options. With the two
            // types set in the constructor, Ingredient and Nutrient, the width is 150.
            DisplayWidth displayWidth = OptionViewDomainTypes.Any(x => x == BestmixDomainType.RecipeProductionProperty || x == BestmixDomainType.IngredientProductionProperty) ? DisplayWidth._300 : DisplayWidth._150;
            context.AddFieldEnumLookup<IngredientAnalysisProcessingViewModel, NorrorelDomainType>(BestmixToken.UILabel_ViewPer, x => x.ViewOptionName, OptionViewDomainTypes, ViewChanged, displayWidth);
            context.Entity = this;
            context.LabelWidth = 100;
            OptionViewContext = context;
        }

        /// <summary>
        /// Callback of the View Per lookup. The navigation grid is shown only for the Nutrient
        /// view, and entering that view selects the first nutrient so the per-nutrient grid starts
        /// filtered. Returning to Ingredient leaves the last filter in place.
        /// </summary>
        private Task ViewChanged(string viewOptionName)
        {
            ViewOptionName = viewOptionName;
            HasNavigationGrid = viewOptionName == BestmixDomainType.Nutrient.Name;
            if (HasNavigationGrid)
                PreSelectFirstNutrientInNavigation();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the per-ingredient grid. It has a fixed band of ingredient label columns, then
        /// one band per selected nutrient with a value-on-product column, a value-on-dry-matter
        /// column, or both, depending on the user's display setting. Example: three nutrients with
        /// the default OnProductAndDm give three nutrient bands and six numeric columns.
        /// </summary>
        private void CreateIngredientViewGridContext()
        {
            // When the user has no stored setting, both value kinds are shown.
            var displayFormat = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) 
                                ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
            NorrorelGridContext<IngredientAnalysisByNutrientRow> context = new NorrorelGridContext<IngredientAnalysisByNutrientRow>
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);
            // The status column is added only when the application uses statuses, and the
            // per-nutrient grid follows the same rule.
            if (_applicationSettings.UseStatuses)
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription);
            NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
                .WithAllowMoving(false).WithIsFixed(true);
            // Runs before the nutrient loop, so only the label columns added so far go into the
            // fixed, unmovable empty band.
            context.GridFields.ForEach(x => { x.Band = emptyBand; });
            context.GridBands.Add(emptyBand);
            foreach (ListNutrient nutrient in this.SelectedNutrients)
            {
                // The column lambdas below capture this id and use it as the key into each row's
                // ValuesByNutrient dictionary.
                int nutrientId = nutrient.Id;
                // Band header, for example "code - description - unit", where the unit is the
                // nutrient's weight base unit taken from the unit system.
                string text = $"{nutrient.Code} - {nutrient.DescriptionOrNoDescription} - {this.WdsUnitSystem.GetFormatter(nutrient.Id).WeightBaseUnit.DescriptionOrNoDescription}";
                NorrorelGridBand nutrientBand1 = new NorrorelGridBand(NorrorelTranslateToken.FromText(text))
                    .WithAllowMoving(false)
                    .WithIsDynamic(true);
                context.GridBands.Add(nutrientBand1);
                if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(displayFormat))
                {
                    // Value, decimal count and read-only state all come from the row's entry for
                    // this nutrient, so read-only can differ cell by cell. Sorting and moving are
                    // turned off so the columns stay inside their band.
                    NorrorelGridField field =  context.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.ValuesByNutrient[nutrientId].ValueOnProduct, true, x => x.ValuesByNutrient[nutrientId].NumberOfDecimals)
                        .WithDynamicIsReadonly<IngredientAnalysisByNutrientRow>(x => x.ValuesByNutrient[nutrientId].IsReadOnly)
                        .WithIsSortable(false)
                        .WithAllowMoving(false);
                    // User edits in this column are sent with the on-product analysis base and
                    // this column's nutrient id.
                    field.OnGridCellsUserEdited = x => IngredientProcessingValueEdited(x, BestmixAnalysisBase.OnProduct.Name, nutrientId);
                    field.Band = nutrientBand1;
                }
                if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(displayFormat))
                {
                    NorrorelGridField field =  context.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.ValuesByNutrient[nutrientId].ValueOnDryMatter, true, x => x.ValuesByNutrient[nutrientId].NumberOfDecimals)
                        .WithDynamicIsReadonly<IngredientAnalysisByNutrientRow>(x => x.ValuesByNutrient[nutrientId].IsReadOnly)
                        .WithIsSortable(false)
                        .WithAllowMoving(false);
                    // Same as the on-product column, but edits are sent with the dry-matter
                    // analysis base.
                    field.OnGridCellsUserEdited = x => IngredientProcessingValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name, nutrientId);
                    field.Band = nutrientBand1;
                }
            }
            context.ShowAutoFilterRow = true;
            // The lambda reads the property each time it is called, so a new row list from
            // GetBatchProcessingRows reaches an existing grid.
            context.DynamicItems = () => ViewPerIngredientRows;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .Ingredient_BatchProcessing_AnalysisPerIngredient_Grid);
            ViewPerIngredientGridContext = context;
        }

        /// <summary>
        /// Turns each edited cell of a per-ingredient column into one argument entry. Each entry
        /// holds the row's ingredient id and a single value for the nutrient captured by that
        /// column. A cleared cell gives a null EditValue.
        /// </summary>
        private async Task IngredientProcessingValueEdited(List<RowCellValue> listRowCell, string analysisBaseName, int nutrientId)
        {
            var ingredientIdValues = listRowCell.Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg
            {
                IngredientId = ((IngredientAnalysisByNutrientRow)x.CurrentRow).IngredientId,
                ValueArgs = new List<SetIngredientAnalysisValuesBatchProcessingArg.ValueArg>
                {
                    new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg()
                    {
                        NutrientId = nutrientId,
                        EditValue = (double?)x.CellValue
                    }
                }
            }).ToList();
            await ValueEdited(analysisBaseName, ingredientIdValues);
        }

        /// <summary>
        /// Marks the shared state as changed and lets the helper apply the edit. The helper returns
        /// updated rows for both views, and their values are copied into the existing row objects,
        /// which the grids are already showing. The rows are updated in place; the lists are not
        /// replaced.
        /// </summary>
        private Task ValueEdited(string analysisBaseName, List<SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg> ingredientIdValueArg)
        {
            _sharedState.ValuesChanged = true;
            var arg = new SetIngredientAnalysisValuesBatchProcessingArg(
                analysisBaseName,
                ingredientIdValueArg);
            (List<IngredientAnalysisByNutrientRow> ingredientRows, List<IngredientAnalysisRow> nutrientRows) = this.BatchProcessingIngredientAnalysisHelper.SetBatchNutrientValueForIngredient(arg);
            foreach (IngredientAnalysisByNutrientRow ingredientRow in ingredientRows)
            {
                // First throws if the helper returns an ingredient that is not in the local list,
                // so every returned ingredient must already have a row here.
                IngredientAnalysisByNutrientRow selectedIngredient = this.ViewPerIngredientRows.First(r => r.IngredientId == ingredientRow.IngredientId);
                // Only dry-matter and product values are copied; the other fields of the local
                // entries, such as read-only state and decimals, stay as they were.
                foreach (KeyValuePair<int, IngredientAnalysisNutrientValue> kvp in ingredientRow.ValuesByNutrient)
                {
                    IngredientAnalysisNutrientValue value = selectedIngredient.ValuesByNutrient.GetValueForKey(kvp.Key);
                    value.ValueOnDryMatter = kvp.Value.ValueOnDryMatter;
                    value.ValueOnProduct = kvp.Value.ValueOnProduct;
                }
            }
            foreach (IngredientAnalysisRow nutrientRow in nutrientRows)
            {
                // Per-nutrient rows are unique by ingredient and nutrient together, so both ids
                // are needed to find the matching row.
                IngredientAnalysisRow selectedRow = this.ViewPerNutrientRows.First(r => r.IngredientId == nutrientRow.IngredientId && r.NutrientId == nutrientRow.NutrientId);
                selectedRow.ValueOnDryMatter = nutrientRow.ValueOnDryMatter;
                selectedRow.ValueOnProduct = nutrientRow.ValueOnProduct;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Navigation grid listing the selected nutrients through a lambda, so it follows later
        /// changes to SelectedNutrients. Picking a nutrient replaces the per-nutrient filter, and
        /// the grid reapplies it through its DynamicFixedFilter.
        /// </summary>
        private void CreateNutrientNavigationGridContext()
        {
            NutrientNavigationGridContext = CommonGridContexts
                .CreateEntityWithUnitNavigationGridContext(() => this.SelectedNutrients);
            NutrientNavigationGridContext.SelectedItemChanged = nutrient =>
            {
                ViewPerNutrientFilter = new NorrorelFilter<IngredientAnalysisRow>(x => x.NutrientId, nutrient.Id);
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// Builds the per-nutrient grid: fixed label columns plus one or two numeric columns,
        /// chosen by the same display setting as the per-ingredient grid. Only rows matching the
        /// current ViewPerNutrientFilter are shown.
        /// </summary>
        private void CreateNutrientViewGridContext()
        {
            var displayFormat = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) 
                                ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
            NorrorelGridContext<IngredientAnalysisRow> context = new NorrorelGridContext<IngredientAnalysisRow>();
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code).WithIsFixed(true);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText).WithIsFixed(true);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsFixed(true).WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue).WithIsFixed(true);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription).WithIsFixed(true);
            if (_applicationSettings.UseStatuses)
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription).WithIsFixed(true);

            if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(displayFormat))
                context.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.ValueOnProduct, true, x => x.NumberOfDecimals, x => NutrientProcessingValueEdited(x, BestmixAnalysisBase.OnProduct.Name))
                    .WithDynamicIsReadonly<IngredientAnalysisRow>(x => x.IsReadOnly);
            if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(displayFormat))
                context.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.ValueOnDryMatter, true, x => x.NumberOfDecimals, x => NutrientProcessingValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name))
                    .WithDynamicIsReadonly<IngredientAnalysisRow>(x => x.IsReadOnly);

            context.ShowAutoFilterRow = true;
            context.DynamicItems = () =>  ViewPerNutrientRows;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_BatchProcessing_AnalysisPerNutrient_Grid);
            // Read each time the grid asks, so a filter set by the navigation grid or by
            // PreSelectFirstNutrientInNavigation takes effect without rebuilding the grid.
            context.DynamicFixedFilter = () => ViewPerNutrientFilter;
            ViewPerNutrientGridContext = context;
        }

        /// <summary>
        /// A column here holds values for whatever nutrient each row belongs to. So the nutrient id
        /// is taken from every edited row, not captured from the column as in the per-ingredient
        /// grid.
        /// </summary>
        private async Task NutrientProcessingValueEdited(List<RowCellValue> listRowCell, string analysisBaseName)
        {
            var ingredientIdValueArgList = listRowCell.Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg
            {
                IngredientId = ((IngredientAnalysisRow)x.CurrentRow).IngredientId,
                ValueArgs = new List<SetIngredientAnalysisValuesBatchProcessingArg.ValueArg>()
                {
                    new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg()
                    {
                        NutrientId = ((IngredientAnalysisRow)x.CurrentRow).NutrientId,
                        EditValue = (double?)x.CellValue
                    }
                }
            }).ToList();
            await ValueEdited(analysisBaseName, ingredientIdValueArgList);
        }

        /// <summary>
        /// Finishing the wizard performs the same save as the Save command.
        /// </summary>
        public Task<bool> OnFinish()
        {
            return Save();
        }

        /// <summary>
        /// Labels for the go-to-finish and finish buttons; FinishFast is off.
        /// </summary>
        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
        public bool FinishFast => false;
        /// <summary>
        /// Hands the shared configuration to the helper, which carries out the save, and returns
        /// its result.
        /// </summary>
        public async Task<bool> Save()
        {
            return await this.BatchProcessingIngredientAnalysisHelper.SaveChanges(this, _sharedState.Configuration);
        }
        /// <summary>
        /// Saving is always offered on this page.
        /// </summary>
        public bool CanSave => true;
        
        /// <summary>
        /// Order matters: OptionViewDomainTypes must be set before CreateOptionViewContext reads
        /// it. The data grids are not built here but in OnActivated, once the selections are known.
        /// </summary>
        public IngredientAnalysisProcessingViewModel(SharedBatchProcessingIngredientAnalysis sharedState)
        {
            _sharedState = sharedState;
            _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
            // The navigation grid's user setting is keyed by the Ingredient and Nutrient domain
            // type names.
            NavigationGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.
                GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name));
            OptionViewDomainTypes = new List<NorrorelDomainType>() { BestmixDomainType.Ingredient, BestmixDomainType.Nutrient };
            this.WdsUnitSystem = new WorkingDataSet(this.ClientContext).UnitSystem;
            CreateOptionViewContext();
            CreateNutrientNavigationGridContext();
        }

        /// <summary>
        /// Starts as an empty list, so FirstOrDefault and the band loop work even before any
        /// selection is loaded.
        /// </summary>
        private List<ListNutrient> selectedNutrients = new List<ListNutrient>();

        public List<ListNutrient> SelectedNutrients
        {
            get => selectedNutrients;
            set
            {
                // For lists this Equals compares references, so assigning the same list instance
                // raises no notification.
                if (Equals(selectedNutrients, value)) return;
                selectedNutrients = value;
                OnPropertyChanged(nameof(SelectedNutrients));
            }
        }

        private List<ListIngredient> selectedIngredients = new List<ListIngredient>();

        public List<ListIngredient> SelectedIngredients
        {
            get => selectedIngredients;
            set
            {
                if (Equals(selectedIngredients, value)) return;
                selectedIngredients = value;
                OnPropertyChanged(nameof(SelectedIngredients));
            }
        }

        public bool HasNavigationGrid
        {
            get => hasNavigationGrid;
            set
            {
                if (hasNavigationGrid == value) return;
                hasNavigationGrid = value;
                OnPropertyChanged(nameof(HasNavigationGrid));
            }
        }

        public string ViewOptionName
        {
            get => viewOptionName;
            set
            {
                // Ordinal comparison: view names differing only in case count as a change.
                if (string.Equals(viewOptionName, value, StringComparison.Ordinal)) return;
                viewOptionName = value;
                OnPropertyChanged(nameof(ViewOptionName));
            }
        }

        public INorrorelFormContext OptionViewContext
        {
            get => optionViewContext;
            set
            {
                if (Equals(optionViewContext, value)) return;
                optionViewContext = value;
                OnPropertyChanged(nameof(OptionViewContext));
            }
        }

        public List<NorrorelDomainType> OptionViewDomainTypes
        {
            get => optionViewDomainTypes;
            set
            {
                if (Equals(optionViewDomainTypes, value)) return;
                optionViewDomainTypes = value;
                OnPropertyChanged(nameof(OptionViewDomainTypes));
            }
        }

        public NorrorelGridContext<ListNutrient> NutrientNavigationGridContext
        {
            get => nutrientNavigationGridContext;
            set
            {
                if (Equals(nutrientNavigationGridContext, value)) return;
                nutrientNavigationGridContext = value;
                OnPropertyChanged(nameof(NutrientNavigationGridContext));
            }
        }

        /// <summary>
        /// Stored layout settings for the nutrient navigation grid, created or fetched once in the
        /// constructor.
        /// </summary>
        private Norrorel.Framework.UserSettings.Controls.IControlUserSetting navigationGridUserSetting;

        public Norrorel.Framework.UserSettings.Controls.IControlUserSetting NavigationGridUserSetting
        {
            get => navigationGridUserSetting;
            set
            {
                if (Equals(navigationGridUserSetting, value)) return;
                navigationGridUserSetting = value;
                OnPropertyChanged(nameof(NavigationGridUserSetting));
            }
        }

        public NorrorelGridContext<IngredientAnalysisRow> ViewPerNutrientGridContext
        {
            get => viewPerNutrientGridContext;
            set
            {
                if (Equals(viewPerNutrientGridContext, value)) return;
                viewPerNutrientGridContext = value;
                OnPropertyChanged(nameof(ViewPerNutrientGridContext));
            }
        }

        public List<IngredientAnalysisRow> ViewPerNutrientRows
        {
            get => viewPerNutrientRows;
            set
            {
                if (Equals(viewPerNutrientRows, value)) return;
                viewPerNutrientRows = value;
                OnPropertyChanged(nameof(ViewPerNutrientRows));
            }
        }

        public NorrorelFilter<IngredientAnalysisRow> ViewPerNutrientFilter
        {
            get => viewPerNutrientFilter;
            set
            {
                if (Equals(viewPerNutrientFilter, value)) return;
                viewPerNutrientFilter = value;
                OnPropertyChanged(nameof(ViewPerNutrientFilter));
            }
        }

        /// <summary>
        /// Automation id for the per-nutrient grid, derived from the Nutrient domain type name.
        /// </summary>
        public string ViewPerNutrientGridAutomationId => 
            AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(BestmixDomainType.Nutrient.Name);

        private NorrorelGridContext<IngredientAnalysisByNutrientRow> viewPerIngredientGridContext;

        public NorrorelGridContext<IngredientAnalysisByNutrientRow> ViewPerIngredientGridContext
        {
            get => viewPerIngredientGridContext;
            set
            {
                if (Equals(viewPerIngredientGridContext, value)) return;
                viewPerIngredientGridContext = value;
                OnPropertyChanged(nameof(ViewPerIngredientGridContext));
            }
        }
        
        /// <summary>
        /// Null until GetBatchProcessingRows runs on the first activation with pending changes.
        /// </summary>
        private List<IngredientAnalysisByNutrientRow> viewPerIngredientRows;

        public List<IngredientAnalysisByNutrientRow> ViewPerIngredientRows
        {
            get => viewPerIngredientRows;
            set
            {
                if (Equals(viewPerIngredientRows, value)) return;
                viewPerIngredientRows = value;
                OnPropertyChanged(nameof(ViewPerIngredientRows));
            }
        }
    }
}
