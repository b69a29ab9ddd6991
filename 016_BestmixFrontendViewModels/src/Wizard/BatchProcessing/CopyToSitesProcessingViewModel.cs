/*
 * Builds a preview of copying selected recipes or rations to selected target sites, then hands the
 * accepted rows to a queued backend job. Earlier wizard pages fill the shared configuration with
 * source formula ids, target site ids and copy settings. Activation turns that into one grid row
 * per formula and site, with an action (create, update or no action) and a pass/fail result drawn
 * from permissions, statuses, templates and sub-recipes. On finish the page checks for open edit
 * tabs and locks the affected targets. It may ask for a reason for change, then enqueues the copy
 * and reports the outcome through a dialog or a log file. The lock group is created in
 * OnInitialized, extended at finish, and released once the job's task ends or when there is
 * nothing to copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Queue;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

/// <summary>
/// Generic wizard page for both recipes and rations. TListFormula is the list object shown and
/// cloned per row, and its constraints supply the site, customer, folder, status and description
/// members that the grid and row building read. TFormula only fixes DomainType, whose name picks
/// the recipe or ration branches throughout.
/// </summary>
public class CopyToSitesProcessingViewModel<TListFormula, TFormula> : WizardPageViewModelBase, IWizardFinisher where TListFormula : class, IListFormula, IHasAnimalType, IHasSite, IHasCopyDescriptions, IHasFolder, IHasStatus, IHasCustomer where TFormula : Formula, IDomainObject, new()
{
    /// <summary>
    /// State filled by earlier wizard pages. Selections.ObjectCollection1 holds the source formula
    /// ids, ObjectCollection2 the target site ids, and FormulaSelectionItems and Settings decide
    /// what is copied and how versions and customers are treated.
    /// </summary>
    private ISharedConfiguration _sharedConfiguration;

    /// <summary>
    /// One lock group per page. It starts empty in OnInitialized, gets the target ids added in
    /// AddErrorIfTargetEntityIsLocked, and is unlocked after the queued job or on the early return
    /// in OnFinish.
    /// </summary>
    private readonly EntityLockHelper _entityLockHelper;
    /// <summary>
    /// Binding path for the Template column, supplied by the caller instead of being written into
    /// CreateGrid.
    /// </summary>
    private readonly Expression<Func<BatchProcessingCopyToSitesRow<TListFormula>, object>> _templatePath;
    private INorrorelGridContext _gridContext;
    /// <summary>
    /// Dialogs for results, conflicts and logs are shown through this owner's DialogProvider,
    /// including from the job completion callback.
    /// </summary>
    private readonly ViewModelBase _wizardOwner;

    /// <summary>
    /// Read for the optional grid columns, the reason-for-change prompt and product master
    /// validation. CreateCopyToSitesRows builds its own instance from ClientContext for the recipe
    /// status setting.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.Button_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    /// <summary>
    /// Filled by the reason dialog in OnFinish; its text is passed to the backend in
    /// FormulaCopyToSitesArg.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange;
    
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Button_Processing;
    public bool FinishFast => false;
    public NorrorelDomainType DomainType
    {
        // Resolved from TFormula on every read. The code compares its Name with the Recipe and
        // Ration domain type names to choose branches.
        get => NorrorelDomainType.GetByType(typeof(TFormula));
    }
    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        set
        {
            // Assigning the same instance raises no notification. OnActivated always assigns a
            // newly built grid, so the view rebinds on each activation.
            if (Equals(_gridContext, value)) return;
            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    /// <summary>
    /// Ids of sub-recipes that already exist on the target sites and will be touched by the copy.
    /// For rations they mark which ids in TargetEntityIds must be locked as recipes rather than
    /// rations. They are also sent to the backend. As a set, a sub-recipe reached from several rows
    /// is stored once.
    /// </summary>
    private HashSet<int> _targetSubRecipeIds = new HashSet<int>();
    public HashSet<int> TargetSubRecipeIds
    {
        get => _targetSubRecipeIds;
        set
        {
            if (Equals(_targetSubRecipeIds, value)) return;
            _targetSubRecipeIds = value;
            OnPropertyChanged(nameof(TargetSubRecipeIds));
        }
    }

    /// <summary>
    /// One row per source formula and target site, all kept whether they pass or fail. The grid
    /// reads this collection through DynamicItems.
    /// </summary>
    private NorrorelObservableCollection<BatchProcessingCopyToSitesRow<TListFormula>> _batchProcessingCopyToSitesRows = new NorrorelObservableCollection<BatchProcessingCopyToSitesRow<TListFormula>>();
    public  NorrorelObservableCollection<BatchProcessingCopyToSitesRow<TListFormula>> BatchProcessingCopyToSitesRows
    {
        get => _batchProcessingCopyToSitesRows;
        set
        {
            if (Equals(_batchProcessingCopyToSitesRows, value)) return;
            _batchProcessingCopyToSitesRows = value;
            OnPropertyChanged(nameof(BatchProcessingCopyToSitesRows));
        }
    }
    /// <summary>
    /// Ids of existing target entities that the copy would overwrite: update targets of main
    /// formulas plus existing sub-recipe targets. Being a list, the same id can be added more than
    /// once when several rows reach it.
    /// </summary>
    private List<int> _targetEntityIds = new List<int>();

    public List<int> TargetEntityIds
    {
        get => _targetEntityIds;
        set
        {
            if (Equals(_targetEntityIds, value)) return;
            _targetEntityIds = value;
            OnPropertyChanged(nameof(TargetEntityIds));
        }
    }

    /// <summary>
    /// Only stores dependencies; no data is loaded until OnActivated. TabManager is used later to
    /// detect edit tabs that are open on target entities.
    /// </summary>
    public CopyToSitesProcessingViewModel(ISharedConfiguration sharedConfiguration, Expression<Func<BatchProcessingCopyToSitesRow<TListFormula>, object>> templatePath, ITabManager tabManager, ViewModelBase wizardOwner)
    {
        TabManager = tabManager;

        _sharedConfiguration = sharedConfiguration;
        _templatePath = templatePath;
        _entityLockHelper = new EntityLockHelper();
        _wizardOwner = wizardOwner;
        _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        ReasonForChange = new AuditTrailReasonForChange();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Creates the group with no ids so the batch action holds a lock group for the whole
        // wizard run; the concrete ids are added only when finishing.
        await _entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), this);
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();


        // Rows are rebuilt only when earlier pages changed the configuration. The three
        // collections are cleared first because CreateCopyToSitesRows only appends to them. If the
        // build reports a conflict, the flag stays set so the next activation tries again.
        if (_sharedConfiguration.HasPendingChanges)
        {
            BatchProcessingCopyToSitesRows.Clear();
            TargetEntityIds.Clear();
            TargetSubRecipeIds.Clear();
            var hadNoErrors = await CreateCopyToSitesRows();

            if (hadNoErrors)
            {
                _sharedConfiguration.HasPendingChanges = false;
            }
        }

        // Built on every activation, even without changes, so the grid always reflects the current
        // rows and settings.
        GridContext = CreateGrid();
    }

    /// <summary>
    /// Defines the columns over BatchProcessingCopyToSitesRow. The version column is added only
    /// when recipe versions are enabled, and the hidden status column only when recipe statuses are
    /// enabled. Column layout is stored under a recipe user-setting key when DomainType is Recipe,
    /// and under the ration key for any other type.
    /// </summary>
    private INorrorelGridContext CreateGrid()
    {
        var gridContext = new NorrorelGridContext<BatchProcessingCopyToSitesRow<TListFormula>>();

        // Result shows an Ok or Cancel image, with the row's ToolTip token as a per-row tooltip
        // explaining a failure.
        gridContext
            .AddFieldImageBoolean(NorrorelTranslateToken.Field_Result, x => x.Result, NorrorelImage.Ok, NorrorelImage.Cancel)
            .WithDynamicTooltipBindingPath<BatchProcessingCopyToSitesRow<TListFormula>>(x => x.ToolTip.TokenTranslatedValue)
            .WithWidthInPixels(60);

        // Action is shown read-only; it is decided in CreateCopyToSitesRows, not by the user.
        gridContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Action, x => x.Action, NorrorelEnum.GetAll<BestmixCopyToSitesActionType>())
            .WithIsEditable(false);

        gridContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.CopiedEntity.Code);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.CopiedEntity.DescriptionTextForCopy);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.CopiedEntity.ExtendedDescriptionTextForCopy).WithIsVisible(false);

        gridContext.AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.CopiedEntity.Folder.DescriptionOrNoDescription);
        gridContext.AddFieldText(BestmixToken.Field_Template, _templatePath);
        gridContext.AddFieldText(BestmixToken.Field_AnimalType, x => x.CopiedEntity.AnimalType.DisplayValue);

        gridContext.AddFieldText(BestmixToken.Field_Site, x => ((IHasSite)x.CopiedEntity).Site.DisplayValue);
        gridContext.AddFieldText(BestmixToken.Field_Customer, x => x.CopiedEntity.Customer.DisplayValue);
        if (_applicationSettings.UseRecipeVersions)
        {
            gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Version, x => ((IHasVersion)x.CopiedEntity).Version);
        }

        if (_applicationSettings.UseRecipeStatuses)
        {
            gridContext.AddFieldText(BestmixToken.Field_Status, x => ((IHasStatus)x.CopiedEntity).Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        gridContext.DynamicItems = () => BatchProcessingCopyToSitesRows;
        // Any domain type other than Recipe falls into the ration setting key.
        gridContext.UserSettings = DomainType.Name == BestmixDomainType.Recipe.Name ? UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_CopyToSitesProcessingGrid) : UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ration_CopyToSitesProcessingGrid);
      
        return gridContext;
    }


    /// <summary>
    /// Fills the row collection and the target id sets. It loads every list formula of this type,
    /// keeps the selected ones, and fetches parent/sub-recipe pairs for the selection. It then
    /// works out for each formula and target site whether the copy creates, updates or does
    /// nothing, and whether it can succeed. Returns false, leaving no rows built, only when
    /// new-version copying meets two selected formulas with the same code, site and customer;
    /// otherwise true.
    /// </summary>
    private async Task<bool> CreateCopyToSitesRows()
    {
        var applicationSettings = new ApplicationSettings(ClientContext);
        // All formulas of this type, not just the selection. They are the source for the selected
        // ones and also the lookup of what already exists on the target sites.
        IList<TListFormula> targetFormulas = await ApiClient.GetListObjects<TListFormula>();
        // A deferred LINQ query, so it is evaluated again each time it is enumerated: in the
        // duplicate check, the latest-version request and the main loop.
        var formulas = targetFormulas.Where(x => _sharedConfiguration.Configuration.Selections.ObjectCollection1.EntityIds.Contains(x.Id)); //save all targetEntities because of saving time (loading all each time for every formula)
        var dictionaryRecipes = new Dictionary<string, ListRecipe>();
        var dictionaryRecipeById = new Dictionary<int, ListRecipe>();
        var recipesInSelectionDictionary = new List<MaterialWithParent>();
        if (DomainType.Name == BestmixDomainType.Recipe.Name)
        {
            // The server returns MaterialWithParent pairs for the selected ids. RecipeId is the
            // parent formula and MaterialId the sub-recipe used in it.
            var recipesInMaterialsFunctionResult = await ExecuteFunction(ApiFunction.GetSubRecipeIdsForRecipes, new Recipe(),
                new FunctionArgument().WithIntList(new List<int>(_sharedConfiguration.Configuration.Selections.ObjectCollection1.EntityIds)));

            recipesInSelectionDictionary = recipesInMaterialsFunctionResult.Result.Json.FromJson<List<MaterialWithParent>>();
        }
        else if (DomainType.Name == BestmixDomainType.Ration.Name)
        {
            var recipesInMaterialsFunctionResult = await ExecuteFunction(ApiFunction.GetSubRecipeIdsForRations, new Ration(),
                new FunctionArgument().WithIntList(new List<int>(_sharedConfiguration.Configuration.Selections.ObjectCollection1.EntityIds)));
            recipesInSelectionDictionary = recipesInMaterialsFunctionResult.Result.Json.FromJson<List<MaterialWithParent>>();

            // Ration children are recipes, so all recipes are loaded. They are keyed by
            // UnblockedDomainKey, or DomainKey when that is null, to find existing targets. They
            // are also keyed by id to clone the sources. DistinctBy keeps the first recipe per key
            // because ToDictionary throws on a duplicate key.
            var allExistingRecipes = (await ApiClient.GetListObjects<ListRecipe>()).ToList();
            var distinctRecipes = allExistingRecipes.DistinctBy(x => x.UnblockedDomainKey ?? x.DomainKey);
            dictionaryRecipes = distinctRecipes.ToDictionary(x => x.UnblockedDomainKey ?? x.DomainKey);
            dictionaryRecipeById = allExistingRecipes.ToDictionary(r => r.Id);
        }

        // Groups the pairs into parent id and child ids. Example: pairs (10,55), (10,56), (11,55)
        // give {10: [55, 56], 11: [55]}.
        var formulasInRecipesDictionary = recipesInSelectionDictionary.GroupBy(r => r.RecipeId).ToDictionary(x => x.Key, y => y.Select(r => r.MaterialId).ToList());

        // Same key rule as for ration recipes: the unblocked key when present, else DomainKey,
        // with the first formula per key kept.
        var distinctExistingEntities = targetFormulas.DistinctBy(x => ((IHasUnblockedDomainKeyAndCode)x).UnblockedDomainKey ?? x.DomainKey);
        
        var targetedExistingFormulas = distinctExistingEntities.ToDictionary(x => ((IHasUnblockedDomainKeyAndCode)x).UnblockedDomainKey ?? x.DomainKey);
        // Used in the recipe branch to clone sub-recipes by id; it covers every formula of this
        // type, not only the selection.
        var idMapping = targetFormulas.ToDictionary(x => x.Id);

        var formulaTemplatePermissions = new Dictionary<int, int?>();
        if (DomainType.Name == BestmixDomainType.Recipe.Name)
        {
            // This maps each template id to the status a new recipe should get, or null if there
            // is none. It is only loaded for recipes, so for rations the template lookups below
            // find nothing. Recipes without a template are left out of the request.
            formulaTemplatePermissions = await ExecuteTypedFunction<List<int>, Dictionary<int, int?>>(ApiFunction.GetRecipeTemplateStatusses, new Recipe(), targetFormulas.Where(x => x.TemplateId.HasValue).Select(x => x.TemplateId.Value).ToList());
            var statuses = await ApiClient.GetListObjects<ListStatus>();
        }

        // True when GeneralData is not selected. Update rows then show the target's own code,
        // animal type and folder. First throws if the configuration has no GeneralData item.
        var copyDisplayValue = _sharedConfiguration.Configuration.Selections.FormulaSelectionItems.First(x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.GeneralData.Name).IsSelected == false;

        // True when Descriptions is not selected. New rows then show no description, and update
        // rows show the target's existing descriptions.
        var copyDescriptions = _sharedConfiguration.Configuration.Selections.FormulaSelectionItems.First(x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.Descriptions.Name).IsSelected == false;

        // Stays null unless CopyRecipesToNewVersion is set, and is only read under that same
        // setting.
        Dictionary<string, int?>? latestVersionDictionary = null;
        if (_sharedConfiguration.Configuration.Settings.CopyRecipesToNewVersion)
        {

            // A new version can be computed only once per code, site and customer. Example: two
            // selected versions of code A at site 3 for customer 7 both give A|3|7, so the message
            // is shown and the method returns before building any row. The key uses the source
            // site, not a target site.
            var hasEqualFormulasForSites = formulas.Select(k => $"{k.Code}|{((IHasSiteId)k).SiteId}|{k.CustomerId}").GroupBy(v => v).Where(g => g.Count() > 1).Select(g => g.Key);
            if (hasEqualFormulasForSites.Any())
            {
                _wizardOwner.DialogProvider.ShowMessageBox(_wizardOwner, BestmixToken.ErrMsg_YouCannotCopyARecipeDifferentVersions, BestmixToken.Button_CopyToSites, MsgBoxButton.Ok, MsgBoxImage.Question);
                return false;

            }

            // One request entry per selected formula and target site, with the configured customer
            // when DoChangeCustomer is set. ChangeCustomerId must then have a value. Example: 2
            // formulas and 3 sites give 6 entries.
            var getLatestVersionRequest = new GetLatestVersionForRecipesArg()
            {
                GetLatestVersionForRecipeArgs = formulas.SelectMany(formula => _sharedConfiguration.Configuration.Selections.ObjectCollection2.EntityIds.Select(siteId => new GetLatestVersionForRecipeArg()
                {
                    Code = formula.Code,
                    SiteId = siteId,
                    CustomerId = _sharedConfiguration.Configuration.Settings.DoChangeCustomer ? _sharedConfiguration.Configuration.Settings.ChangeCustomerId.Value : formula.CustomerId
                })).ToList()
            };
            var latestVersionLatestVersionForRecipesResponse = await ExecuteFunction(ApiFunction.GetLatestVersionForRecipes, new Recipe(), getLatestVersionRequest);
            // The lookup in the loop reads this dictionary with keys of the form
            // code|site|customer.
            latestVersionDictionary = latestVersionLatestVersionForRecipesResponse.Result.Json.FromJson<Dictionary<string, int?>>();


        }
        // Every selected formula is paired with every target site. Each pair produces exactly one
        // row, even when it fails.
        foreach (var formula in formulas)
        {
            foreach(var siteId in _sharedConfiguration.Configuration.Selections.ObjectCollection2.EntityIds)
            {
                               
                // The clone is changed for the target and shown in the grid, while formula keeps
                // the source values used for keys and ids.
                var copiedFormula = formula.Clone();
                ((IHasSiteId)copiedFormula).SiteId = siteId;
                // Without new-version copying, a copy starts at version 1. Example: source version
                // 3 becomes 1. With it, the version comes from the latest-version lookup below.
                if (copiedFormula.Version > 1)
                {
                    if (!_sharedConfiguration.Configuration.Settings.CopyRecipesToNewVersion)
                    {
                        ((ListRecipe)(object)copiedFormula).Version = 1;
                    }
                }
                if (_sharedConfiguration.Configuration.Settings.DoChangeCustomer)
                {
                    ((IHasCustomerId)copiedFormula).CustomerId = _sharedConfiguration.Configuration.Settings.ChangeCustomerId.Value;
                }
                // Compares domain keys after the site and customer have been changed on the clone.
                // An equal key gives a NoAction row whose Result is false.
                var isSameFormula = (copiedFormula.DomainKey == formula.DomainKey);
                // Starts from the source descriptions; they are cleared or replaced further down
                // depending on the Descriptions selection.
                copiedFormula.DescriptionTextForCopy = copiedFormula.DescriptionText;
                copiedFormula.ExtendedDescriptionTextForCopy = copiedFormula.ExtendedDescriptionText;
                // The row keeps the source id separately because copiedFormula.Id is cleared on
                // the create path.
                var copyToSitesRow = new BatchProcessingCopyToSitesRow<TListFormula>(formula.Id, copiedFormula, DomainType.Name);

                // Looked up by the clone's DomainKey in the map that is keyed by unblocked key, or
                // else domain key.
                var targetedFormula = targetedExistingFormulas.GetValueForKey(copiedFormula.DomainKey);

                    // Goes down the create path when no target exists, when either new-version
                    // setting is on, or for the same formula. Only an existing target with both
                    // new-version settings off and a different key reaches the update path.
                    if (targetedFormula == null || _sharedConfiguration.Configuration.Settings.CopyRecipesToNewVersion || _sharedConfiguration.Configuration.Settings.CopySubRecipesToNewVersion || isSameFormula)
                {
                    // Bestaat nog niet op target of moet nieuwe versie krijgen	
                    if (_sharedConfiguration.Configuration.Settings.CopyRecipesToNewVersion)
                    {
                        // Example: the latest version found is 4, so the copy becomes version 5. A
                        // missing key or a null value leaves the version as set above.
                        if (latestVersionDictionary.TryGetValue($"{formula.Code}|{siteId}|{formula.CustomerId}", out int? response) && response != null)
                        {

                            ((ListRecipe)(object)copiedFormula).Version = response.Value + 1;
                        }


                    }


                    // The row now describes an entity that does not exist yet, so it must not
                    // carry the source id.
                    copiedFormula.Id = 0;
                    copyToSitesRow.Action = isSameFormula ? BestmixCopyToSitesActionType.NoAction : BestmixCopyToSitesActionType.Create;
                    // Fill statusId also on main recipe
                    if (applicationSettings.UseRecipeStatuses && copyToSitesRow.Action == BestmixCopyToSitesActionType.Create && copiedFormula is ListRecipe)
                    {
                        // The template's mapped status is applied only when the status is found in
                        // the list cache with read permission; otherwise the cloned status is
                        // kept.
                        if (copiedFormula.TemplateId.HasValue)
                        {
                            var statusFromTemplateId = formulaTemplatePermissions.GetValueForKey(copiedFormula.TemplateId.Value);
                            if (statusFromTemplateId != null)
                            {
                                var checkIfStatusExists = ApiClient.ListObjectCache.Get<ListStatus>(statusFromTemplateId.Value);
                                if (checkIfStatusExists.HasReadPermission)
                                {
                                    ((IHasStatusId)copiedFormula).StatusId = statusFromTemplateId.Value;
                                }

                            }

                        }
                    }

                    // NoAction rows always fail here. Other rows need create permission on the
                    // adjusted clone.
                    copyToSitesRow.Result = !isSameFormula && Permissions.HasDataPermission(copiedFormula, EntityPermission.Create);
                    // The next checks apply only to recipes that still pass, are being created and
                    // have a template.
                    if (copiedFormula is ListRecipe lr && copyToSitesRow.Result && copyToSitesRow.Action == BestmixCopyToSitesActionType.Create)
                    {
                        if (copiedFormula.TemplateId.HasValue)
                        {
                            // Replaces the create result. On failure the row carries a token
                            // naming the template code and description for the tooltip.
                            copyToSitesRow.Result = RecipeProductMasterValidationHelper.ValidateProductMasterCreation(lr.TemplateId.Value, Permissions, _applicationSettings);
                            if (!copyToSitesRow.Result)
                            {
                                copyToSitesRow.ProductMasterCreationInvalidToken = BestmixToken.ErrMsg_MissingFieldsForRecipeTemplate.WithParams(new object[] { lr.RecipeTemplate.Code, lr.RecipeTemplate.DescriptionOrNoDescription });
                            }
                            // New-version copying also needs the recipe's status to allow a new
                            // version.
                            if (_sharedConfiguration.Configuration.Settings.CopyRecipesToNewVersion && !StatusSettingsHelper.CanCreateNewVersion(lr))
                            {
                                copyToSitesRow.Result = false;
                                copyToSitesRow.CannotCopyToNewVersion = true;
                            }
                            // A selected recipe that appears as a sub-recipe in the fetched
                            // relations fails and is flagged SubRecipePartOfMainRecipe.
                            if (recipesInSelectionDictionary.Any(x => x.MaterialId == formula.Id))
                            {
                                copyToSitesRow.Result = false;
                                copyToSitesRow.SubRecipePartOfMainRecipe = true;
                            }
                        }
                    }
                    // New rows without the Descriptions selection show empty descriptions.
                    if (copyDescriptions)
                    {
                        copiedFormula.DescriptionTextForCopy = null;
                        copiedFormula.ExtendedDescriptionTextForCopy = null;
                    }

                }
                else
                {
                    // not a new version or subRecipeUpdate and targetFormula exists => Update Path 
                    copyToSitesRow.Action = BestmixCopyToSitesActionType.Update;
                    // Update rows pass only with update permission on the existing target. Its id
                    // goes to the row for the backend and to TargetEntityIds for the tab and lock
                    // checks.
                    copyToSitesRow.Result = targetedFormula.HasUpdatePermission;
                    copyToSitesRow.TargetEntityId = targetedFormula.Id;
                    TargetEntityIds.Add(targetedFormula.Id);
                    // Without GeneralData, these values stay as they are on the target, so the
                    // grid shows the target's values.
                    if (copyDisplayValue)
                    {
                        copiedFormula.Code = targetedFormula.Code;
                        copiedFormula.AnimalTypeId = targetedFormula.AnimalTypeId;
                        copiedFormula.FolderId = targetedFormula.FolderId;
                    }
                    if (copyDescriptions)
                    {
                        copiedFormula.DescriptionTextForCopy = targetedFormula.DescriptionText;
                        copiedFormula.ExtendedDescriptionTextForCopy = targetedFormula.ExtendedDescriptionText;
                    }
                }

                // Sub-recipe checks run only for formulas that have children in the fetched
                // relations. They can only turn Result to false, never to true.
                if (formulasInRecipesDictionary.ContainsKey(formula.Id))
                {
                    var ids = formulasInRecipesDictionary.GetValueForKey(formula.Id);
                    if (DomainType.Name == BestmixDomainType.Recipe.Name)
                    {
                        // Recipe branch: each child is cloned from idMapping and given the row's
                        // target site and customer. The row then needs read permission on it, a
                        // status allowing copy, and create or update permission on its target.
                        foreach (var id in ids)
                        {
                            var subRecipe = idMapping.GetValueForKey(id).Clone();
                            // A status failure is recorded even when the row already failed for
                            // another reason.
                            if (!StatusSettingsHelper.CanCopyToSites(subRecipe))
                            {
                                copyToSitesRow.SubHasNoStatusPermission = true;
                                copyToSitesRow.Result = false;
                            }
                            subRecipe.Id = 0;

                            // Read failure is flagged only while the row still passes, so an
                            // earlier reason is not joined by this one.
                            if (!Permissions.HasDataPermission(subRecipe, EntityPermission.Read) && copyToSitesRow.Result)
                            {
                                copyToSitesRow.OriginalSubHasNoReadPermission = true;
                                copyToSitesRow.Result = false;
                            }
                            // Only matters when sub-recipes are copied to new versions; the status
                            // must allow creating one.
                            if (_sharedConfiguration.Configuration.Settings.CopySubRecipesToNewVersion)
                            {
                                if (subRecipe is ListRecipe listRecipe && !StatusSettingsHelper.CanCreateNewVersion(listRecipe))
                                {
                                    copyToSitesRow.Result = false;
                                    copyToSitesRow.CannotCopyToNewVersion = true;
                                }

                            }

                            ((IHasSiteId)subRecipe).SiteId = siteId;
                            // Same version rule as for main recipes, but driven by
                            // CopySubRecipesToNewVersion.
                            if (subRecipe.Version > 1)
                            {
                                if (!_sharedConfiguration.Configuration.Settings.CopySubRecipesToNewVersion)
                                {
                                    ((ListRecipe)(object)subRecipe).Version = 1;
                                }
                            }

                            if (_sharedConfiguration.Configuration.Settings.DoChangeCustomer)
                            {
                                ((IHasCustomerId)subRecipe).CustomerId = _sharedConfiguration.Configuration.Settings.ChangeCustomerId.Value;
                            }
                            // Site and customer are changed before this lookup, so it uses the
                            // clone's key after those changes.
                            var subTargetRecipe = targetedExistingFormulas.GetValueForKey(subRecipe.DomainKey);
                            // An existing target without update permission stops the loop over the
                            // remaining children. The flag is set only when the row was still
                            // passing. Children after the break are not added to the target id
                            // sets.
                            if (subTargetRecipe != null && !subTargetRecipe.HasUpdatePermission)
                            {
                                if (!copyToSitesRow.Result)
                                {
                                    break;
                                }
                                copyToSitesRow.SubHasNoUpdatePermission = true;
                                copyToSitesRow.Result = false;
                                break;
                            }

                            // Existing sub targets are recorded for tab checks, locking and the
                            // backend argument.
                            if (subTargetRecipe != null)
                            {
                                TargetEntityIds.Add(subTargetRecipe.Id);
                                TargetSubRecipeIds.Add(subTargetRecipe.Id);
                            }
                            else if (subTargetRecipe == null)
                            {
                                // Fill statusId also on main recipe
                                if (applicationSettings.UseRecipeStatuses && copyToSitesRow.Action == BestmixCopyToSitesActionType.Create && copiedFormula is ListRecipe)
                                {
                                    if (subRecipe.TemplateId.HasValue)
                                    {
                                        var statusFromTemplateSubRecipe = formulaTemplatePermissions.GetValueForKey(subRecipe.TemplateId.Value);
                                        if (statusFromTemplateSubRecipe != null)
                                        {
                                            ((IHasStatusId)copiedFormula).StatusId = statusFromTemplateSubRecipe.Value;
                                        }
                                    }
                                }

                                // A missing sub-recipe needs create permission. The same rules as
                                // the update case apply: flag only if still passing, and stop the
                                // loop either way.
                                if (!Permissions.HasDataPermission(subRecipe, EntityPermission.Create))
                                {
                                    if (!copyToSitesRow.Result)
                                    {
                                        break;
                                    }
                                    copyToSitesRow.SubHasNoCreatePermission = true;
                                    copyToSitesRow.Result = false;
                                    break;
                                }
                            }
                        }

                    }
                    else if (DomainType.Name == BestmixDomainType.Ration.Name)
                    {
                        // Ration branch: the children are recipes cloned from dictionaryRecipeById
                        // and matched against dictionaryRecipes. There is no version handling and
                        // no template status here.
                        foreach (var id in ids)
                        {
                            var subRation = dictionaryRecipeById.GetValueForKey(id).Clone(); //these can all be recipes
                            subRation.Id = 0;
                            if (!StatusSettingsHelper.CanCopyToSites(subRation))
                            {
                                copyToSitesRow.SubHasNoStatusPermission = true;
                                copyToSitesRow.Result = false;
                            }
                            if (!Permissions.HasDataPermission(subRation, EntityPermission.Read) && copyToSitesRow.Result == true)
                            {
                                copyToSitesRow.OriginalSubHasNoReadPermission = true;
                                copyToSitesRow.Result = false;
                            }

                            subRation.SiteId = siteId;
                            if (_sharedConfiguration.Configuration.Settings.DoChangeCustomer)
                            {
                                subRation.CustomerId = _sharedConfiguration.Configuration.Settings.ChangeCustomerId.Value;
                            }

                            // Looked up by the clone's DomainKey in the recipe map keyed by
                            // unblocked key, or else domain key.
                            var subTargetRation = dictionaryRecipes.GetValueForKey(subRation.DomainKey);
                            // Same stop rule as in the recipe branch: break out, and flag only
                            // when the row was still passing.
                            if (subTargetRation != null && !subTargetRation.HasUpdatePermission)
                            {
                                if (!copyToSitesRow.Result)
                                {
                                    break;
                                }
                                copyToSitesRow.SubHasNoUpdatePermission = true;
                                copyToSitesRow.Result = false;
                                break;

                            }

                            // Recorded in both sets so AddErrorIfTargetEntityIsLocked locks these
                            // ids as recipes, not rations.
                            if (subTargetRation != null)
                            {
                                TargetEntityIds.Add(subTargetRation.Id);
                                TargetSubRecipeIds.Add(subTargetRation.Id);
                            }
                            else if (subTargetRation == null)
                            {
                                if (!Permissions.HasDataPermission(subRation, EntityPermission.Create))
                                {
                                    if (!copyToSitesRow.Result)
                                    {
                                        break;
                                    }

                                    copyToSitesRow.SubHasNoCreatePermission = true;
                                    copyToSitesRow.Result = false;
                                    break;

                                }
                            }
                        }

                    }
                }

                // Added whatever the outcome, so failing rows stay visible with their flags and
                // tooltip.
                BatchProcessingCopyToSitesRows.Add(copyToSitesRow);
            }

        }
        // Reached after every formula and site pair has a row.
        return  true;
    }

    /// <summary>
    /// Adds a single error for the first id that has an open edit tab of DomainType, then stops;
    /// the other ids are not checked.
    /// </summary>
    private void AddErrorIfOneOfFormulasIsOpened(List<int> formulaIds)
    {
        foreach (var id in formulaIds)
        {
            var formulaTab = TabManager.GetEditTab(DomainType.DomainObjectType, id);
            if (formulaTab != null)
            {
                Errors.Add(BestmixToken.NotPossibleToCopy_EntityIsOpened.WithParamsToLower(DomainType.TranslateToken));
                return;
            }
        }
    }

    /// <summary>
    /// Same as AddErrorIfOneOfFormulasIsOpened but always checks recipe edit tabs, for sub-recipes
    /// of rations.
    /// </summary>
    private void AddErrorIfOneOfSubRecipesIsOpened(IEnumerable<int> recipeIds)
    {
        var recipeDomainType = NorrorelDomainType.GetByType(typeof(Recipe));
        foreach (var id in recipeIds)
        {
            if (TabManager.GetEditTab(recipeDomainType.DomainObjectType, id) != null)
            {
                Errors.Add(BestmixToken.NotPossibleToCopy_EntityIsOpened.WithParamsToLower(recipeDomainType.TranslateToken));
                return;
            }
        }
    }

    /// <summary>
    /// Builds the typed ids to lock from TargetEntityIds, adds nested sub-recipe ids fetched from
    /// the server, and checks open tabs for those. It then adds everything to the lock group. It
    /// returns without locking or fetching anything when there are no target ids.
    /// </summary>
    private async Task AddErrorIfTargetEntityIsLocked()
    {
        var isRation = DomainType.Name == BestmixDomainType.Ration.Name;
        // For rations, ids also in TargetSubRecipeIds are typed as recipes. Example: ration
        // targets [5, 9] with TargetSubRecipeIds {9} give (Ration, 5) and (Recipe, 9). For recipes
        // every id gets the Recipe type.
        var norrorelTypedIds = TargetEntityIds.Select(x => new NorrorelTypedId() { DomainTypeName = isRation && TargetSubRecipeIds.Contains(x) ? BestmixDomainType.Recipe.Name : DomainType.Name, Id = x }).ToList();
        if (norrorelTypedIds.IsNullOrEmpty())
        {
            return;
        }

        if (DomainType.Name == BestmixDomainType.Recipe.Name)
        {
            // All target ids are sent, main and sub, and the returned ids are locked as the
            // current domain type, which is Recipe here.
            var subRecipeIds = (await ExecuteFunction(ApiFunction.GetSubRecipeIdsToLockForRecipes, new Recipe(), new FunctionArgument().WithIntList(new List<int>(TargetEntityIds)))).Result.Json.FromJson<List<int>>();

            if (subRecipeIds.Any())
            {
                norrorelTypedIds.AddRange(subRecipeIds.Select(id => new NorrorelTypedId() { DomainTypeName = DomainType.Name, Id = id }));
            }
            // DomainType is Recipe in this branch, so this checks recipe edit tabs for the
            // returned ids.
            AddErrorIfOneOfFormulasIsOpened(subRecipeIds);

        }
        else if (DomainType.Name == BestmixDomainType.Ration.Name)
        {
            // Only ration ids are sent: the sub-recipe ids are removed first because this call
            // expects rations.
            var subRecipeIds = (await ExecuteFunction(ApiFunction.GetSubRecipeIdsToLockForRations, new Ration(), new FunctionArgument().WithIntList(new List<int>(TargetEntityIds.Except(TargetSubRecipeIds))))).Result.Json.FromJson<List<int>>();


            if (subRecipeIds.Any())
            {
                norrorelTypedIds.AddRange(subRecipeIds.Select(id => new NorrorelTypedId() { DomainTypeName = BestmixDomainType.Recipe.Name, Id = id }));
            }
            // Checks recipe tabs for both the server's ids and the sub-recipe targets found while
            // building rows.
            AddErrorIfOneOfSubRecipesIsOpened(subRecipeIds.Concat(TargetSubRecipeIds));

        }

        // A cancel result becomes a page error, so CheckForErrors fails and OnFinish stops before
        // enqueueing.
        var lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.SelectingItems, norrorelTypedIds, this, showMultiUserDataControl: true);
        if (lockResult == LockResult.CancelCurrentAction)
        {
            Errors.Add(BestmixToken.UILabel_ASelectedItemIsLocked);
        }
    }
    /// <summary>
    /// Clears errors and runs the tab and lock checks, collecting failed rows for the log. It
    /// optionally asks for a reason for change, then splits the rows into work for the backend and
    /// rows left alone. With no work it reports and unlocks at once. Otherwise it enqueues the copy
    /// and returns true without waiting; the result is shown by the completion callback.
    /// </summary>
    public async Task<bool> OnFinish()
    {
        Errors.Clear();

        var noErrors = await CheckForErrors();
        if (noErrors == false)
        {
            return false;
        }

        // Failed rows become log entries, except rows whose code generation failed. The list is
        // captured by the callback below and written to the log file later.
        var noPermissionFormulaLogs = new List<FormulaCopyToSitesDto>(BatchProcessingCopyToSitesRows.Where(x => x.Result == false && x.IsCodeGenerationFailed == false).Select(x => new FormulaCopyToSitesDto(x.CopiedEntity, x.Action.Name, x.SubHasNoCreatePermission, x.SubHasNoUpdatePermission, x.SubHasNoStatusPermission)));
        if (_applicationSettings.RecipeAuditTrailAskReasonForChange)
        {
            // Cancelling the dialog returns false before anything is enqueued; the lock group
            // stays in place.
            var dialoggg = new ReasonForChangeViewModel(ReasonForChange);

            if (await DialogProvider.ShowDialog(dialoggg, this) == false)
            {
                return false;
            }
        }

        // Rows that are not NoAction and still pass become (source id, target site, target id)
        // tuples. All other rows go to the no-action list. Example: A create/pass, B update/fail
        // and C NoAction give one tuple for A and no-action entries for B and C.
        var formulaCopyToSitesArg = new FormulaCopyToSitesArg(BatchProcessingCopyToSitesRows.Where(r => r.Action.Name != BestmixCopyToSitesActionType.NoAction.Name && r.Result == true).Select(x => Tuple.Create(x.SourceEntityId, ((IHasSiteId)x.CopiedEntity).SiteId, x.TargetEntityId)).ToList(), _sharedConfiguration.Configuration.Selections.FormulaSelectionItems, DomainType.Name, _sharedConfiguration.Configuration.Settings.CopyRecipesToNewVersion, _sharedConfiguration.Configuration.Settings.CopySubRecipesToNewVersion, _sharedConfiguration.Configuration.Settings.ChangeCustomerId, TargetSubRecipeIds, ReasonForChange.ReasonForChange,
            BatchProcessingCopyToSitesRows.Where(r => r.Action.Name == BestmixCopyToSitesActionType.NoAction.Name || r.Result == false).Select(x => new NoActionRecipeIdSiteRecordId(x.SourceEntityId, ((IHasSiteId)x.CopiedEntity).SiteId)).ToList());
        // edge case for no actions because of no material permission. nothing will be selected.

        if (formulaCopyToSitesArg.SourceIdsWithSiteAndTarget.IsNullOrEmpty())
        {
            // Nothing to send: show the log if any rows failed, otherwise the completion dialog,
            // and unlock right away because no job will run.
            if (noPermissionFormulaLogs.Any())
            {
                ShowLogs(new FormulaCopyToSitesResult(DomainType.Name), noPermissionFormulaLogs);

            }
            else
            {
                _wizardOwner.DialogProvider.ShowHideableDialog(_wizardOwner, DomainType.TranslateTokenPlural, BestmixToken.UILabel_CopyToSitesComplete, DomainType.TranslateTokenPlural, MsgBoxButton.Ok, MsgBoxImage.Information);
            }
            _entityLockHelper?.UnlockEntityGroup();

            return true;
        }

        IQueuedFunctionJob queuedFunctionProgress;
        // ChangeSubRecipes picks which of the two backend copy functions runs; both get the same
        // argument.
        if (_sharedConfiguration.Configuration.Settings.ChangeSubRecipes)
        {
            queuedFunctionProgress = await QueuedBackendClient.EnqueueFunction(DomainType, ApiFunction.FormulaCopyToSitesUpdateSubRecipes, formulaCopyToSitesArg);
        }
        else
        {
            queuedFunctionProgress = await QueuedBackendClient.EnqueueFunction(DomainType, ApiFunction.FormulaCopyToSitesReplaceSubRecipes, formulaCopyToSitesArg);
        }

        // Runs when the queued job reports completion. A faulted job shows an error box. Otherwise
        // the log is shown when the backend asks for it or when rows failed on the client; with
        // neither, the completion dialog appears.
        var notificationHandler = new QueuedFunctionProgressNotificationHandler(QueuedBackendClient, queuedFunctionProgress.Id, null, completedNotification =>
        {
            var queuedFunctionResult = completedNotification.Message.FromJson<QueuedFunctionResult>();
            if (queuedFunctionResult.IsFaulted)
            {
                _wizardOwner.DialogProvider.ShowMessageBox(_wizardOwner, BestmixToken.ErrMsg_CopyToSitesActionNotExecuted, BestmixToken.ErrMsg_BatchProcessing_CopyToSitesTitle.WithParamsToLower(DomainType.TranslateTokenPlural), MsgBoxButton.Ok, MsgBoxImage.Error);
                return Task.CompletedTask;
            }
            var copyToSitesResult = queuedFunctionResult.FunctionResponse.Result.Json.FromJson<FormulaCopyToSitesResult>();
            if (copyToSitesResult.ShowMessageWithLogs || noPermissionFormulaLogs.Any())
            {
                ShowLogs(copyToSitesResult, noPermissionFormulaLogs);
            }
            else
            {
                _wizardOwner.DialogProvider.ShowHideableDialog(_wizardOwner, DomainType.TranslateTokenPlural, BestmixToken.UILabel_CopyToSitesComplete, DomainType.TranslateTokenPlural, MsgBoxButton.Ok, MsgBoxImage.Information);
            }
            return Task.CompletedTask;
        });

        // Unlocks when the job's task ends, whether it succeeded or faulted, since ContinueWith
        // runs on any completion.
        queuedFunctionProgress.Task?.ContinueWith(_ =>
        {
            _entityLockHelper?.UnlockEntityGroup();
        });
        return true;
    }

    /// <summary>
    /// Writes the log file first, then asks whether to open it; Yes opens the file path.
    /// </summary>
    private void ShowLogs(FormulaCopyToSitesResult result, List<FormulaCopyToSitesDto> noPermissionFormulaLogs)
    {
        var logFilePath = CreateLog(result, noPermissionFormulaLogs);
        var messageTextToken = BestmixToken.MsgBox_CopyToSitesSucceededWithCommentsTitle;
        if (_wizardOwner.DialogProvider.ShowMessageBox(_wizardOwner, BestmixToken.MsgBox_DoYouWantToOpenTheLogFile, messageTextToken, MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
        {
            NorrorelProcess.Start(logFilePath);
        }
    }

    /// <summary>
    /// Writes one log file for this run: a header line, then failure lines, then product master
    /// conflict lines. Client-side rows with IssueOnMain get the main-permission message. Every
    /// client-side row also gets exactly one sub-formula message, chosen by SubNoStatusPermission.
    /// Backend permission, duplicate and link logs follow.
    /// </summary>
    private static string CreateLog(FormulaCopyToSitesResult formulaCopyToSitesResult, List<FormulaCopyToSitesDto> noPermissionFormulaLogs)
    {
        // The path comes from the helper, built from the CopyToSites name and the current local
        // time.
        var path = LogFileHelper.GetLogFilePath("CopyToSites", DateTime.Now);
        var failedLogs = new List<string>();
        var duplicateLogs = new List<string>();
        foreach (var log in noPermissionFormulaLogs.Where(x => x.IssueOnMain))
        {
            failedLogs.Add((string)BestmixToken.ErrMsg_InsufficientPermissionsFormula.WithParams(new object[] { log.LoggingDisplayValue, formulaCopyToSitesResult.DomainType.TranslateToken }));
        }

        foreach (var log in noPermissionFormulaLogs.Where(x => x.SubNoStatusPermission == false))
        {
            failedLogs.Add((string)BestmixToken.ErrMsg_InsufficientCreateUpdatePermissionsOnSubFormula.WithParams(new object[] { log.LoggingDisplayValue, formulaCopyToSitesResult.DomainType.TranslateToken }));
        }

        foreach (var log in noPermissionFormulaLogs.Where(x => x.SubNoStatusPermission == true))
        {
            failedLogs.Add((string)BestmixToken.ErrMsg_InsufficientStatusPermissionsOnSubFormula.WithParams(new object[] { log.LoggingDisplayValue }));
        }
        foreach (var log in formulaCopyToSitesResult.PermissionLogs)
        {
            failedLogs.Add((string)BestmixToken.ErrMsg_InsufficientPermissionProductMaster.WithParams(new object[] { log.FormulaDto.LoggingDisplayValue, log.ProductMasterCode }));
        }

        foreach (var log in formulaCopyToSitesResult.DuplicateLogs)
        {
            duplicateLogs.Add((string)BestmixToken.ErrMsg_AlreadyExistingProductMasterForSite.WithParams(new object[] { log.FormulaDto.LoggingDisplayValue, log.ProductMasterCode, log.ProductMasterSiteCode }));
        }

        foreach (var log in formulaCopyToSitesResult.LinkNotPossibleLogs)
        {
            duplicateLogs.Add((string)BestmixToken.ErrMsg_AlreadyLinkedProductMasterToRecipe.WithParams(new object[] { log.FormulaDto.LoggingDisplayValue, log.ProductMasterCode }));
        }

        // AppendAllText creates the file when it does not exist; the AppendAllLines calls add each
        // entry as its own line.
        File.AppendAllText(path, (string)BestmixToken.ErrMsg_CopyToSitesNotSucceeded.WithParamsToLower(formulaCopyToSitesResult.DomainType.TranslateToken));
        File.AppendAllLines(path, failedLogs);
        File.AppendAllLines(path, duplicateLogs);
        return path;
    }

    /// <summary>
    /// Reclassifies every row by exact DomainKey against all current list objects. A match becomes
    /// Update with that target id, anything else becomes Create with no target. Every row is marked
    /// as passing. ToDictionary throws if two list objects share a DomainKey.
    /// </summary>
    private async Task FillTargetEntitiesForCopyRows()
    {
        var allTargetEntities = await ApiClient.GetListObjects<TListFormula>();

        var dictTargetTemplates = allTargetEntities.ToDictionary(x => x.DomainKey);
        foreach (var batchRow in BatchProcessingCopyToSitesRows)
        {
            var key = batchRow.CopiedEntity.DomainKey;

            if (dictTargetTemplates.TryGetValue(key, out var target))
            {
                batchRow.TargetEntityId = target.Id;
                batchRow.Action = BestmixCopyToSitesActionType.Update;
                batchRow.Result = true;
            }
            else
            {
                batchRow.TargetEntityId = null;
                batchRow.Action = BestmixCopyToSitesActionType.Create;
                batchRow.Result = true;
            }
        }
    }

    /// <summary>
    /// Both checks run in sequence only while there are no errors, and OnFinish clears the errors
    /// first. An open-tab error does not skip the lock step, so locks may still be added. Returns
    /// true only when neither check added an error.
    /// </summary>
    private async Task<bool> CheckForErrors()
    {
        if (Errors.Any() == false)
        {
            AddErrorIfOneOfFormulasIsOpened(TargetEntityIds);
            await AddErrorIfTargetEntityIsLocked();
        }

        if (Errors.Any())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Assigns one temporary code per entity by index, so the helper must return at least as many
    /// codes as there are entities.
    /// </summary>
    public void FillTemporaryCodesForRecipes(IList<Recipe> entities)
    {
        IList<string> newCodes = CodeGenerationHelper.GetTemporaryCodes(entities.Count);
        for (int i = 0; i < entities.Count; i++)
        {
            entities[i].Code = newCodes[i];
        }
    }
}
