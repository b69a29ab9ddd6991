/*
 * Drives a product's declaration screen, which has two tabs: a grid of the product's labels and a
 * list-of-ingredients editor. Switching tabs runs OnSelectedTabIndexChanged. The labels tab
 * rebuilds its grid and reloads the labels from the server each time it is shown. The ingredients
 * tab loads once: it fetches the label-definition tree, the declaration ingredients and categories
 * per declaration set, and the labeling component for the selected tree row. Selecting a tree row
 * builds detail rows from the stored details, then layers alternative-set overlays, priority
 * columns and extra-constraint rows on top, and saves the selection as a user setting.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Labels;
using Newtonsoft.Json;
using LabelingListOfIngredientDetailRow = Bestmix.Domain.Blobs.Labels.LabelingListOfIngredientDetailRow;
using static Norrorel.Framework.Extensions.EnumerableExtensions;
using ApiFunctions = Bestmix.Domain.ApiFunctions;
using DomainObjects = Bestmix.Domain.DomainObjects;
using SharedFunctions = Bestmix.Domain.SharedFunctions;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Products
{
    public class ProductDeclarationViewModel : FormulaDeclarationViewModelBase<DomainObjects.Formulas.Product>
    {
        /// <summary>
        /// Shared column identifier given to every priority column that CreatePriorityColumn adds,
        /// so all of them can be found under one name.
        /// </summary>
        public const string PriorityColumnNameIdentifier = "Priority";
        /// <summary>
        /// Tab positions checked against SelectedTabIndex and PreviousSelectedTabIndex to decide
        /// what to load and when to save grid settings.
        /// </summary>
        private const int TabIndexListOfIngredients = 0;
        private const int TabIndexLabels = 1;
        
        /// <summary>
        /// Filled by GetDeclarationIngredientAndCategoriesById and read by the overlay methods,
        /// which look up the selected labeling component's declaration set here.
        /// </summary>
        private Dictionary<int, List<DomainObjects.DeclarationIngredient>>? _declarationIngredientsByDeclarationSetId;
        private Dictionary<int, List<DomainObjects.DeclarationCategory>>? _declarationCategoriesByDeclarationSetId;
        /// <summary>
        /// Rebuilt by InitializeLabels every time the labels tab is selected.
        /// </summary>
        private INorrorelGridContext? _labelsGridContext;
        private IList<ListLabel>? _productLabels;
        private IControlUserSetting? _productListOfIngredientsViewUserSettings;
        private int _selectedTabIndex;
        private int _previousSelectedTabIndex;
        /// <summary>
        /// Set only after every step of InitializeListOfIngredients finishes, so the ingredients
        /// tab loads at most once for each instance.
        /// </summary>
        private bool _listOfIngredientsLoaded;

        public INorrorelGridContext? LabelsGridContext
        {
            get => _labelsGridContext;
            private set
            {
                // Skipping equal values avoids raising a change notification when nothing changed;
                // the other setters below follow the same pattern.
                if (Equals(_labelsGridContext, value))
                    return;
                _labelsGridContext = value;
                OnPropertyChanged(nameof(LabelsGridContext));
            }
        }

        public IList<ListLabel>? ProductLabels
        {
            get => _productLabels;
            private set
            {
                if (Equals(_productLabels, value))
                    return;
                _productLabels = value;
                OnPropertyChanged(nameof(ProductLabels));
            }
        }

        /// <summary>
        /// Replaces the collection as a whole, so the labels grid picks up the new list through its
        /// DynamicItems delegate.
        /// </summary>
        public async Task ReloadLabels()
        {
            ProductLabels = await GetLabels();
        }

        /// <summary>
        /// The grid context is created before the labels are fetched, so the grid exists while the
        /// server call is still running.
        /// </summary>
        private async Task InitializeLabels()
        {
            LabelsGridContext = CreateRecipeLabelsGridContext();
            await ReloadLabels();
        }

        /// <summary>
        /// Calls the server with an empty Product as the function target and the current entity's
        /// id as the argument. It keeps only labels the user may read and sorts them newest version
        /// first, so version 3 appears above version 1.
        /// </summary>
        private async Task <List<ListLabel>> GetLabels()
        {
            return (await ExecuteFunction(
                        ApiFunctions.ApiFunction.ProductGetProductLabels,
                        new DomainObjects.Formulas.Product(),
                        new FunctionArgument().WithInt(Entity.Id)))
                    .Result.Json.FromJson<List<ListLabel>>()
                    .Where(x => x.HasReadPermission)
                    .OrderByDescending(x => x.Version)
                    .ToList();
        }
        
        /// <summary>
        /// Defines the label grid columns. Extended description, created-by and created-on are
        /// hidden by default. Items are read lazily from ProductLabels, so later reloads show up
        /// without rebuilding the context.
        /// </summary>
        private INorrorelGridContext CreateRecipeLabelsGridContext()
        {
            var ctx = new NorrorelGridContext<ListLabel>();
            ctx.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Code, x => x.Code);
            ctx.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
            ctx.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText)
                .WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
            ctx.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Version, x => x.Version);
            ctx.AddFieldLabel(BestmixToken.Field_MainLanguage, x => x.Language.DescriptionOrNoDescription);
            ctx.AddFieldLabel(BestmixToken.UiLabel_LabelDefinition, x => x.LabelDefinition.DescriptionOrNoDescription);
            ctx.AddFieldLabel(BestmixToken.Field_ProductMaster, x => x.ProductMaster.DisplayValue);
            ctx.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_ModifiedBy, x => x.ModifiedByUserName);
            ctx.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_ModifiedOn, x => x.ModifiedOnLocalTime);
            ctx.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_CreatedBy, x => x.CreatedByUserName)
                .WithIsVisible(false);
            ctx.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_CreatedOn, x => x.CreatedOnLocalTime)
                .WithIsVisible(false);

            ctx.DynamicItems = () => ProductLabels;
            // Double-clicking a row and the Edit context-menu entry both go through EditLabel.
            ctx.RowDoubleClicked = EditLabel;
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(NorrorelTranslateToken.Button_Edit, NorrorelImage.Edit, CommandBuilder.CreateAsync
                    (async () => await EditLabel(ctx.SelectedItem)
                    ), () => HasAccessRead)
            };

            // Column layout is stored under a per-grid key and saved again in
            // OnSelectedTabIndexChanged when the user leaves the labels tab.
            ctx.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .Product_Declaration_LabelsGrid);
            
            return ctx;
        }
        
        /// <summary>
        /// Opens a label for editing without creating duplicate tabs. It first reuses an edit tab
        /// already open for that id, then a popped-out window, and only then creates a new
        /// LabelEditViewModel.
        /// </summary>
        private async Task EditLabel(ListLabel? label)
        {
            if (label == null)
                return;

            var id = label.Id;
            var type = BestmixDomainType.Label.DomainObjectType;
            // An id of 0 never matches an existing edit tab, so that lookup is skipped for it.
            IEditViewModel? vm = id != 0 ?
                TabManager.GetEditTab(type, id) as IEditViewModel : null;

            if (vm!= null)
            {
                await TabManager.OpenTab(vm, null, int.MinValue);
                return;
            }

            vm = TabManager.GetPoppedOutTab(type, id) as IEditViewModel;

            if (vm != null)
            {
                await TabManager.ActivatePoppedOutTab(vm);
                return;
            }
            
            vm = new LabelEditViewModel
                { TabManager = TabManager };

            // The tab is opened before the entity loads. A security failure while loading is
            // tracked, shown to the user in a message box, and the freshly opened tab is closed
            // again. Any other exception propagates.
            await TabManager.OpenTab(vm, BestmixDomainType.Label, id);
            try
            {
                await vm.OpenEntity(id);
            }
            catch (NorrorelException ex) when (ex.Code == NorrorelExceptionCode.Security)
            {
                NorrorelTracker.TrackException(ex);
                DialogProvider.ShowMessageBox(vm, ex.DescriptionToken, ex.MessageToken,
                    MsgBoxButton.Ok, MsgBoxImage.Error);
                await vm.TryCloseAsync();
            }
        }
        
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Declaration;

        public Dictionary<int, List<DomainObjects.DeclarationIngredient>>
            DeclarationIngredientsByDeclarationSetId
        {
            get => _declarationIngredientsByDeclarationSetId;
            set
            {
                if (Equals(_declarationIngredientsByDeclarationSetId, value))
                    return;
                _declarationIngredientsByDeclarationSetId = value;
                OnPropertyChanged(nameof(DeclarationIngredientsByDeclarationSetId));
            }
        }
        
        public Dictionary<int, List<DomainObjects.DeclarationCategory>>
            DeclarationCategoriesByDeclarationSetId
        {
            get => _declarationCategoriesByDeclarationSetId;
            set
            {
                if (Equals(_declarationCategoriesByDeclarationSetId, value))
                    return;
                _declarationCategoriesByDeclarationSetId = value;
                OnPropertyChanged(nameof(DeclarationCategoriesByDeclarationSetId));
            }
        }

        /// <summary>
        /// Shows a hint to pick an entry in the left pane when the tree has rows, with the
        /// label-definition type name in lower case inside the hint. With no rows it shows an empty
        /// token.
        /// </summary>
        public override NorrorelTranslateToken NoDetailsToken
        {
            get
            {
                if (!TreeViewRows.IsNullOrEmpty())
                    return BestmixToken.Field_ClickInTheLeftPaneOnCompositionComponent.WithParamsToLower(BestmixDomainType.LabelDefinition.TranslateToken);

                return NorrorelTranslateToken.Empty;
            }
        }
        
        /// <summary>
        /// Exposes the setting key so InitializeListOfIngredients can build the product-category
        /// key from its name.
        /// </summary>
        public NorrorelUserSettingKey Product_ListOfIngredientsViewKey => UserSettingKey.Product_ListOfIngredientsView;
        
        public IControlUserSetting? ListOfIngredientsViewUserSettings
        {
            get => _productListOfIngredientsViewUserSettings;
            set
            {
                if (Equals(_productListOfIngredientsViewUserSettings, value))
                    return;
                _productListOfIngredientsViewUserSettings = value;
                OnPropertyChanged(nameof(ListOfIngredientsViewUserSettings));
            }
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                    return;
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }
        
        public int PreviousSelectedTabIndex
        {
            get => _previousSelectedTabIndex;
            set
            {
                if (_previousSelectedTabIndex == value)
                    return;
                _previousSelectedTabIndex = value;
                OnPropertyChanged(nameof(PreviousSelectedTabIndex));
            }
        }

        public ProductDeclarationViewModel(ITabManager tabManager)
        {
            TabManager = tabManager;
        }
        
        /// <summary>
        /// The base initialization runs first. Setting the current tab to labels and the previous
        /// one to ingredients means the first tab-change call loads the labels and has no
        /// labels-grid settings to save.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            SelectedTabIndex = TabIndexLabels;
            PreviousSelectedTabIndex = TabIndexListOfIngredients;
            OnSelectedTabIndexChanged();
        }

        /// <summary>
        /// Called on every tab switch. The caller has to set PreviousSelectedTabIndex, because this
        /// method never updates it. When the user leaves the labels tab, that grid's column layout
        /// is saved before the newly selected tab loads.
        /// </summary>
        public async void OnSelectedTabIndexChanged()
        {
            if (PreviousSelectedTabIndex == TabIndexLabels)
            {
                LabelsGridContext?.SaveUserSettings?.Invoke();
            }

            switch (SelectedTabIndex)
            {
                case TabIndexListOfIngredients:
                    await InitializeListOfIngredients();
                    break;
                case TabIndexLabels:
                    await InitializeLabels();
                    break;
            }
        }

        /// <summary>
        /// The order matters. Tree rows must exist before the navigation context, the declaration
        /// lookups and the initial selection can use them. The declaration dictionaries must be
        /// filled before the selection builds detail rows, because the overlays read them.
        /// </summary>
        private async Task InitializeListOfIngredients()
        {
            if (_listOfIngredientsLoaded)
                return;
            
            // The ingredients view setting is stored under the product category, using the name of
            // Product_ListOfIngredientsViewKey.
            ListOfIngredientsViewUserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(
                    NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Product, Product_ListOfIngredientsViewKey.Name));
            
            await GetOrCreateTreeViewRows();
            CreateListIngredientNavigationContext();
            await GetDeclarationIngredientAndCategoriesById();
            await SelectInitialRow();
            SelectedLabelingComponent = await GetOrCreateLabelingComponent();

            _listOfIngredientsLoaded = true;
        }

        /// <summary>
        /// Groups tree rows by label definition, declaration set and alternative set, and keeps
        /// only groups that contain child nodes. It then fetches ingredients and categories for the
        /// declaration sets of those children in a single server call.
        /// </summary>
        private async Task GetDeclarationIngredientAndCategoriesById()
        {
            var groups = TreeViewRows.GroupBy(tvr => new { tvr.LabelDefinitionId, tvr.DeclarationSetId, tvr.AlternativeSetId });

            var roots = new Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();
            
            foreach (var group in groups)
            {
                // A group with no child node contributes no declaration set ids.
                var childs = group.Where(g => g.IsChildNode).ToList();
                
                if (childs.Count == 0)
                    continue;
                
                roots.Add(group.FirstOrDefault(g => !g.IsChildNode), childs.ToList());
            }

            // Adds one entry per child row, so a declaration set id repeats when a group has
            // several children. Each child row is expected to carry a DeclarationSetId.
            var declarationSetIds = roots.SelectMany(x => x.Value).Select(x => x.DeclarationSetId.Value)
                .ToList();
            
            var result = (await ExecuteFunction(
                    ApiFunctions.ApiFunction.RecipeGetDeclarationIngredientAndCategories,
                    new DomainObjects.Formulas.Recipe(),
                    new RecipeGetDeclarationIngredientAndCategoriesArg(declarationSetIds)))
                .Result.Json
                .FromJson<RecipeGetDeclarationIngredientAndCategoriesResult>();
            
            DeclarationIngredientsByDeclarationSetId = result.DeclarationIngredientsByDeclarationSetId;

            DeclarationCategoriesByDeclarationSetId = result.DeclarationCategoriesByDeclarationSetId;
        }
        
        /// <summary>
        /// Rescales the visible values so they add up to 100. For example, an actual total of 80
        /// gives a factor of 1.25, so a row showing 40 becomes 50. Extra-constraint rows and rows
        /// marked Remove are left unchanged. Afterwards the visual total and the priority checks
        /// are recalculated from the new values.
        /// </summary>
        protected override void RecalculateToHundred()
        {
            var factor = 100 / CurrentActualTotal;
            var factorForNonWaterHydratedValue = 100 / CurrentActualTotalForNonWaterHydrated;
            var factorForNonWaterValue = 100 / CurrentActualTotalForNonWater;
            
            ListOfIngredientDetailRows
                .Where(x => !x.IsExtraConstraintInformationRow && !x.Remove.Value)
                .ForEach(x => { x.VisualValue *= factor; x.VisualNonHydratedValue *=factor; x.VisualNonWaterHydratedValue *= factorForNonWaterHydratedValue; });

            CalculateCurrentVisualTotal();
            CheckPriorityViolations();
        }
        
        /// <summary>
        /// The tree reads TreeViewRows lazily. Selection changes go to the non-forced handler, so
        /// selecting the row that is already current does nothing.
        /// </summary>
        private void CreateListIngredientNavigationContext()
        {
            var ctx = GridContextBuilder.CreateTreeContext<ListIngredientsSettingsLabelDefinitionTreeViewRow>();
            ctx.DynamicItems = () => TreeViewRows;
            ctx.SelectedItemChanged = SelectedHierarchyItemChanged;
            ListIngredientNavigationContext = ctx;
        }
        
        /// <summary>
        /// Sends the entity's list-of-ingredients settings as JSON and receives the flat list of
        /// tree rows. Entity must already be loaded at this point.
        /// </summary>
        private async Task GetOrCreateTreeViewRows()
        {
            TreeViewRows = (await ExecuteFunction(
                        ApiFunctions.ApiFunction.ProductGetDeclarationTreeViewRows,
                        Entity,
                        new FunctionArgument().WithJsonObject(Entity!.ListIngredientsSettings)))
                    .Result.Json
                    .FromJson<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();
        }

        /// <summary>
        /// Restores the row saved in user settings. If no row matches that value, it falls back to
        /// the first row that has a parent.
        /// </summary>
        private async Task SelectInitialRow()
        {
            var userSettingValue = UserSettingsService.Data.GetValueForKey(
                UserSettingKey.Product_Edit_Declaration_TreeView.Name) ?? string.Empty;

            var selectedTreeViewRow = TreeViewRows.FirstOrDefault(tvr => tvr.UserSettingValue == userSettingValue) ??
                                      TreeViewRows.FirstOrDefault(x => x.ParentId.HasValue);

            ListIngredientNavigationContext!.SelectedItem = selectedTreeViewRow;

            // Forced, so the details are built even when the restored row equals the current
            // selection.
            await SelectedHierarchyItemChanged(selectedTreeViewRow, force: true);
        }
        
        private async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow? arg)
        {
            await SelectedHierarchyItemChanged(arg, false);
        }
        
        /// <summary>
        /// Updates the details pane for a newly selected tree row. Unless forced, it returns early
        /// when the row's UserSettingValue matches the current selection.
        /// </summary>
        private async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow? arg, bool force)
        {
            if (arg == null)
                return;

            if (!force && arg.UserSettingValue == SelectedTreeViewRow?.UserSettingValue)
                return;
            
            // Must be assigned before GetOrCreateLabelingComponent, which reads
            // SelectedTreeViewRow.
            SelectedTreeViewRow = arg;

            SelectedLabelingComponent = await GetOrCreateLabelingComponent();

            if (IsDetailsVisible)
            {
                // Both grids save their column layout before the rows and grid contexts are
                // rebuilt, so the user's layout survives the rebuild.
                DetailsGridContext?.SaveUserSettings?.Invoke();
                DetailsGridContextWithGridBands?.SaveUserSettings?.Invoke();
                
                CreateDetailRows();
                
                CalculateCurrentVisualTotal();
                
                IsUseForOptimizationChecked = SelectedLabelingComponent.UseForOptimization;
                
                // The RehydratedWeightOverTotalRehydratedWeight quid rule uses the grid with
                // bands. Every other rule uses the plain details grid.
                if (SelectedLabelingComponent.QuidRule !=BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name)
                    DetailsGridContext = CreateDetailsGridContext();
                else
                    DetailsGridContextWithGridBands = CreateDetailsGridContext();
            }

            // Saves the selected row's key so SelectInitialRow can restore it next time.
            if (arg != null)
                UserSettingsService.Data.SetValueForKey(UserSettingKey.Product_Edit_Declaration_TreeView.Name,
                    arg.UserSettingValue);
        }
        
        /// <summary>
        /// A row with a layout component shows the details pane and fetches or creates its labeling
        /// setting from the server. A root row with no layout component hides the pane. A child row
        /// without one leaves the pane's visibility unchanged. In both of those cases an empty
        /// default component is returned.
        /// </summary>
        private async Task<LabelingComponentDto> GetOrCreateLabelingComponent()
        {
            var result = new LabelingComponentDto();

            if (SelectedTreeViewRow != null)
            {
                if (SelectedTreeViewRow.LayoutComponentId.HasValue)
                {
                    IsDetailsVisible = true;
                    result = (await ExecuteSharedFunction(
                        SharedFunctions.SharedFunction.RecipeGetOrCreateLabelingSettingComponent,
                        Entity,
                        new FunctionArgument().WithInt(SelectedTreeViewRow.LayoutComponentId.Value).WithJsonObject(SelectedTreeViewRow)))
                        .Result.Json
                        .FromJson<LabelingComponentDto>();
                } else if (!SelectedTreeViewRow.ParentId.HasValue)
                {
                    IsDetailsVisible = false;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Builds the editable detail rows for the selected child row. Root rows are ignored.
        /// </summary>
        private void CreateDetailRows()
        {
            if (SelectedTreeViewRow?.ParentId == null)
                return;

            var currentLabelingListOfIngredientDetails = GetDetailsSelectedRowFromBlob();

            // With no stored details, the grid is emptied rather than left showing rows from the
            // previous selection.
            if (currentLabelingListOfIngredientDetails == null || currentLabelingListOfIngredientDetails.DetailRows == null|| currentLabelingListOfIngredientDetails.DetailRows.Count == 0)
            {
                ListOfIngredientDetailRows.Clear();
                return;
            }

            // The rows are also cleared when the user cannot read the declaration set, or the
            // alternative set when one is assigned.
            if (!SelectedTreeViewRow.DeclarationSet.HasReadPermission || (SelectedTreeViewRow.AlternativeSetId.HasValue && !SelectedTreeViewRow.AlternativeSet.HasReadPermission))
            {
                ListOfIngredientDetailRows.Clear();
                return;
            }

            var newListOfIngredientDetailRows = new NorrorelObservableCollection<ListOfIngredientDetailRow>();

            // Rows without a value are dropped, and the rest are sorted by value, highest first.
            var rows = currentLabelingListOfIngredientDetails.DetailRows.Where(x => x.Value.HasValue)
                .OrderByDescending(x => x.Value).ToList();

            // Collects the priority ids from every stored row, including rows dropped above, so
            // that each priority gets an extra-constraint cell.
            var priorityIds =
                currentLabelingListOfIngredientDetails.DetailRows.SelectMany(x => x.Priorities).Select(x => x.Id)
                    .ToHashSet();

            // Finds the entity's declaration settings for this declaration set. They are used to
            // mark rows that are declared as a product.
            var recipeDeclarationValue =
                ((Bestmix.Domain.DomainObjects.Formulas.Formula)this.Entity).RecipeDeclarationSettings
                .FirstOrDefault(x => x.DeclarationSetId == SelectedTreeViewRow.DeclarationSetId);
            
            foreach (var row in rows)
            {
                var detailRow = CreateDetailRow(row, priorityIds);
                
                var recipeDeclarationCompositionValue = recipeDeclarationValue?.RecipeDeclarationCompositionValues
                    .FirstOrDefault(x => x.MaterialTypedId == row.MaterialTypedId && x.Parent == row.Parent)?.DeclareAsName;

                // A row counts as declared as product only when the composition value for the same
                // material and parent names Product. ApplyOverlaysForCompositionRows then locks
                // that row's split category.
                if (recipeDeclarationCompositionValue != null
                    && recipeDeclarationCompositionValue == NorrorelEnums.RecipeDeclarationDeclareAs.Product.Name)
                {
                    detailRow.DeclaredAsProductRow = true;
                }
                
                newListOfIngredientDetailRows.Add(detailRow);
            }
            
            // Extra-constraint rows are not added under the IngoingWeightOverEvaporatedWeight quid
            // rule.
            if (SelectedLabelingComponent.QuidRule != BestmixQuidRule.IngoingWeightOverEvaporatedWeight.Name)
            {
                var extraConstraints = currentLabelingListOfIngredientDetails.ExtraConstraints
                    .OrderByDescending(x => x.PriorityId).ToList();

                newListOfIngredientDetailRows.AddRange(CreateRowsWithExtraConstraints(
                    currentLabelingListOfIngredientDetails, priorityIds));
            }

            // The new collection replaces the old one before overlays run, because the overlays
            // and totals read ListOfIngredientDetailRows.
            ListOfIngredientDetailRows = newListOfIngredientDetailRows;
            
            ApplyOverlays();
            CalculateCurrentActualTotal();
            
            // RecalculateToHundred already runs the priority check, so only the other branch calls
            // it directly.
            if (currentLabelingListOfIngredientDetails.RecalculateToHundred)
                RecalculateToHundred();
            else
                CheckPriorityViolations();
        }

        /// <summary>
        /// Adds one column per priority. Its value, data type and decimal count are read from that
        /// priority's entry in each row's Priorities. The column cannot be sorted or moved. When
        /// the base class has created a rehydrated band, the column is placed in it.
        /// </summary>
        protected override void CreatePriorityColumn(NorrorelGridContext<ListOfIngredientDetailRow> ctx, int priorityId)
        {
            var gridField = ctx.AddFieldVariableType(PriorityColumnNameIdentifier,
                BestmixToken.Field_PriorityWithId.WithParams(priorityId),
                row => row.Priorities[priorityId].Value,
                row => row.Priorities[priorityId].DataType,
                null,
                numberOfDecimalsBindingPath: row => row.Priorities[priorityId].NumberOfDecimals);

            gridField.IsSortable = false;
            gridField.AllowMoving = false;

            if (_rehydratedGridBand != null)
                gridField.Band = _rehydratedGridBand;
            
            ctx?.ForceGridFieldChange();
        }
        
        /// <summary>
        /// Starts with the two placeholder rows. They are filled from the stored extra constraints
        /// when there are any. Otherwise default constraints are created for every priority id.
        /// </summary>
        private List<ListOfIngredientDetailRow> CreateRowsWithExtraConstraints(LabelingListOfIngredientsDetails currentLabelingListOfIngredientDetails,  HashSet<int> priorityIds)
        {
            var existingMinimmumDifferencePercExtraConstraints = currentLabelingListOfIngredientDetails.ExtraConstraints
                .OrderByDescending(x => x.PriorityId).ToList();
            
            var extraConstraintDetailRows = CreateDummyExtraConstraintDetailRows();

            if (existingMinimmumDifferencePercExtraConstraints.Any())
            {
                CreateRowsForExistingExtraConstraints(existingMinimmumDifferencePercExtraConstraints, extraConstraintDetailRows);
            }
            else
            {
                CreateRowsForExistingPriorities(currentLabelingListOfIngredientDetails, priorityIds, existingMinimmumDifferencePercExtraConstraints, extraConstraintDetailRows);
            }
            
            return extraConstraintDetailRows;
        }

        /// <summary>
        /// Each constraint adds a read-only numeric cell with 4 decimals to every placeholder row.
        /// Only the minimum-difference row gets an editable cell, holding the constraint's value. A
        /// missing value is first set to 0 on the constraint itself, so the cell and the stored
        /// constraint agree.
        /// </summary>
        private void CreateRowsForExistingExtraConstraints(List<LabelingListOfIngredientDetailExtraConstraint> extraConstraints, List<ListOfIngredientDetailRow> extraConstraintDetailRows)
        {
            foreach (var extraConstraint in extraConstraints)
            {
                foreach (var row in extraConstraintDetailRows)
                {
                    row.Priorities.Add(extraConstraint.PriorityId,
                        new PriorityData { DataType = NorrorelDataType.Numeric, NumberOfDecimals = 4, IsReadOnly = true});

                    if (row.ExtraConstraintTypeName == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue)
                    {
                        row.Priorities[extraConstraint.PriorityId].IsReadOnly = false;
                        extraConstraint.VisualMinimumDifferencePerc ??= 0;
                        row.Priorities[extraConstraint.PriorityId].Value = extraConstraint.VisualMinimumDifferencePerc;
                    }
                }
            }
        }

        /// <summary>
        /// Used when no extra constraints are stored. Each priority gets a new constraint with a
        /// minimum difference of 0 and an editable cell on the minimum-difference row. The blank
        /// placeholder row gets no cells here.
        /// </summary>
        private void CreateRowsForExistingPriorities(LabelingListOfIngredientsDetails currentLabelingListOfIngredientDetails, HashSet<int> priorityIds, List<LabelingListOfIngredientDetailExtraConstraint> extraConstraints, List<ListOfIngredientDetailRow> extraConstraintDetailRows)
        {
            // With no priorities there is nothing to constrain, so the stored details stay
            // untouched.
            if (!priorityIds.Any())
                return;
            
            var applicationSettings = new ApplicationSettings(SharedBusinessServices.Context);
            
            var defaultDifferencePerc = 0d;
            
            foreach (var priorityId in priorityIds)
            {
                extraConstraints.Add(new LabelingListOfIngredientDetailExtraConstraint
                {
                    PriorityId = priorityId,
                    VisualMinimumDifferencePerc = defaultDifferencePerc
                });

                // Finds the placeholder row whose description matches the minimum-difference
                // token. First throws if no row matches.
                var row = extraConstraintDetailRows.First(x => x.AlternativeSetDescription == BestmixToken.Field_MinimumDifferencePerc);
                
                row.Priorities.Add(priorityId,
                    new PriorityData { DataType = NorrorelDataType.Numeric, NumberOfDecimals = 4, IsReadOnly = true});
                    
                row.Priorities[priorityId].IsReadOnly = false;
                row.Priorities[priorityId].Value = defaultDifferencePerc;
            }
            
            // The new constraints are appended to the details object. Later reads of the same
            // object then take the existing-constraints path.
            currentLabelingListOfIngredientDetails.ExtraConstraints.AddRange(extraConstraints);
        }

        /// <summary>
        /// Creates two placeholder rows: one with an empty description and one labelled with the
        /// minimum-difference token. Their keys and material ids are int.MinValue and int.MinValue
        /// + 1, and their display sequence is 0 and 1. They are flagged as extra-constraint rows,
        /// so totals and overlays skip them.
        /// </summary>
        private List<ListOfIngredientDetailRow> CreateDummyExtraConstraintDetailRows()
        {
            var i = 0;
            
            List<ListOfIngredientDetailRow> rows = new List<ListOfIngredientDetailRow>();
            
            var extraConstraintTypes = new List<NorrorelTranslateToken>() {
                new BestmixToken() { TokenTranslatedValue = string.Empty },
                BestmixToken.Field_MinimumDifferencePerc
            };

            foreach (var extraConstraintType in extraConstraintTypes)
            {
                rows.Add(new ListOfIngredientDetailRow
                {
                    ParentHierarchicalKey = null,
                    HierarchicalKey = (int.MinValue + i).ToString(),
                    MaterialId = int.MinValue + i,
                    MaterialTypeName = string.Empty,
                    AlternativeSetDescription = extraConstraintType.TokenTranslatedValue,
                    IsExtraConstraintInformationRow = true,
                    ExtraConstraintTypeName = extraConstraintType.TokenDefaultValue ?? string.Empty,
                    DisplaySequence = i
                });

                i++;
            }

            return rows;
        }
        
        /// <summary>
        /// Ingredients, categories and composition rows are handled in that order. Each method
        /// filters for its own kind of row.
        /// </summary>
        protected override void ApplyOverlays()
        {
            ApplyOverlaysForDeclarationIngredients();
            ApplyOverlaysForDeclarationCategories();
            ApplyOverlaysForCompositionRows();
        }

        /// <summary>
        /// For each plain ingredient row, finds the declaration ingredient by material id within
        /// the selected component's declaration set, then its overlay for the selected alternative
        /// set.
        /// </summary>
        protected override void ApplyOverlaysForDeclarationIngredients()
        {
            foreach (var ingredientRow in ListOfIngredientDetailRows.Where(x =>
                         x.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name &&
                         !x.IsExtraConstraintInformationRow &&
                         !x.CompositionRow))
            {
                var ingredient = _declarationIngredientsByDeclarationSetId
                        ?.GetValueForKey(SelectedLabelingComponent.DeclarationSetId)
                        ?.FirstOrDefault(x => x.Id == ingredientRow.MaterialId);

                var ingredientOverlay = ingredient?.AlternativeSetOverlays.FirstOrDefault(x => x.Id == SelectedLabelingComponent.AlternativeSetId);
                
                // An overlay description replaces the row's text. The ingredient's own
                // allergen-highlight flag takes precedence, and the overlay's flag is used only
                // when that is null.
                if (ingredientOverlay?.Description != null)
                {
                    ingredientRow.AlternativeSetDescription = ingredientOverlay.Description.Text;
                    ingredientRow.FullAllergenHighlight = ingredient?.FullAllergenHighlight ?? ((ingredientOverlay != null &&
                                                                                                 !ingredientOverlay
                                                                                                     .Description
                                                                                                     .IsNullOrEmpty()) &&
                                                                                                (ingredientOverlay
                                                                                                    ?.FullAllergenHighlight ??
                                                                                                 false));
                }
                
                ApplyPrintValue(ingredientRow, ingredient);

                ApplyRemoveForDeclarationIngredient(ingredientRow, ingredient, ingredientOverlay);

                ApplySplitCategoryForDeclarationIngredient(ingredientRow);
                
                // The overlay's threshold is used when it defines one. Otherwise the ingredient's
                // threshold and action apply.
                ApplyThresholdAndActionForIngredient(ingredientRow, ingredientOverlay?.Threshold != null ? ingredientOverlay : ingredient);
            }
        }

        /// <summary>
        /// Works like the ingredient pass, but for category rows. Here the split category also
        /// depends on the category and its overlay.
        /// </summary>
        protected override void ApplyOverlaysForDeclarationCategories()
        {
            foreach (var categoryRow in ListOfIngredientDetailRows.Where(x =>
                         x.MaterialTypeName == BestmixDomainType.DeclarationCategory.Name &&
                         !x.IsExtraConstraintInformationRow && !x.CompositionRow))
            {
                var category = _declarationCategoriesByDeclarationSetId
                    ?.GetValueForKey(SelectedLabelingComponent.DeclarationSetId)
                    ?.FirstOrDefault(x => x.Id == categoryRow.MaterialId);

                var categoryOverlay = category?.AlternativeSetOverlays.FirstOrDefault(x => x.Id == SelectedLabelingComponent.AlternativeSetId);

                if (categoryOverlay?.Description != null)
                {
                    categoryRow.AlternativeSetDescription = categoryOverlay.Description.Text;
                    categoryRow.FullAllergenHighlight = category?.FullAllergenHighlight ??((categoryOverlay != null &&
                                                                         !categoryOverlay.Description
                                                                             .IsNullOrEmpty()) &&
                                                                        (categoryOverlay
                                                                            ?.FullAllergenHighlight ?? false));
                }
                
                ApplyPrintValue(categoryRow, category);
                ApplyRemoveForDeclarationCategory(categoryRow, category);
                ApplySplitCategoryForDeclarationCategory(categoryRow, category, categoryOverlay);
                ApplyThresholdAndActionForCategory(categoryRow, categoryOverlay?.Threshold != null ? categoryOverlay : category);
            }
        }
        
        /// <summary>
        /// Composition rows are matched on VisualMaterialId rather than MaterialId. Their allergen
        /// highlight is on when either the ingredient or a described overlay asks for it.
        /// </summary>
        protected override void ApplyOverlaysForCompositionRows()
        {
            foreach (var compositionRow in ListOfIngredientDetailRows.Where(x => x.CompositionRow && !x.IsExtraConstraintInformationRow))
            {
                var ingredient = _declarationIngredientsByDeclarationSetId
                    ?.GetValueForKey(SelectedLabelingComponent.DeclarationSetId)
                    ?.FirstOrDefault(x => x.Id == compositionRow.VisualMaterialId);

                var ingredientOverlay = ingredient?.AlternativeSetOverlays.FirstOrDefault(x => x.Id == SelectedLabelingComponent.AlternativeSetId);

                if (ingredientOverlay?.Description != null)
                {
                    compositionRow.AlternativeSetDescription = ingredientOverlay.Description.Text;
                    compositionRow.FullAllergenHighlight = ingredient.FullAllergenHighlight || ((ingredientOverlay != null &&
                                                                                                 !ingredientOverlay
                                                                                                     .Description
                                                                                                     .IsNullOrEmpty()) &&
                                                                                                (ingredientOverlay
                                                                                                    ?.FullAllergenHighlight ??
                                                                                                 false));
                }
                
                ApplyPrintValue(compositionRow, ingredient);

                ApplyRemoveForDeclarationIngredient(compositionRow, ingredient);

                // A row declared as product always splits, cannot be changed by the user, and
                // disables its child rows.
                if (compositionRow.DeclaredAsProductRow)
                {
                    compositionRow.SplitCategory = true;
                    compositionRow.DisableSplitCategory = true;
                    compositionRow.HasSetSplitCategory = false;
                    this.DisableChildRows(compositionRow);
                }
                else
                {
                    ApplySplitCategoryForDeclarationIngredient(compositionRow);
                }
                
                ApplyThresholdAndActionForIngredient(compositionRow, ingredientOverlay?.Threshold != null ? ingredientOverlay : ingredient);
            }
        }

        /// <summary>
        /// Resets the split category to its default. Category rows take the value derived from
        /// their category and overlay. Composition rows take the labeling component's setting. The
        /// edit handler runs for each row, and then HasSetSplitCategory is cleared so the value
        /// counts as a default rather than a user choice.
        /// </summary>
        protected override void ApplyDefaultSplitCategory(IEnumerable<ListOfIngredientDetailRow> rows)
        {
            foreach (var row in rows.Where(x => !x.IsDeclarationIngredientRow && x.DeclarationCategoryId != null))
            {
                var category = _declarationCategoriesByDeclarationSetId
                    .GetValueForKey(SelectedLabelingComponent.DeclarationSetId)
                    .FirstOrDefault(x => x.Id == row.DeclarationCategoryId.Value);
                
                var categoryOverlay = category.AlternativeSetOverlays.FirstOrDefault(x => x.Id == SelectedLabelingComponent.AlternativeSetId);
                
                row.SplitCategory = GetSplitCategoryValue(row, category, categoryOverlay);
                
                OnSplitCategoryEdited(new RowCellValue(row, null));
                
                row.HasSetSplitCategory = false;
                
                row.NotifyOfPropertyChange(nameof(ListOfIngredientDetailRow.SplitCategory));
            }
            
            // This loop runs last. A composition row that also matched the first filter therefore
            // ends up with the component's value.
            foreach (var row in rows.Where(x => x.CompositionRow))
            {
                row.SplitCategory = SelectedLabelingComponent.SplitCategory;
                
                OnSplitCategoryEdited(new RowCellValue(row, null));
                
                row.HasSetSplitCategory = false;
                
                row.NotifyOfPropertyChange(nameof(ListOfIngredientDetailRow.SplitCategory));
            }
        }
    }
}
