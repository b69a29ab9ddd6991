/*
 * Drives a batch-processing wizard page that pairs each selected recipe with each configured label
 * setting, shows the pairs in an editable grid and, on finish, sends the rows marked Ok to the
 * server in one function call. OnInitialized reads the selected recipe ids from the shared
 * configuration and builds the grid columns. OnActivated then rebuilds the rows from a server
 * function that uses those ids, so initialization has to come first. Lookup callbacks write the
 * chosen ids back onto a row, and declaration and alternative sets are kept as overrides of the
 * label definition's own values. OnFinish validates the rows, locks the affected recipes, calls
 * the save function and releases the lock group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

/// <summary>
/// Save always reports success without doing any work; rows are persisted only in OnFinish, which
/// is why CanSave can stay true.
/// </summary>
public class AssignLabelSelectionViewModel : WizardPageViewModelBase, ICanSave, IWizardFinisher
{
    private readonly ISharedConfiguration _sharedConfiguration;
    private readonly EntityLockHelper _entityLockHelper;
    /// <summary>
    /// Set in OnInitialized from the first object collection of the shared selections; until then
    /// it is null, so building rows requires initialization to have run.
    /// </summary>
    private NorrorelObservableCollection<int> _selectedRecipeIds;
    /// <summary>
    /// Cleared and refilled on every activation; the grid reads it through DynamicItems rather than
    /// holding its own copy.
    /// </summary>
    public NorrorelObservableCollection<BatchProcessingAssignLabelSelectionRow> AssignLabelSelectionRows { get; } = [];

    private NorrorelGridContext<BatchProcessingAssignLabelSelectionRow> _gridContext;

    public NorrorelGridContext<BatchProcessingAssignLabelSelectionRow> GridContext
    {
        get => _gridContext;
        set
        {
            // Assigning the same context again raises no PropertyChanged, so the view does not
            // rebind for nothing.
            if (Equals(_gridContext, value))
            {
                return;
            }

            _gridContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(GridContext)));
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; } =
        BestmixToken.UILabel_Processing;

    #region ICanSave

    public bool CanSave { get; } = true;

    #endregion

    #region IWizardFinisher

    public bool FinishFast => false;
    public NorrorelTranslateToken GoToFinishButtonText { get; } = BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText { get; } = NorrorelTranslateToken.Button_Save;

    #endregion

    public AssignLabelSelectionViewModel(ISharedConfiguration sharedConfiguration)
    {
        _sharedConfiguration = sharedConfiguration;
        // One helper per page instance; it holds the lock group created in LockEntities until
        // UnlockEntityGroup is called in OnFinish.
        _entityLockHelper = new EntityLockHelper();
    }

    public override async Task OnInitialized()
    {
        _selectedRecipeIds = _sharedConfiguration.Configuration.Selections.ObjectCollection1.EntityIds;

        await base.OnInitialized();
        await CreateGrid();
    }

    public override Task OnActivated()
    {
        base.OnActivated();
        // The row build is started but not awaited, so this returns before the rows are filled;
        // any edits made on this page earlier are replaced by freshly built rows.
        CreateAssignLabelSelectionRows();
        return Task.CompletedTask;
    }

    public async Task<bool> OnFinish()
    {
        // Errors from an earlier attempt are cleared first, so a corrected grid can finish; any
        // validation error stops the finish before anything is locked or sent.
        Errors.Clear();
        Errors.AddRange(GetBatchProcessingRecipesAssignLabelValidationErrors());

        if (Errors.IsNotNullOrEmpty())
        {
            return false;
        }

        // Only rows whose result image is Ok are sent; if there are none, nothing is locked or
        // called and finish still returns true.
        List<BatchProcessingAssignLabelSelectionRow> rowsToSave = AssignLabelSelectionRows.Where(x => x.Image.Name == NorrorelImage.Ok.Name).ToList();

        if (rowsToSave.IsNotNullOrEmpty())
        {
            bool lockResult = await LockEntities(rowsToSave);

            if (!lockResult)
            {
                Errors.Add(BestmixToken.UILabel_ASelectedItemIsLocked);
                // On a failed lock the group is released as well, so nothing stays locked when the
                // method returns false with the locked-item message.
                await _entityLockHelper.UnlockEntityGroup();
                return false;
            }

            try
            {
                // A new Recipe is passed as the entity context for the function, while the
                // argument object carries the rows to save.
                await ExecuteFunction(ApiFunction.AssignLabelSelections, new Recipe(), new RecipeAssignLabelsArg(rowsToSave), null);
            }
            finally
            {
                // The unlock runs whether or not ExecuteFunction throws, so the group is released.
                await _entityLockHelper.UnlockEntityGroup();
            }
        }

        return true;
    }

    public Task<bool> Save() => Task.FromResult(true);

    /// <summary>
    /// Fetches every lookup list once, filters them, defines the columns and only then assigns
    /// GridContext, so the view always receives a complete grid definition.
    /// </summary>
    private async Task CreateGrid()
    {
        var gridContext = new NorrorelGridContext<BatchProcessingAssignLabelSelectionRow>();
        IList<ListFolder> folders = await ApiClient.GetListObjects<ListFolder>();

        List<ListFolder> foldersWithTypeLabel = folders
            .Where(x => x.DomainTypeName == BestmixDomainType.Label.Name)
            .ToList();

        // Folders are first limited to label folders and then to those on which the user holds
        // Update permission for FolderId.
        foldersWithTypeLabel = Permissions.FilterForGivenDomainTypeSecurityProperty(foldersWithTypeLabel, BestmixDomainType.Label, nameof(BatchProcessingAssignLabelSelectionRow.FolderId), EntityPermission.Update);

        IList<ListDataLanguage> languages = await ApiClient.GetListObjects<ListDataLanguage>();
        IList<ListLabelDefinition> labelDefinitions = await ApiClient.GetListObjects<ListLabelDefinition>();
        IList<ListDeclarationSet> declarationSets = await ApiClient.GetListObjects<ListDeclarationSet>();
        IList<ListSite> sites = await ApiClient.GetListObjects<ListSite>();

        // Sites and customers need read permission, and id -1 is left out; OnCustomerChanged
        // stores -1 when the customer is cleared.
        List<ListSite> sitesWithReadPermission = sites
            .Where(x => x.HasReadPermission && x.Id != -1).ToList();

        IList<ListCustomer> customers = await ApiClient.GetListObjects<ListCustomer>();

        List<ListCustomer> customersWithReadPermission = customers
            .Where(x => x.HasReadPermission && x.Id != -1).ToList();

        // The result column shows the row image with its tooltip text; validation later checks
        // that same ToolTip for the required-value token.
        gridContext
            .AddFieldImage(NorrorelTranslateToken.Field_Result, x => x.Image)
            .WithDynamicTooltipBindingPath<BatchProcessingAssignLabelSelectionRow>(x => x.ToolTip.TokenTranslatedValue)
            .WithWidthInPixels(60);

        gridContext.AddFieldLabel(BestmixToken.Field_Recipe, x => x.Recipe.DisplayValue);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
            .WithIsVisible(false);

        // The field-name strings passed to Decorating must match the names it tests, otherwise no
        // decoration is returned for the column.
        gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Site, x => x.Site, sitesWithReadPermission, OnSiteChanged)
            .WithDecorator(x => Decorating(x, "SiteId"));

        gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Customer, x => x.Customer, customersWithReadPermission, OnCustomerChanged, false)
            .WithAllowNullInput()
            .WithShowClearButton();

        gridContext.AddFieldForeignKeyLookup(this, NorrorelTranslateToken.Field_Folder, x => x.Folder, foldersWithTypeLabel, OnFolderChanged)
            .WithDecorator(x => Decorating(x, "FolderId"));

        gridContext.AddFieldLabel(BestmixToken.Field_ProductMaster, x => x.ProductMasterToDisplay.DisplayValue);

        gridContext
            .AddFieldForeignKeyLookup(this, BestmixToken.UiLabel_LabelDefinition, x => x.LabelDefinition, labelDefinitions, OnLabelDefinitionChanged)
            .WithDecorator(x => Decorating(x, "LabelDefinitionId"));

        // The decorator gets the row's OverrideDeclarationSet flag, so a declaration set differing
        // from the label definition's is shown yellow unless the required-value check applies
        // first.
        gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_DeclarationSet, x => x.DisplayDeclarationSet, declarationSets, OnDeclarationSetChanged)
            .WithDecorator(x => Decorating(x, "DeclarationSetId", ((BatchProcessingAssignLabelSelectionRow)x.CurrentRow).OverrideDeclarationSet));

        // Unlike the other lookups, the choices come from the row's own AlternativeSets list,
        // which InitializeAlternativeSetLists fills per row for the displayed declaration set.
        gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_AlternativeSet, x => x.DisplayAlternativeSet, x => x.AlternativeSets, OnAlternativeSetChanged, false)
            .WithDecorator(x => Decorating(x, "AlternativeSetId", ((BatchProcessingAssignLabelSelectionRow)x.CurrentRow).OverrideAlternativeSet))
            .WithAllowNullInput()
            .WithShowClearButton();

        gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_MainLanguage, x => x.Language1, languages, OnLanguage1Changed);

        // Selecting and clearing extra languages is handled by LabelSelectionCommandProvider; each
        // row's label setting decides through IsMultiSelectReadOnly whether the cell can be
        // edited.
        gridContext.AddFieldMultiSelect(BestmixToken.Field_ExtraLanguages, x => x.ExtraLanguagesDisplayValue,
                CommandBuilder.CreateAsync(x => LabelSelectionCommandProvider.SelectExtraLanguages(this, x)),
                CommandBuilder.CreateAsync(LabelSelectionCommandProvider.ClearExtraLanguages))
            .WithIsOneWayBinding()
            .WithDynamicIsReadonly<RecipeLabelSettingsValue>(x => x.IsMultiSelectReadOnly)
            .WithShowClearButton();

        // The servings column exists only with the FoodOrPetFood feature; the check returns false
        // instead of throwing when the feature is absent.
        if (Permissions.HasFeature(BestmixFeature.FoodOrPetFood, throwExceptionIfNoPermission: false))
        {
            gridContext.AddFieldMultiSelect(BestmixToken.Navigation_Servings, x => x.ServingsDisplayValue,
                    CommandBuilder.CreateAsync(x => LabelSelectionCommandProvider.SelectServings(this, x)),
                    CommandBuilder.CreateAsync(LabelSelectionCommandProvider.ClearServings))
                .WithIsOneWayBinding()
                .WithDynamicIsReadonly<RecipeLabelSettingsValue>(x => x.IsMultiSelectReadOnly)
                .WithShowClearButton();
        }

        // The grid evaluates this expression to get the current collection; validation compiles
        // and invokes the same expression when the grid has no Items.
        gridContext.DynamicItems = () => AssignLabelSelectionRows;

        // Column layout is stored per user under a key for the Recipe domain type and the
        // recipes-assign-labels configuration type.
        gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name, null, null, BestmixConfigurationCustomType.RecipesAssignLabels.Name));
        gridContext.ShowEditorButtonsAlways = true;

        GridContext = gridContext;
    }

    private Task OnSiteChanged(BatchProcessingAssignLabelSelectionRow row, ListSite value)
    {
        if (row.SiteId == value.Id)
        {
            return Task.CompletedTask;
        }

        row.SiteId = value.Id;
        return Task.CompletedTask;
    }

    private Task OnCustomerChanged(BatchProcessingAssignLabelSelectionRow row, ListCustomer value)
    {
        if (row.CustomerId == value?.Id)
        {
            return Task.CompletedTask;
        }

        // A cleared customer is stored as -1. For example, clearing customer 12 sets CustomerId to
        // -1; clearing again compares -1 with null, finds them unequal and writes -1 once more.
        row.CustomerId = value?.Id ?? -1;
        return Task.CompletedTask;
    }

    private Task OnFolderChanged(BatchProcessingAssignLabelSelectionRow row, ListFolder value)
    {
        if (row.FolderId == value.Id)
        {
            return Task.CompletedTask;
        }

        row.FolderId = value.Id;
        return Task.CompletedTask;
    }

    private async Task OnLabelDefinitionChanged(BatchProcessingAssignLabelSelectionRow row, ListLabelDefinition value)
    {
        if (row.LabelDefinitionId == value?.Id)
        {
            return;
        }

        // Each label definition carries its own declaration and alternative set; they are copied
        // onto the row as the baseline that manual choices override.
        row.LabelDefinitionId = value.Id;

        // A nonzero id loads the full label definition; the declaration set id is set before the
        // alternative set list is rebuilt, because that list is built for the displayed
        // declaration set.
        if (row.LabelDefinitionId != 0)
        {
            LabelDefinition labelDefinition =
                await ApiClient.Get<LabelDefinition>(row.LabelDefinitionId);

            row.LabelDefinitionDeclarationSetId = labelDefinition.DeclarationSetId;

            await InitializeAlternativeSetLists(row);

            row.LabelDefinitionAlternativeSetId = labelDefinition.AlternativeSetId;
        }
        else
        {
            // Id zero clears both the manual choices and the label-definition values, leaving the
            // row with no declaration or alternative set.
            row.DeclarationSetId = row.LabelDefinitionDeclarationSetId = null;
            row.AlternativeSetId = row.LabelDefinitionAlternativeSetId = null;
        }
    }

    public async Task OnDeclarationSetChanged(BatchProcessingAssignLabelSelectionRow row, ListDeclarationSet value)
    {
        // The comparison is against the displayed set, so picking the set already shown does
        // nothing and fires no notifications.
        if (row.DisplayDeclarationSetId == value?.Id)
        {
            return;
        }

        // A manual declaration set is stored only when it differs from the label definition's one.
        // Picking the label definition's set again clears DeclarationSetId.
        if (row.LabelDefinitionDeclarationSetId != value?.Id)
        {
            // Example: the label definition holds set 5; picking 7 stores 7, and picking 5
            // afterwards stores null, so the row falls back to the label definition's set.
            row.DeclarationSetId = value?.Id;
        }
        else
        {
            row.DeclarationSetId = null;
        }

        // Alternative sets depend on the declaration set, so any manual alternative set is dropped
        // and the choice list is rebuilt for the new declaration set.
        row.AlternativeSetId = null;
        await InitializeAlternativeSetLists(row);

        // Both the row tooltip and the row collection are announced so the grid refreshes the
        // result column and decorations.
        NotifyOfPropertyChange(() => row.ToolTip);
        NotifyOfPropertyChange(() => AssignLabelSelectionRows);
    }

    private Task OnAlternativeSetChanged(BatchProcessingAssignLabelSelectionRow row, ListAlternativeSet value)
    {
        // As with declaration sets, re-picking the displayed alternative set is a no-op.
        if (row.DisplayAlternativeSetId == value?.Id)
        {
            return Task.CompletedTask;
        }
        
        // gebruiker heeft value anders ingesteld dan label definitie bevat
        if (value != null && row.LabelDefinitionAlternativeSetId != value?.Id)
        {
            row.AlternativeSetId = value?.Id;
        }
        // gebruiker heeft value null ingesteld maar label definitie heeft declaratieset gedefinieerd, dus alternatiefset komt niet meer beschikbaar.
        else if (row.LabelDefinitionDeclarationSetId.HasValue && value == null)
        {
            row.AlternativeSetId = null;
            row.AlternativeSetIsCleared = true;
        }
        else if (value != null)
        {
            // Picking the label definition's own alternative set removes the override and resets
            // the cleared flag, so the row shows the label definition's value again.
            row.AlternativeSetId = null;
            row.AlternativeSetIsCleared = false;
        }

        // When the value is null and the label definition has no declaration set, no branch runs,
        // but the notifications below still fire.
        NotifyOfPropertyChange(() => row.ToolTip);
        NotifyOfPropertyChange(() => AssignLabelSelectionRows);
        return Task.CompletedTask;
    }

    private async Task InitializeAlternativeSetLists(BatchProcessingAssignLabelSelectionRow row)
    {
        // An empty list is used when there is no declaration set or the user lacks read permission
        // on it; if the lookup object itself is null, the id alone is used to load the set.
        if (!row.DisplayDeclarationSetId.HasValue || row.DisplayDeclarationSet?.HasReadPermission == false)
        {
            row.AlternativeSets = new List<ListAlternativeSet>();
            return;
        }

        // The declaration set comes from the shared domain object cache, while the full
        // alternative set list is fetched from the API on every call, once per row during the row
        // build.
        DeclarationSet declSet = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<DeclarationSet>(row.DisplayDeclarationSetId.Value);
        IList<ListAlternativeSet> altSets = await ApiClient.GetListObjects<ListAlternativeSet>();

        // A hash set of the declaration set's allowed ids filters the full list, keeping the API's
        // order. For example, allowed ids 3 and 8 out of 1, 3, 5 and 8 leave 3 and 8.
        var altSetIds = new HashSet<int>(declSet.AvailableAlternativeSets.EntityIds);

        row.AlternativeSets = altSets
            .Where(x => altSetIds.Contains(x.Id))
            .ToList();
    }

    private Task OnLanguage1Changed(BatchProcessingAssignLabelSelectionRow row, ListDataLanguage value)
    {
        if (row.Language1Id == value.Id)
        {
            return Task.CompletedTask;
        }

        row.Language1Id = value.Id;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the first matching decoration: red with a cancel image when a required value is
    /// missing and the row has no Error, yellow when a set is overridden, and null for the default
    /// look; for DeclarationSetId the missing-value check comes before the override check.
    /// </summary>
    private NorrorelGridCellDecoration Decorating(RowCellValue rowCell, string fieldName, bool? isOverridden = null)
    {
        BatchProcessingAssignLabelSelectionRow row = rowCell.CurrentRow.Cast<BatchProcessingAssignLabelSelectionRow>();

        if (fieldName == "Code" && row.Code.IsNullOrEmpty() && row.Error == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        if (fieldName == "SiteId" && row.Site == null && row.Error == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        if (fieldName == "FolderId" && row.Folder == null && row.Error == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        if (fieldName == "LabelDefinitionId" && row.LabelDefinition == null && row.Error == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        if (fieldName == "DeclarationSetId" && row.DisplayDeclarationSet == null && row.Error == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        if (fieldName == "DeclarationSetId" && isOverridden == true)
        {
            return new NorrorelGridCellDecoration(BestmixColor.GridCellColorYellow);
        }

        if (fieldName == "AlternativeSetId" && isOverridden == true)
        {
            return new NorrorelGridCellDecoration(BestmixColor.GridCellColorYellow);
        }

        if (fieldName == "Language1Id" && row.Language1 == null && row.Error == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        return null;
    }

    /// <summary>
    /// Builds one row for each pair of a server DTO and a configured label setting. For example, 3
    /// DTOs and 2 label settings give 6 rows.
    /// </summary>
    private async void CreateAssignLabelSelectionRows()
    {
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            List<BatchProcessingAssignLabelSelectionRow> rows = [];
            // The label definition ids from the settings are sent with the recipe ids and the
            // DoCreateProductMasters flag; the server answer reuses the same argument type to
            // carry the DTOs and the label definitions by id.
            List<int> labelDefinitionIdsConfigured = _sharedConfiguration.Configuration.Settings.RecipeLabelSettings.Select(x => x.LabelDefinitionId).ToList();
            var functionArgument = new GetProductMasterRecipeLabelSettingsByRecipeIdsArg(_selectedRecipeIds.ToList(),
                _sharedConfiguration.Configuration.Settings.DoCreateProductMasters, labelDefinitionIdsConfigured);

            GetProductMasterRecipeLabelSettingsByRecipeIdsArg getProductMasterRecipeLabelSettingsByRecipeIdsResult = (await ApiClient.ExecuteFunction(ApiFunction.GetProductMasterRecipeLabelSettingsByRecipeIds, new Recipe(), functionArgument)).Result.Json.FromJson<GetProductMasterRecipeLabelSettingsByRecipeIdsArg>();
            List<BatchProcessingAssignLabelSelectionDto> batchProcessingAssignLabelSelectionDtos = getProductMasterRecipeLabelSettingsByRecipeIdsResult.BatchProcessingAssignLabelSelectionDtos;

            foreach (BatchProcessingAssignLabelSelectionDto batchProcessingAssignLabelSelectionDto in batchProcessingAssignLabelSelectionDtos)
            {
                foreach (RecipeLabelSettingsValue recipeLabelSettingsValue in _sharedConfiguration.Configuration.Settings.RecipeLabelSettings)
                {
                    BatchProcessingAssignLabelSelectionRow row = new(batchProcessingAssignLabelSelectionDto, recipeLabelSettingsValue,
                        getProductMasterRecipeLabelSettingsByRecipeIdsResult.LabelDefinitionsById);

                    // Alternative set lists are loaded one row at a time, before each row is added
                    // to the local list.
                    await InitializeAlternativeSetLists(row);
                    rows.Add(row);
                }
            }

            // Rows are collected locally first and then swapped in, so the grid sees the
            // collection change only after every row is ready.
            AssignLabelSelectionRows.Clear();
            AssignLabelSelectionRows.AddRange(rows);
        }
    }

    #region Validation

    /// <summary>
    /// Returns an empty list when there is no grid yet; otherwise at most two tokens, one for
    /// missing required values and one for duplicate combinations.
    /// </summary>
    private List<NorrorelTranslateToken> GetBatchProcessingRecipesAssignLabelValidationErrors()
    {
        var result = new List<NorrorelTranslateToken>();

        if (GridContext != null)
        {
            IEnumerable<BatchProcessingAssignLabelSelectionRow> items = GridContext.Items;

            if (items == null)
            {
                items = GridContext.DynamicItems.Compile().Invoke();
            }

            if (items.Any(x => x.ToolTip.Name == NorrorelTranslateToken.RequiredValue.Name))
            {
                result.Add(NorrorelTranslateToken.RequiredValue);
            }

            // Rows count as duplicates when recipe, product master, code, site, customer, label
            // definition and main language all match; declaration set, alternative set and extra
            // languages are not part of the key. Two such rows produce a single message.
            if (items.GroupBy(p => new { p.RecipeId, p.ProductMasterId, p.Code, p.SiteId, p.CustomerId, p.LabelDefinitionId, p.Language1Id })
                .Where(g => g.Count() > 1)
                .ToList().Count != 0)
            {
                result.Add(BestmixToken.UiLabel_CombinationNotUniqueWithFields.WithParams(
                    $"{NorrorelTranslateToken.Field_Code.TokenTranslatedValue},{BestmixToken.Field_Site.TokenTranslatedValue}," +
                    $" {BestmixToken.Field_Customer.TokenTranslatedValue}, {BestmixToken.Field_ProductMaster.TokenTranslatedValue}," +
                    $" {BestmixToken.Field_LabelDefinition.TokenTranslatedValue}, {NorrorelTranslateToken.Field_Language.TokenTranslatedValue}"));
            }
        }

        return result;
    }

    private async Task<bool> LockEntities(List<BatchProcessingAssignLabelSelectionRow> rows)
    {
        var succesfullyLocked = true;

        // Only recipes of rows whose product master status is not ExistingLink are locked; the
        // recipes taken are those of the new product master, not the row's own RecipeId. Distinct
        // keeps a recipe shared by several rows from being locked twice.
        IEnumerable<int> recipeIds = rows
            .Where(x => x.ProductMasterStatus != ProductMasterStatus.ExistingLink)
            .SelectMany(x => x.NewProductMaster.RecipeIds)
            .Distinct() ?? [];
        // The recipe ids are turned into typed ids through the list object cache, so only recipes
        // present in that cache take part in the lock group.
        var cachedRecipes = SharedBusinessServices.ListObjectCache.Get<ListRecipe>(recipeIds);
        var entityTypedIds = cachedRecipes.Select(x => x.GetTypedId()).ToList();

        // Only CancelCurrentAction counts as failure; every other lock result lets the save go
        // ahead.
        if (await _entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, entityTypedIds, this) == LockResult.CancelCurrentAction)
        {
            succesfullyLocked = false;
        }

        return succesfullyLocked;
    }

    #endregion
}
