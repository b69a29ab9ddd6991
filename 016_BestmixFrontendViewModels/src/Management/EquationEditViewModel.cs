/*
 * Backs the edit screen for a script-based equation entity: a header form, an equation tab with a
 * script editor, a tree of functions and references, a picker for the entity to debug against, an
 * output log, and a tab that lists the entities the script uses. After the entity opens, the
 * stored script is copied into the editor, product masters are loaded for product equations, the
 * folder filter is built and the tree is then built from it, and a script runtime is created. The
 * editor and the entity share the script text, and UpdateEntity copies it one way or the other
 * before validation, before pending-change checks and after opening. Validation runs a helper's
 * pre and post checks with a server-side reference update between them. Calculation validates
 * first, then executes on the server against the chosen debug entity and fills the output log.
 */
using System.Linq.Expressions;
using System.Net.Http;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos.Equations;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Frontend.ViewModels.Reporting;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Management;

/// <summary>
/// Edits an Equation and also serves the tab-error validation and product master/version selection
/// contracts; the product members below feed the generic product selection fields built in
/// CreateProductSelectionFormContext.
/// </summary>
public class EquationEditViewModel
    : EditViewModelBase<Equation>
        , IHasTabIndexValidation
        , IHasVersionLinkedToProduct
        , IHasIncludedProductionOrders
        , IHasProductMasters
{
    /// <summary>
    /// Gates most of the equation tab: editor sync in UpdateEntity, validation, the run, validate
    /// and full-screen commands, and FendaLinViewModel all check it.
    /// </summary>
    public bool EquationVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.Equation_TabEquation);

    public bool UsedItemsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.Equation_TabUsedItems);

    /// <summary>
    /// Holds one of the TabIndex constants below; TabChanged and GetFieldsOnTab compare it against
    /// them.
    /// </summary>
    private int _selectedTabIndex;
    public int SelectedTabIndex {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value)
                return;
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    public IControlUserSetting EquationDockUserSettings
    {
        get => _equationDockUserSettings;
        private set
        {
            if (Equals(_equationDockUserSettings, value))
                return;
            _equationDockUserSettings = value;
            OnPropertyChanged(nameof(EquationDockUserSettings));
        }
    }
    
    public IControlUserSetting EquationGridUserSettings
    {
        get => _equationGridUserSettings;
        set
        {
            if (Equals(_equationGridUserSettings, value))
                return;
            _equationGridUserSettings = value;
            OnPropertyChanged(nameof(EquationGridUserSettings));
        }
    }
    
    public IControlUserSetting EquationOverallGridUserSettings
    {
        get => _equationOverallGridUserSettings;
        set
        {
            if (Equals(_equationOverallGridUserSettings, value))
                return;
            _equationOverallGridUserSettings = value;
            OnPropertyChanged(nameof(EquationOverallGridUserSettings));
        }
    }
    
    private ApplicationSettings ApplicationSettings
    {
        get => _applicationSettings;
        set
        {
            if (Equals(_applicationSettings, value))
                return;
            _applicationSettings = value;
            OnPropertyChanged(nameof(ApplicationSettings));
        }
    }

    /// <summary>
    /// Tab positions must match the order of the tabs in the view: 0 is the header form, 1 the
    /// script editor with the debug selection, 2 the used-entities grid.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexEquation = 1;
    private const int TabIndexUsedEntities = 2;

    /// <summary>
    /// Rebuilt by RefreshTreeItems whenever the parameter list is reloaded; selecting a node routes
    /// through ChangeContext.
    /// </summary>
    public NorrorelGridContext<EquationIndexTreeNode>? TreeItems
    {
        get => _treeItems;
        set
        {
            if (Equals(_treeItems, value))
                return;
            _treeItems = value;
            OnPropertyChanged(nameof(TreeItems));
        }
    }

    /// <summary>
    /// Only set for tree nodes of type SelectFromListItems; its OnItemSelected callback is rewired
    /// by SubscribeToItemSelected on each such selection.
    /// </summary>
    public IViewModelWithSelectedItem? SelectFromListPane
    {
        get => _selectFromListPane;
        set
        {
            if (Equals(_selectFromListPane, value))
                return;
            _selectFromListPane = value;
            OnPropertyChanged(nameof(SelectFromListPane));
        }
    }
    
    public EquationIndexTreeNode? SelectedTreeItem
    {
        get => _selectedTreeItem;
        set
        {
            if (Equals(_selectedTreeItem, value))
                return;
            _selectedTreeItem = value;
            OnPropertyChanged(nameof(SelectedTreeItem));
        }
    }

    public INorrorelGridContext? CodeDescrGridContext
    {
        get => _codeDescrGridContext;
        set
        {
            if (Equals(_codeDescrGridContext, value))
                return;
            _codeDescrGridContext = value;
            OnPropertyChanged(nameof(CodeDescrGridContext));
        }
    }
    
    public INorrorelGridContext? UsedEntitiesGridContext
    {
        get => _usedEntitiesGridContext;
        set
        {
            if (Equals(_usedEntitiesGridContext, value))
                return;
            _usedEntitiesGridContext = value;
            OnPropertyChanged(nameof(UsedEntitiesGridContext));
        }
    }

    public INorrorelGridContext? OutputLogGridContext
    {
        get => _outputLogGridContext;
        set
        {
            if (Equals(_outputLogGridContext, value))
                return;
            _outputLogGridContext = value;
            OnPropertyChanged(nameof(OutputLogGridContext));
        }
    }

    /// <summary>
    /// Replaced, never appended to: validation sets it to the helper's log, a run sets it to the
    /// server's log, and ClearOutputLog swaps in an empty list. The grid reads it through the
    /// expression passed in OnInitialized.
    /// </summary>
    public List<NorrorelScriptLogLine> OutputLog
    {
        get => _outputLog;
        set
        {
            if (Equals(_outputLog, value))
                return;
            _outputLog = value;
            OnPropertyChanged(nameof(OutputLog));
        }
    }

    public NorrorelScriptRuntime? Runtime
    {
        get => _runtime;
        set
        {
            if (Equals(_runtime, value))
                return;
            _runtime = value;
            OnPropertyChanged(nameof(Runtime));
        }
    }

    public INorrorelScriptEditor? ScriptEditor
    {
        get => _scriptEditor;
        set
        {
            if (Equals(_scriptEditor, value))
                return;
            _scriptEditor = value;
            OnPropertyChanged(nameof(ScriptEditor));
        }
    }

    public NorrorelFormContext2<EquationEditViewModel>? SelectionFormContext
    {
        get => _selectionFormContext;
        set
        {
            if (Equals(_selectionFormContext, value))
                return;
            _selectionFormContext = value;
            OnPropertyChanged(nameof(SelectionFormContext));
        }
    }

    /// <summary>
    /// These derived values all become null when no entity is loaded, so the Is&lt;T&gt;() checks
    /// and equality tests that use them fall to their false branch.
    /// </summary>
    private NorrorelDomainType? EntityDomainType => Entity?.ForDomainType;

    private Type? EntityDomainObjectType => Entity?.ForDomainType?.DomainObjectType;

    private BestmixEquationType? EquationType => Entity?.EquationType;

    private NorrorelModel? EquationModel => Entity?.Model;

    private bool IsEquationRecipePriceCalculation => EquationType == BestmixEquationType.RecipePriceCalculation;

    public bool IsEquationRecipeMultiblendProject => EquationType == BestmixEquationType.RecipeInMultiblend;

    /// <summary>
    /// A multiblend recipe equation cannot be calculated from here, even with read access.
    /// </summary>
    public bool IsCalculateButtonAvailable => HasAccessRead && !IsEquationRecipeMultiblendProject;

    public List<NorrorelDomainType> AllDomainTypes
    {
        get => _allDomainTypes;
        set
        {
            if (Equals(_allDomainTypes, value))
                return;
            _allDomainTypes = value;
            OnPropertyChanged(nameof(AllDomainTypes));
        }
    }

    /// <summary>
    /// Exposes this view model to the editor host only when the equation tab is permitted;
    /// otherwise the host gets null.
    /// </summary>
    public INorrorelViewModel? FendaLinViewModel => EquationVisible ? this : null;

    /// <summary>
    /// Builds the parts that do not need the opened entity's script: the used-entities grid, the
    /// domain type list, the stored grid and dock layouts, and the code-description and output-log
    /// grids. Entity-dependent parts wait for OnAfterEntityOpened.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        
        CreateUsedEntitiesGridContext();
        FillDomainTypes();

        // A new equation has no script yet, so it lands on the header tab; an existing one opens
        // directly on the editor tab.
        SelectedTabIndex = IsNewlyCreatedEntity ? TabIndexGeneral : TabIndexEquation;

        EquationDockUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Equation_Edit_EquationDockUserSettings);
        EquationGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Equation_Edit_EquationGrid);
        EquationOverallGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Equation_Edit_EquationOverallGrid);

        // The lambda is stored as an expression and read later, so the grid always shows the items
        // of whatever tree node is selected at that moment; it assumes a node is selected before
        // the grid asks for items.
        CodeDescrGridContext = CreateCodeDescrGridContext(() => SelectedTreeItem!.Items, InsertScriptText);

        OutputLogGridContext = CreateOutputLogGridContext(() => OutputLog);

        ApplicationSettings = new ApplicationSettings(ClientContext);
    }

    /// <summary>
    /// Each editor call is wrapped on its own, so a failing Shutdown still lets Disconnect run, and
    /// neither failure stops the base cleanup.
    /// </summary>
    protected override async Task OnCleanup()
    {
        try {
            ScriptEditor?.Shutdown();
        } catch { }

        try {
            ScriptEditor?.Disconnect();
        } catch { }

        await base.OnCleanup();
    }
    
    /// <summary>
    /// The extension is called on a value that may be null when no entity or script is loaded,
    /// which is why the column is added with a null check on the result.
    /// </summary>
    private void CreateUsedEntitiesGridContext()
    {
        var context = (Entity?.EquationScript?.UsedEntities).CreateUsedEntitiesGridContext(true);
        
        // Price calculation equations get no equation display name column; every other equation
        // type gets one.
        if (!IsEquationRecipePriceCalculation) {
            context?.AddFieldLabel(NorrorelTranslateToken.Field_EquationDisplayName, x => x.EquationCode);
        }
        
        UsedEntitiesGridContext = context;
    }

    /// <summary>
    /// References are refreshed on the server first, so the base refresh then works with current
    /// used-entity data.
    /// </summary>
    public override async Task OnAfterEntityRefreshed()
    {
        await UpdateReferencesInEquation();
        await base.OnAfterEntityRefreshed();
    }

    /// <summary>
    /// Runs as async void from the view, so exceptions here are not observed by a caller; it only
    /// acts when the used-entities tab is chosen.
    /// </summary>
    public async void TabChanged()
    {
        // user clicks on 'equation used entities'
        if (SelectedTabIndex == TabIndexUsedEntities)
        {
            //Wait till Entity is not loading anymore, so it can be saved when we want to call the function below
            while (IsEntityOpening)
            {
                // Polls every 100 ms until the entity has finished opening; there is no timeout,
                // so the loop waits as long as opening takes.
                await Task.Delay(100);
            }

            // Refreshes the server-side reference list before the grid is rebuilt, so the tab
            // shows what the current script uses.
            await UpdateReferencesInEquation();

            CreateUsedEntitiesGridContext();
        }
    }

    /// <summary>
    /// Builds a two-column grid of code and translated description; the items expression is
    /// evaluated by the grid, not here.
    /// </summary>
    public INorrorelGridContext CreateCodeDescrGridContext(Expression<Func<IEnumerable<EquationCodeDescriptionItem>?>> dynamicItems, Action<string> insertScriptText)
    {
        var context = new NorrorelGridContext<EquationCodeDescriptionItem>
        {
            DynamicItems = dynamicItems
        };
        
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DisplayToken.TokenTranslatedValue);
        // A double-click inserts the row's snippet at the editor cursor through the supplied
        // callback; the awaited completed task only satisfies the async delegate signature.
        context.RowDoubleClicked = async item =>
        {
            insertScriptText(item.ScriptSnippet);

            await Task.FromResult(true);
        };

        // The grid starts in the empty state until a tree node supplies items.
        context.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);

        return context;
    }

    /// <summary>
    /// Columns are name, line and text, with the text column taking the remaining width; the layout
    /// is restored from and saved to a per-user setting.
    /// </summary>
    public INorrorelGridContext CreateOutputLogGridContext(Expression<Func<IEnumerable<NorrorelScriptLogLine>?>> dynamicItems)
    {
        var context = new NorrorelGridContext<NorrorelScriptLogLine>
        {
            DynamicItems = dynamicItems,
            ShowGridLines = false,
            AlternateRowColor = NorrorelColor.None,
        };
        context.AddFieldLabel(BestmixToken.Field_Equation, x => x.IndentedScriptName).WithWidthInPixels(50);

        context.AddFieldLabel(BestmixToken.Field_LineNumber, x => x.ScriptLine).WithWidthInPixels(50);
        context.AddFieldLabel(BestmixToken.Field_Log, x => x.IndentedText).WithWidthInStars(1);
        // The elapsed-time column is added only when the application runs in internal scope.
        if (NorrorelApplication.CurrentApplication.IsInternalScope)
            context.AddFieldLabel(BestmixToken.Field_ElapsedTime, x => x.ElapsedTime).WithWidthInPixels(50);

        context.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Equation_Edit_EquationOutputLogGrid);
        context.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);

        return context;
    }

    /// <summary>
    /// Tree selection callback: a null node is ignored; otherwise the node becomes the selected
    /// item and, if it is a list node, its pick-list pane is wired.
    /// </summary>
    private async Task ChangeContext(EquationIndexTreeNode? treeitem)
    {
        if (treeitem == null)
            return;

        // The busy indicator covers the selection change and pane creation and is released when
        // the using block ends.
        using (new BusyIndicator(this))
        {
            SelectedTreeItem = treeitem;
            SubscribeToItemSelected(treeitem);
        }

        await Task.FromResult(true);
    }

    /// <summary>
    /// Returns true only when both the base checks and the script validation pass. Example: base
    /// returns true, so result becomes false and validation runs; a valid script makes
    /// ValidateScript return true, result becomes false again, and the method returns true. A base
    /// failure makes result true, skips validation and returns false.
    /// </summary>
    public override async Task<bool> OnBeforeEntitySave()
    {
        // The negation turns result into a failure flag, so the script is validated only when the
        // base checks succeed.
        var result = !await base.OnBeforeEntitySave();
        if (!result)
        {
            result = !await ValidateScript(ValidateMessages.WhenErrors);
        }

        // Any failure, from the base checks or from validation, blocks the save.
        if (result)
            return false;

        return true;
    }

    /// <param name="fromFendalinToViewModel">true = view to VM, false is VM to view</param>
    public void UpdateEntity(bool fromFendalinToViewModel)
    {
        if (fromFendalinToViewModel)
        {
            // Copies the editor text into the entity; this needs ScriptEditor to be set, otherwise
            // the null-forgiving access throws.
            Entity.EquationScript.EquationScriptText = ScriptEditor!.Code;
        }
        else
        {
            // Copies the stored script into the editor, replacing whatever the editor held.
            ScriptEditor!.Code = Entity.EquationScript.EquationScriptText;
        }
    }

    /// <summary>
    /// The editor text is copied into the entity first so that unsaved edits in the editor count as
    /// pending changes.
    /// </summary>
    public override async Task<bool> HasPendingChanges()
    {
        if (EquationVisible)
            UpdateEntity(true);

        return await base.HasPendingChanges();
    }

    /// <summary>
    /// Order matters: the editor is filled from the entity, product masters are loaded, the debug
    /// selection form is built, the folder filter is prepared, and only then is the tree built,
    /// because BuildTreeItems reads _commonReferenceFoldersFilter.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        if (EquationVisible)
            UpdateEntity(false);

        // Keeps the script's domain type name equal to the equation's own domain type after each
        // open.
        Entity.EquationScript.DomainTypeName = Entity.ForDomainTypeName;

        Validator = new EquationValidator(this);
        // Product masters and the master/version lookup are loaded only for equations on the
        // Product domain type.
        if (Entity.ForDomainTypeName == BestmixDomainType.Product.Name)
        {
            var productVersions = await ApiClient.GetListObjects<ListProductMaster>();
            ProductMasters = productVersions.Where(x => x.HasReadPermission).ToList();
            
            if (Entity.DebugEntity is ListProduct product)
            {
                // Preselects the master of the current debug product; if that master is not among
                // the readable masters, it falls back to the list object cache by id.
                SelectedProductMaster = ProductMasters.FirstOrDefault(pm => pm.Id == product.ProductMasterId) ?? ApiClient.ListObjectCache.Get<ListProductMaster>(product.ProductMasterId);    
            }
        
            await FillProductVersionsLookup();
        }

        // Built after the product masters are loaded, because the product variant binds to
        // SelectedProductMaster and ProductsFromMaster.
        SelectionFormContext = await CreateSelectionFormContext();

        // Must run before RefreshTreeItems so the common reference folders in the tree are limited
        // to readable folders.
        await PrepareFolderFilter(EntityDomainType);
        
        // Parameters are fetched on each open and passed to the builders that need them.
        RefreshTreeItems(await ApiClient.GetListObjects<ListParameter>());
        // Rewires the pick-list pane in case a list node is already selected.
        SubscribeToItemSelected(SelectedTreeItem);

        // Creates the script runtime after the editor and entity are in place, since the helper is
        // given both.
        await InitializeRuntime();
    }

    /// <summary>
    /// Two assignments in a row: an empty context is set first and the built one replaces it, so
    /// the view sees two changes.
    /// </summary>
    private void RefreshTreeItems(IEnumerable<IParameter>? parameters)
    {
        this.TreeItems = new NorrorelGridContext<EquationIndexTreeNode>();
        this.TreeItems = BuildTreeItems(ChangeContext, parameters);
    }

    /// <summary>
    /// Does nothing for nodes of other types or for null; each call replaces SelectFromListPane and
    /// its callback with fresh ones for this node.
    /// </summary>
    private void SubscribeToItemSelected(EquationIndexTreeNode? treeitem)
    {
        if (treeitem?.NodeType == EquationIndexTreeNodeType.SelectFromListItems)
        {
            SelectFromListPane = (treeitem.SelectFromListCreator());
            SelectFromListPane.OnItemSelected = (o =>
            {
                var scriptTemplate = treeitem.ScriptSnippet;
                // EquationCode takes priority over Code; an object with neither gives null
                // content.
                var content = (o as IHasEquationCode)?.EquationCode ?? (o as IHasCode)?.Code;
                // The node's snippet is a format template filled with the picked code; for example
                // a template of Get({0}) with code ABC inserts Get(ABC) at the editor cursor.
                InsertScriptText($"{string.Format(scriptTemplate, content)}");
            });
        }
    }

    /// <summary>
    /// The tree is the function items first, then the type-specific items, then the reference list
    /// items sorted by SiblingPosition; which sections appear depends on the domain object type and
    /// the equation type.
    /// </summary>
    public NorrorelGridContext<EquationIndexTreeNode> BuildTreeItems(Func<EquationIndexTreeNode, Task> changeContextFunc, IEnumerable<IParameter>? parameters)
    {
        var isLabelEquation = EquationType == BestmixEquationType.LabelEquation;
        // The same generator instance is passed to every builder below, so any state it keeps
        // carries across all sections instead of restarting for each one.
        var descendantSequenceNumberGenerator =
            new EquationTreeNodeIdGenerator(start: 0, step: 20);

        var treeItems = new List<EquationIndexTreeNode>();

        treeItems.AddRange(
            EquationTreeNodeBuilder.BuildVbFunctionTreeItems(
                EntityDomainType,
                new ApplicationSettings(ClientContext),
                Permissions,
                descendantSequenceNumberGenerator,
                Entity.EquationType,
                Entity.Model));

        // EntityDomainObjectType is null when no entity is loaded, and then none of the
        // type-specific sections are added.
        if (EntityDomainObjectType.Is<Ingredient>())
        {
            treeItems.AddRange(EquationTreeNodeBuilder.BuildIngredientSpecificTreeItems(Entity, descendantSequenceNumberGenerator));
        }

        // Plain formula equations only; price calculation, multiblend and label equations get
        // their own sections further down.
        if (EntityDomainObjectType.Is<Formula>() && !IsEquationRecipePriceCalculation && !IsEquationRecipeMultiblendProject && !isLabelEquation)
        {
            treeItems.AddRange(
                EquationTreeNodeBuilder.BuildFormulaSpecificTreeItems(
                    Entity,
                    EntityDomainType,
                    EntityDomainObjectType,
                    parameters,
                    descendantSequenceNumberGenerator));
        }

        // Formula price calculation equations get this section in place of the plain formula one.
        if (EntityDomainObjectType.Is<Formula>() && IsEquationRecipePriceCalculation)
        {
            treeItems.AddRange(
                EquationTreeNodeBuilder.BuildRecipeCalculatePriceSpecificTreeItems(
                    Entity,
                    EntityDomainType,
                    EntityDomainObjectType,
                    parameters,
                    descendantSequenceNumberGenerator));
        }

        if (IsEquationRecipeMultiblendProject)
        {
            treeItems.AddRange(
                EquationTreeNodeBuilder.BuildRecipeMultiblendProjectSpecificTreeNodeBuilder(
                    Entity,
                    EntityDomainType,
                    EntityDomainObjectType,
                    parameters,
                    descendantSequenceNumberGenerator));
        }

        // Label equations get the product section whatever their domain object type.
        if (isLabelEquation)
        {
            treeItems.AddRange(EquationTreeNodeBuilder.BuildProductSpecificTreeItems(
                Entity,
                EntityDomainType,
                parameters,
                descendantSequenceNumberGenerator));
        }

        if (EntityDomainObjectType.Is<FormulaProject>())
        {
            treeItems.AddRange(
                EquationTreeNodeBuilder.BuildFormulaProjectSpecificTreeItems(
                    Entity,
                    EntityDomainType,
                    EntityDomainObjectType,
                    parameters,
                    descendantSequenceNumberGenerator));
        }

        if (EntityDomainObjectType.Is<ProductionOrder>())
        {
            treeItems.AddRange(
                EquationTreeNodeBuilder.BuildProductionOrderSpecificTreeItems(
                    Entity,
                    EntityDomainType,
                    parameters,
                    descendantSequenceNumberGenerator));
        }

        // Reference items are gathered separately so they can be sorted together before being
        // appended after the function items.
        var referenceListTreeItems = new List<EquationIndexTreeNode>();

        referenceListTreeItems.AddRange(
            EquationTreeNodeBuilder.BuildReferenceListTreeItem(descendantSequenceNumberGenerator));

        // Uses the readable-folder filter from PrepareFolderFilter; it is unset until that method
        // has run.
        referenceListTreeItems.AddRange(
            EquationTreeNodeBuilder.BuildCommonReferenceListTreeItems(
                EntityDomainType,
                EquationType,
                _commonReferenceFoldersFilter,
                descendantSequenceNumberGenerator));

        if (EntityDomainObjectType.Is<Ingredient>())
        {
            referenceListTreeItems.AddRange(
                EquationTreeNodeBuilder.BuildIngredientReferenceListTreeItems(descendantSequenceNumberGenerator));
        }

        // This condition does not exclude label equations, so a label equation on a Formula type
        // gets the product items above plus these formula references.
        if (EntityDomainObjectType.Is<Formula>() && !IsEquationRecipePriceCalculation && !IsEquationRecipeMultiblendProject)
        {
            referenceListTreeItems.AddRange(
                EquationTreeNodeBuilder.BuildFormulaReferenceListTreeItems(
                    EntityDomainObjectType,
                    descendantSequenceNumberGenerator));
        }

        if (EntityDomainObjectType.Is<Formula>() && IsEquationRecipePriceCalculation)
        {
            referenceListTreeItems.AddRange(
                EquationTreeNodeBuilder.BuildRecipeCalculatePriceReferenceListTreeItems(
                    EntityDomainObjectType,
                    descendantSequenceNumberGenerator));
        }

        if (IsEquationRecipeMultiblendProject)
        {
            referenceListTreeItems.AddRange(
                EquationTreeNodeBuilder.BuildRecipeMultiblendProjectReferenceListTreeItems(
                    EntityDomainObjectType,
                    descendantSequenceNumberGenerator));
        }

        if (EntityDomainObjectType.Is<FormulaProject>())
        {
            referenceListTreeItems.AddRange(
                EquationTreeNodeBuilder.BuildFormulaProjectReferenceListTreeItems(
                    EntityDomainObjectType,
                    descendantSequenceNumberGenerator));
        }

        if (EntityDomainObjectType.Is<ProductionOrder>())
        {
            referenceListTreeItems.AddRange(
                EquationTreeNodeBuilder.BuildProductionOrderReferenceListTreeItems(
                    descendantSequenceNumberGenerator));
        }

        // Only the reference list is sorted; the function and type-specific items keep the order
        // the builders returned.
        referenceListTreeItems = referenceListTreeItems.OrderBy(x => x.SiblingPosition).ToList();

        treeItems.AddRange(referenceListTreeItems);

        // The selection callback passed in becomes the tree's change handler, ChangeContext in
        // normal use.
        var context = GridContextBuilder.CreateTreeContext(
            treeItems,
            changeContextFunc);

        // Enables the filter row so the user can search the tree.
        context.ShowAutoFilterRow = true;

        return context;
    }
    
    // Field to store our pre-filtered folder IDs
    private NorrorelFilter<ListFolder> _commonReferenceFoldersFilter;

    /// <summary>
    /// Builds a folder filter for the common reference list that holds only the folders the user
    /// may read.
    /// </summary>
    private async Task PrepareFolderFilter(NorrorelDomainType domainType)
    {        
        // Get the actual folder type to filter for: use Recipe for Product, otherwise use the domain type itself
        var folderDomainType = domainType == BestmixDomainType.Product ? BestmixDomainType.Recipe : domainType;
        
        // Fetch only folders of the required type from the API
        var foldersOfType = await ApiClient.GetListObjects<ListFolder>(
            new ApiFilter{ { nameof(ListFolder.DomainTypeName), folderDomainType.Name } });
        
        // Filter folders by read permissions using the NorrorelPermissions security filter
        
        var accessibleFolderIds = ClientContext.Permissions.FilterFoldersForGivenDomainTypeFolderSecurityProperty(foldersOfType, folderDomainType, EntityPermission.Read, ApiClient.ListObjectCache)
            .Select(x => x.Id)
            .ToList();
        
        // Stores an id filter over the readable folders; with no readable folders the id list is
        // empty.
        _commonReferenceFoldersFilter = new NorrorelFilter<ListFolder>(x => x.Id, accessibleFolderIds);
    }

    /// <summary>
    /// Adds the header fields: read-only type, required language and unit system, currency and
    /// price weight unit shown only when the entity needs them, a read-only password flag and the
    /// model choice.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Equation> formContext)
    {
        // The three lookups are started together and awaited only when each field needs its data,
        // so the requests run at the same time.
        var getAllUnitSystemsTask = ApiClient.GetListObjects<ListUnitSystem>();
        var getAllDataLanguagesTask = ApiClient.GetListObjects<ListDataLanguage>();
        var getAllUnitsTask = ApiClient.GetListObjects<ListUnit>();

        formContext
            .AddFieldText(NorrorelTranslateToken.Field_Type, e => e.DomainSubType.DisplayValue, displayWidth: DisplayWidth.Custom300)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);

        var allDataLanguages = await getAllDataLanguagesTask;
        formContext.AddFieldForeignKeyLookup(
            this, this, NorrorelTranslateToken.Field_Language, 
            x => x.Language, allDataLanguages)
            .WithIsRequired(true);

        var allUnitSystems = await getAllUnitSystemsTask;
        // Changing the unit system also calls UnitSystemChanged, which rewires the selected list
        // node.
        formContext.AddFieldForeignKeyLookup(
            this, this, BestmixToken.Field_UnitSystem, 
            x => x.UnitSystem, allUnitSystems, 
            additionalOnSelectItemChanged: async o => await UnitSystemChanged())
            .WithIsRequired(true);

        var allUnits = await getAllUnitsTask;
        // Filters the shared unit list to currency units for this field; the next field filters
        // the same list to weight units.
        var financialUnitFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.CurrencyUnit.Name);
        formContext.AddFieldForeignKeyLookup(
            this, this, BestmixToken.Field_Currency, 
            x => x.Currency, allUnits, 
            financialUnitFilter)
            .WithDynamicIsVisible(() => Entity.HasCurrency)
            .WithDynamicIsRequired(() => Entity.HasCurrency);

        var weightUnitFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);
        formContext.AddFieldForeignKeyLookup(
            this, this, BestmixToken.Field_PriceWeightUnit, 
            x => x.PriceWeightUnit, allUnits, 
            weightUnitFilter)
            .WithDynamicIsVisible(() => Entity.HasPriceWeightUnit)
            .WithDynamicIsRequired(() => Entity.HasPriceWeightUnit);

        formContext.AddFieldCheckBox(
            NorrorelTranslateToken.Field_Password,
            x => x.HasPassword).IsReadOnly = true;
        
        // While impersonating, the impersonated user's license decides which models are offered,
        // not the signed-in user's.
        var licenseInfo = ClientContext.Session.IsRunningInImpersonationMode ? 
            ClientContext.Session.ImpersonatedPermissionInfo?.LicenseInfo :
            ClientContext.Session.PermissionInfo?.LicenseInfo;
        
        var permissions = FeatureHelper.GetPermittedModels(licenseInfo.SubscriptionPlanOptions);
        
        // The model lookup offers only the permitted models and writes the chosen enum name
        // straight into Entity.ModelName.
        formContext.AddFieldEnumLookup<Equation, NorrorelModel>(
            NorrorelTranslateToken.Field_Model, (Expression<Func<Equation, string>>)(x => x.ModelName), permissions, enumName => { Entity.ModelName = enumName; return Task.CompletedTask; }, DisplayWidth.Auto);
    }

    public override Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        // Adds a Calculate dropdown with two entries: F5 runs with logging and Shift+F5 runs
        // without. The entries are offered with read access, and the commands can run only when
        // the equation tab is permitted.
        buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Misc,
            new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate,
                    BestmixImage.Equation,
                    command: null,
                    hasAccess: () => IsCalculateButtonAvailable,
                    priority: 170)
                {
                    Type = NorrorelMenuButton.ButtonType.Dropdown
                }
                .Add(new NorrorelMenuButton(BestmixToken.Button_Equation_CalculateWithLogging, null, null,
                        hasAccess: () => HasAccessRead)
                    {
                        Command = CommandBuilder.CreateAsync(() => RunScript(true), () => EquationVisible, Key.F5, ModifierKeys.None, true)
                    })
                .Add(new NorrorelMenuButton(BestmixToken.Button_Equation_CalculateWithoutLogging, null, null,
                        hasAccess: () => HasAccessRead)
                    {
                        Command = CommandBuilder.CreateAsync(() => RunScript(false), () => EquationVisible, Key.F5, ModifierKeys.Shift, true)
                    })
        );

        // Validate shows a message on success as well as on failure, through the parameterless
        // overload.
        buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Misc,
            new NorrorelMenuButton(BestmixToken.Button_Equation_Validate,
                BestmixImage.SyntaxCheck,
                command: this.CommandBuilder.CreateAsync(ValidateScript, () => EquationVisible),
                hasAccess: () => HasAccessRead,
                priority: 171));

        // Setting a password needs update access, unlike the other buttons here, which need read
        // access.
        buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Misc,
            new NorrorelMenuButton(BestmixToken.Button_Equation_SetPassword,
                BestmixImage.ResetPassword,
                command: this.CommandBuilder.CreateAsync(SetPassword),
                hasAccess: () => HasAccessUpdate, priority: 172));

        buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Misc,
            new NorrorelMenuButton(BestmixToken.Button_EntityFullScreen,
                BestmixImage.FullScreen,
                command: this.CommandBuilder.Create(() => FullScreenEdit(), () => EquationVisible),
                hasAccess: () => HasAccessRead, priority: 173));

        return base.CustomizeGroupedButtonBar(buttonGroupsCollection);
    }

    /// <summary>
    /// Opens the full-screen editor as a window owned by this view model, passing this instance in.
    /// </summary>
    private void FullScreenEdit()
    {
        var viewModel = new EquationFullScreenEditViewModel(this);

        DialogProvider.ShowWindow(viewModel, owner: this);
    }

    /// <summary>
    /// Asks the server to refresh the references stored for the current script; it does nothing
    /// without an entity.
    /// </summary>
    private async Task UpdateReferencesInEquation()
    {
        if (Entity != null)
        {
            await ExecuteFunction(ApiFunction.UpdateReferencesInEquation, Entity);
        }
    }

    private void FillDomainTypes()
    {
        AllDomainTypes = BestmixDomainType.GetDomainTypesForEquation();
    }

    /// <summary>
    /// Adds one debug-entity lookup bound to Entity.DebugEntity for the matching domain type;
    /// Product uses a master and version pair instead, and any other domain type gets an empty
    /// form.
    /// </summary>
    private async Task<NorrorelFormContext2<EquationEditViewModel>> CreateSelectionFormContext()
    {
        var ctx = new NorrorelFormContext2<EquationEditViewModel>(this);
        // The title is a lambda, so each branch reads the translated domain type name when it
        // builds its field.
        var title = () => BestmixToken.Field_EntityForDebug_WithParams.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue);

        // Each branch loads the whole list for its type before adding the lookup; the cast in the
        // binding assumes DebugEntity is of that list type.
        if (EntityDomainType == BestmixDomainType.Ingredient) // ingredient
        {
            var listIngredients = await ApiClient.GetListObjects<ListIngredient>();
            ctx.AddFieldForeignKeyLookup<EquationEditViewModel, Equation, ListIngredient>(
                this, title(),
                x => (ListIngredient)x!.Entity.DebugEntity, listIngredients)
                .WithDisplayWidth(DisplayWidth.Custom600);
        }
        else if (EntityDomainType == BestmixDomainType.Product) // product
        {
            await CreateProductSelectionFormContext(ctx);
        }
        else if (EntityDomainType == BestmixDomainType.Recipe) // recipe
        {
            var listRecipes = await ApiClient.GetListObjects<ListRecipe>();
            ctx.AddFieldForeignKeyLookup<EquationEditViewModel, Equation, ListRecipe>(
                    this, title(),
                    x => (ListRecipe)x!.Entity.DebugEntity, listRecipes)
                .WithDisplayWidth(DisplayWidth.Custom600);
        }
        else if (EntityDomainType == BestmixDomainType.Ration) // ration
        {
            var listRations = await ApiClient.GetListObjects<ListRation>();
            ctx.AddFieldForeignKeyLookup<EquationEditViewModel, Equation, ListRation>(
                    this, title(),
                    x => (ListRation)x!.Entity.DebugEntity, listRations)
                .WithDisplayWidth(DisplayWidth.Custom600);
        }
        else if (EntityDomainType == BestmixDomainType.RecipeProject) // recipeproject
        {
            var listRecipeProject = await ApiClient.GetListObjects<ListRecipeProject>();
            ctx.AddFieldForeignKeyLookup<EquationEditViewModel, Equation, ListRecipeProject>(
                    this, title(),
                    x => (ListRecipeProject)x!.Entity.DebugEntity, listRecipeProject)
                .WithDisplayWidth(DisplayWidth.Custom600);
        }
        else if (EntityDomainType == BestmixDomainType.RationProject) // rationproject
        {
            var listRationProject = await ApiClient.GetListObjects<ListRationProject>();
            ctx.AddFieldForeignKeyLookup<EquationEditViewModel, Equation, ListRationProject>(
                    this, title(),
                    x => (ListRationProject)x!.Entity.DebugEntity, listRationProject)
                .WithDisplayWidth(DisplayWidth.Custom600);
        }
        else if (EntityDomainType == BestmixDomainType.ProductionOrder) // productionorder
        {
            var listProductionOrders = await ApiClient.GetListObjects<ListProductionOrder>();
            ctx.AddFieldForeignKeyLookup<EquationEditViewModel, Equation, ListProductionOrder>(
                    this, title(),
                    x => (ListProductionOrder)x!.Entity.DebugEntity, listProductionOrders)
                .WithDisplayWidth(DisplayWidth.Custom600);
        }
        
        return ctx;
    }
    
    /// <summary>
    /// Product is derived from this list, so its change is raised together with the list's.
    /// </summary>
    public List<ListProduct>? ProductsFromMaster
    {
        get => _productsFromMaster;
        set
        {
            if (Equals(_productsFromMaster, value))
                return;
			
            _productsFromMaster = value;
            OnPropertyChanged(nameof(Product));
            OnPropertyChanged(nameof(ProductsFromMaster));
        }
    }

    /// <summary>
    /// The current debug product, looked up by DebugEntityId in the loaded versions; null when the
    /// list is null or holds no such id.
    /// </summary>
    public ListProduct? Product => ProductsFromMaster?.FirstOrDefault(p => p.Id == Entity?.DebugEntityId);

    public List<ProductionOrder>? IncludedProductionOrders => null;
    /// <summary>
    /// The version picker stays read-only until a master is chosen.
    /// </summary>
    public bool IsVersionSelectionReadOnly => SelectedProductMaster == null; 

    /// <summary>
    /// A new filter with no conditions is returned on every read.
    /// </summary>
    public NorrorelFilter<ListProduct> ProductsFilter => new NorrorelFilter<ListProduct>();

    /// <summary>
    /// The backing field holds the selected master despite its name; the read-only flag for the
    /// version picker is raised with it.
    /// </summary>
    public ListProductMaster? SelectedProductMaster
    {
        get => _selectedProductVersion;
        set
        {
            if (Equals(_selectedProductVersion, value))
                return;
            _selectedProductVersion = value;
            OnPropertyChanged(nameof(IsVersionSelectionReadOnly));
            OnPropertyChanged(nameof(SelectedProductMaster));
        }
    }
    
    /// <summary>
    /// Master selection callback: it loads the master's versions, rejects masters with no active
    /// version, and points DebugEntityId at the active version.
    /// </summary>
    private async Task ProductMasterWasSelected(ListProductMaster? productMaster)
    {
        // Choosing the same master again, or null when none is selected, changes nothing.
        if (productMaster?.Id == SelectedProductMaster?.Id)
            return;
        
        SelectedProductMaster = productMaster;
        await FillProductVersionsLookup();
        // A master without an active version is rejected with an error and cleared, but
        // ProductsFromMaster keeps its versions, none of which is active.
        if (productMaster is not null && !ProductsFromMaster!.Any(p => p.ActiveVersion))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductMasterNoActiveProduct, BestmixToken.UILabel_NoActiveProduct, image: MsgBoxImage.Error);
            SelectedProductMaster = null;    
        }
        // Sets DebugEntityId to the first active version's id, or to null when there is none; for
        // example, a cleared master gives an empty list and a null id.
        await ExecuteFunction(NorrorelApiFunction.SetForeignKey,
            new FunctionArgument { String = nameof(Entity.DebugEntityId), Int = ProductsFromMaster!.FirstOrDefault(x => x.ActiveVersion)?.Id });
        NotifyEntityProductMasterUpdated(false);
    }

    /// <summary>
    /// Both fields are generic product selection fields bound to SelectedProductMaster, with this
    /// class's callbacks for master and version changes.
    /// </summary>
    private async Task CreateProductSelectionFormContext(NorrorelFormContext2<EquationEditViewModel> ctx)
    {
        var (productMasterField, productVersionField) = await ctx.AddGenericProductSelectionFields<EquationEditViewModel, Equation>(
            this,
            x => x.SelectedProductMaster,
            ProductMasterWasSelected,
            ProductVersionSelected);
		
        // Adjust validation behavior - make product versions optional for equations
        productMasterField.IsRequired = false;
        productVersionField.IsRequired = false;
    }
    
    /// <summary>
    /// Loads the products linked to the selected master from the server, or an empty list when no
    /// master is selected.
    /// </summary>
    private async Task FillProductVersionsLookup()
    {
        if (SelectedProductMaster is not null)
        {
            // The function runs against a new, empty Product and takes the master id as its only
            // argument; the product list comes back as JSON.
            var listOfProducts = await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Domain.DomainObjects.Formulas.Product(), new FunctionArgument().WithInt(SelectedProductMaster.Id));
            ProductsFromMaster = Norrorel.Framework.Extensions.JsonExtensions.FromJson<List<ListProduct>>(listOfProducts.Result.Json);
        }
        else
        {
            ProductsFromMaster = new List<ListProduct>();
        }
    }

    /// <summary>
    /// Version selection callback; it does nothing until the master's versions have been loaded.
    /// </summary>
    private async Task ProductVersionSelected(ListProduct? arg)
    {
        if (ProductsFromMaster is { } nonNullProductMasters)
        {
            // A null choice falls back to the first active version, so clearing the version picker
            // does not leave DebugEntityId at the old product.
            await ExecuteFunction(NorrorelApiFunction.SetForeignKey,
                new FunctionArgument { String = nameof(Entity.DebugEntityId), Int = arg?.Id ?? nonNullProductMasters.FirstOrDefault(x => x.ActiveVersion)?.Id });
            
            NotifyEntityProductVersionUpdated();    
        }
    }

    private List<ListProductMaster>? _productMasters;

    /// <summary>
    /// Gets or sets the list of product masters
    /// </summary>
    public List<ListProductMaster>? ProductMasters
    {
        get => _productMasters;
        set
        {
            if (Equals(_productMasters, value))
                return;
			
            _productMasters = value;
            OnPropertyChanged(nameof(ProductMasters));
        }
    }

    /// <summary>
    /// Raises the changes the master selection affects; the restorePrevious argument is not read
    /// here.
    /// </summary>
    public void NotifyEntityProductMasterUpdated(bool restorePrevious)
    {
        NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
        NotifyOfPropertyChange(nameof(ProductsFilter));
        NotifyOfPropertyChange(nameof(Product));
    }

    /// <summary>
    /// Raises only the Product change for a version change.
    /// </summary>
    public void NotifyEntityProductVersionUpdated()
    {
        // Only notify about Product property change, don't touch ProductsFromMaster
        NotifyOfPropertyChange(nameof(Product));
    }

    /// <summary>
    /// Always returns null.
    /// </summary>
    public IDisposable? CreateButtonBarDisabler()
    {
        return null;
    }

    private void ClearOutputLog()
    {
        OutputLog = new List<NorrorelScriptLogLine>();
    }

    private async Task ValidateScript()
    {
        await ValidateScript(ValidateMessages.Always);
    }

    /// <summary>
    /// Returns true when the script is valid or the equation tab is not permitted. The helper's
    /// checks return true when they find errors, which is why the error message is tied to a true
    /// result and the value is inverted on return.
    /// </summary>
    public async Task<bool> ValidateScript(ValidateMessages showMessage)
    {
        // Without permission for the equation tab, the script is treated as valid and not checked.
        if (!EquationVisible)
            return true;

        // The editor text is copied into the entity so the helper validates what the user sees.
        UpdateEntity(true);

        var result = false;

        // Rewires the pick-list pane for the selected node before validating.
        SubscribeToItemSelected(SelectedTreeItem);

        var validateScriptHelper = new EquationModelViewValidateScriptHelper(Entity, ClientContext, ApiClient, ScriptEditor, SharedBusinessServices);

        // Each validation creates a new runtime and replaces the one stored in Runtime.
        Runtime = await validateScriptHelper.CreateNewScriptRuntime();

        // The pre-check runs first; only when it finds no errors are references refreshed on the
        // server and the post-check run.
        result = validateScriptHelper.PreValidateScript();
        if (!result)
        {
            // References are updated between the two phases so the post-check sees the server's
            // current reference list.
            await ExecuteFunction(ApiFunction.UpdateReferencesInEquation, Entity);

            result = await validateScriptHelper.PostValidateScript(showMessage);
        }

        // Errors always show a message box; success shows one only when called with Always, so
        // saving and running stay quiet when the script is valid.
        if (result)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_Equation_Validation_Errors, BestmixToken.MsgBox_Failed, image: MsgBoxImage.Error);
        }
        else if (showMessage == ValidateMessages.Always)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_Equation_NoValidation_Errors, BestmixToken.MsgBox_Success, image: MsgBoxImage.Information);
        }

        // The log is taken from the helper after the message box, whichever phases ran.
        OutputLog = validateScriptHelper.OutputLog;

        return !result;
    }

    /// <summary>
    /// Runs the equation on the server against the chosen debug entity and shows the returned log.
    /// </summary>
    private async Task RunScript(bool loggingEnabled)
    {
        // Without a debug entity there is nothing to calculate against, so the user is asked to
        // pick one and the run stops.
        if (Entity?.DebugEntityId is null)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_Equation_SelectDebugItemMsg,
                BestmixToken.MsgBox_Equation_SelectDebugItemTitle,
                image: MsgBoxImage.Question);
            return;
        }
        
        // The old log is cleared first, so a failed validation leaves only the helper's log from
        // this attempt.
        ClearOutputLog();
        // Calculation happens only if validation passes; validation errors show their own message
        // box.
        if (await ValidateScript(ValidateMessages.WhenErrors))
        {
            try
            {
                var calculateResult = await ExecuteFunction(ApiFunction.ExecuteEquation, Entity, new FunctionArgument().WithBool(loggingEnabled));
                // The log replaces OutputLog only when the result and its log are present;
                // otherwise the validation log stays visible.
                var result = calculateResult.Result.Json.FromJson<EquationResultWrapper>();

                if (result != null && result.Log != null)
                {
                    OutputLog = result.Log;
                }
            }
            catch (NorrorelException e)
            {
                // Only NorrorelException is caught and passed to the shared handler; other
                // exceptions propagate to the command.
                FrontEndEquationHelper.HandleEquationException(this, DialogProvider, e);
            }
        }
    }

    /// <summary>
    /// Needs ScriptEditor to be set; the snippet is inserted by the editor at its own insertion
    /// point.
    /// </summary>
    private void InsertScriptText(string snippet)
    {
        ScriptEditor!.InsertCodeSnippet(snippet);
    }

    /// <summary>
    /// Same runtime creation as in ValidateScript, but with no checks, so the runtime is ready
    /// right after opening.
    /// </summary>
    private async Task InitializeRuntime()
    {
        var validateScriptHelper = new EquationModelViewValidateScriptHelper(Entity, ClientContext, ApiClient, ScriptEditor, SharedBusinessServices);

        Runtime = await validateScriptHelper.CreateNewScriptRuntime();
    }

    /// <summary>
    /// Fired after the unit system has been changed on the header tab, see <see cref="CustomizeHeaderFormContext"/>
    /// </summary>
    private async Task UnitSystemChanged()
    {
        // Only rewires the pick-list pane for the selected node; it performs no other action on
        // the unit system change.
        SubscribeToItemSelected(SelectedTreeItem);

        await Task.CompletedTask;
    }

    /// <summary>
    /// The dialog works on the entity directly; nothing is saved here.
    /// </summary>
    private async Task SetPassword()
    {
        var viewModel = new SetPasswordDialogViewModel(Entity);

        await DialogProvider.ShowDialog(viewModel, owner: this);
    }

    /// <summary>
    /// The general tab maps to the header form's bound fields and the equation tab to the selection
    /// form's; the used-entities tab and any other index have no fields. TabValidator and both form
    /// contexts must be set before this is called.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        return tabIndex switch
        {
            TabIndexGeneral => TabValidator!.GetBoundFields(HeaderFormContext!),
            TabIndexEquation => TabValidator!.GetBoundFields(SelectionFormContext!),
            _ => new List<string>()
        };
    }

    /// <summary>
    /// One error flag per tab index; the fixed size of 10 is more than the three tabs used here.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    private List<ListProduct>? _productsFromMaster;
    private IControlUserSetting _equationDockUserSettings;
    private IControlUserSetting _equationGridUserSettings;
    private IControlUserSetting _equationOverallGridUserSettings;
    private List<NorrorelDomainType> _allDomainTypes;
    private ApplicationSettings _applicationSettings;
    private NorrorelGridContext<EquationIndexTreeNode> _treeItems;
    private IViewModelWithSelectedItem? _selectFromListPane;
    private EquationIndexTreeNode? _selectedTreeItem;
    private INorrorelGridContext? _codeDescrGridContext;
    private INorrorelGridContext? _usedEntitiesGridContext;
    private INorrorelGridContext? _outputLogGridContext;
    private List<NorrorelScriptLogLine> _outputLog;
    private NorrorelScriptRuntime? _runtime;
    private INorrorelScriptEditor? _scriptEditor;
    private NorrorelFormContext2<EquationEditViewModel>? _selectionFormContext;
    private ListProductMaster? _selectedProductVersion;
}
