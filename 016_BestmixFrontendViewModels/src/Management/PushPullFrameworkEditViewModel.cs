/*
 * Edit screen for push-pull frameworks whose subtype is "Recipes" or "Ingredients". On open, the
 * subtype picks the settings form and the query definition type. A validator is then built with
 * OnBeforeValidate attached, and the rights on items in the saved filter are checked; the screen
 * closes if they are insufficient. Only then is the query editor loaded. Before validation the
 * editor's filter is written to the entity as JSON, and saving is refused while errors remain.
 * Pending changes combine the query editor's state with the base entity check.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Business.Validators;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Management
{
  public class PushPullFrameworkEditViewModel :
    EditViewModelBase<PushPullFramework>, IHasTabIndexValidation
  {
    /// <summary>
    /// Tab positions compared against SelectedTabIndex; index 3 is the used-entities tab, whose
    /// grid is rebuilt on demand.
    /// </summary>
    private const int _tabIndexGeneral = 0;
    private const int _tabIndexSettings = 1;
    private const int _tabIndexConditions = 2;
    private const int _tabIndexUsedEntities = 3;

    /// <summary>
    /// Ten per-tab error flags; only indexes 0 to 3 have named constants here.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];
    private NorrorelTranslateToken contentToken;
    private int selectedTabIndex;
    private INorrorelFormContext settingsFormContext;
    private INorrorelGridContext usedEntitiesGridContext;
    private QueryDefinitionControlViewModel queryDefinitionControlViewModel;
    private BestmixQueryDefinitionType _queryDefinitionType;

    public NorrorelTranslateToken ContentToken
    {
      get { return contentToken; }
      set
      {
        if (Equals(contentToken, value))
          return;
        contentToken = value;
        OnPropertyChanged(nameof(ContentToken));
      }
    }

    public int SelectedTabIndex
    {
      get { return selectedTabIndex; }
      set
      {
        if (selectedTabIndex == value)
          return;
        selectedTabIndex = value;
        OnPropertyChanged(nameof(SelectedTabIndex));
      }
    }

    public INorrorelFormContext SettingsFormContext
    {
      get { return settingsFormContext; }
      set
      {
        if (Equals(settingsFormContext, value))
          return;
        settingsFormContext = value;
        OnPropertyChanged(nameof(SettingsFormContext));
      }
    }

    public INorrorelGridContext UsedEntitiesGridContext
    {
      get { return usedEntitiesGridContext; }
      set
      {
        if (Equals(usedEntitiesGridContext, value))
          return;
        usedEntitiesGridContext = value;
        OnPropertyChanged(nameof(UsedEntitiesGridContext));
      }
    }

    public QueryDefinitionControlViewModel QueryDefinitionControlViewModel
    {
      get { return queryDefinitionControlViewModel; }
      set
      {
        if (Equals(queryDefinitionControlViewModel, value))
          return;
        queryDefinitionControlViewModel = value;
        OnPropertyChanged(nameof(QueryDefinitionControlViewModel));
      }
    }

    /// <summary>
    /// True only for recipe frameworks, and only when the user holds the tab's function permission;
    /// a null Entity yields false.
    /// </summary>
    public bool UsedEntitiesVisible =>
      Permissions.HasFunctionPermission(BestmixFunctionPermission.PushPullFramework_TabUsedItems)
      && Entity?.DomainSubTypeName == "Recipes";

    public override async Task OnInitialized()
    {
      await base.OnInitialized();
      // New entities open on the General tab, existing ones go straight to Settings.
      SelectedTabIndex = IsNewlyCreatedEntity ? _tabIndexGeneral : _tabIndexSettings;
    }

    /// <summary>
    /// BeforeValidate handler: converts the query editor's current filter into a typed filter and
    /// stores it as JSON on the entity, so validation sees the query as edited.
    /// </summary>
    private void OnBeforeValidate(object sender, PushPullFramework entity)
    {
      var wrappedFilterGroup = QueryDefinitionControlViewModel.GetFilterDto();

      // A null selected name gives a null customer-specific filter; otherwise the name is resolved
      // to the ingredient enum value.
      var ingredientCustomerSpecificFilter = QueryDefinitionControlViewModel.SelectedCustomerSpecificFilterName == null
        ? null
        : NorrorelEnum.GetByName<Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums.IngredientCustomerSpecificFilter>(
          QueryDefinitionControlViewModel.SelectedCustomerSpecificFilterName);

      // Recipes get a formula filter; every other subtype is built as an ingredient filter that
      // also carries the customer-specific filter.
      IFilter filter =
        Entity.DomainSubTypeName == "Recipes"
          ? new Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework.FormulaPushPullFrameworkFilter((Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework.FormulaPushPullFrameworkFilterGroup)wrappedFilterGroup)
          : new Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework.IngredientPushPullFrameworkFilter(
            (Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework.IngredientPushPullFrameworkFilterGroup)wrappedFilterGroup, ingredientCustomerSpecificFilter);

      Entity.SetFilterJson(filter);
      // Lets the query editor display its own errors next to the entity's.
      QueryDefinitionControlViewModel.ShowValidationErrors();
    }

    public override async Task OnAfterEntityOpened()
    {
      await base.OnAfterEntityOpened();
      // The token receives the subtype name as stored and in lower case, e.g. "Recipes" and
      // "recipes".
      ContentToken = BestmixToken.UiLabel_PushPullFrameworkConditions.WithParams(Entity.DomainSubTypeName, Entity.DomainSubTypeName.ToLower());
      UsedEntitiesGridContext = Entity.UsedEntities.CreateUsedEntitiesGridContext();

      // Must run before the validator is built, because it sets _queryDefinitionType, whose domain
      // type the validator receives and which LoadQueryDefinitionControl also uses.
      CreateValidatorAndSettingsContext();

      var validator = new PushPullFrameworkValidator(this, ApiClient.ListObjectCache, Permissions, _queryDefinitionType.GetDomainType());
      validator.BeforeValidate += OnBeforeValidate;
      Validator = validator;

      // If the saved filter refers to items the user lacks rights for, a message is shown and the
      // screen closes without loading the query editor.
      if (!await validator.ValidateSelectedItemsRights(Entity.Filter?.FilterGroup))
      {
        DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_OpenPushPullFrameworkFilterEntitiesInsufficientRights,
          BestmixDomainType.PushPullFramework.TranslateToken);

        await TryCloseAsync(dialogResult: true);
        return;
      }

      // Reached only when the rights check passed.
      await LoadQueryDefinitionControl();
    }

    private void CreateValidatorAndSettingsContext()
    {
      // Only the two named subtypes set a form and a query type; any other subtype leaves the
      // previous values in place.
      switch (Entity.DomainSubTypeName)
      {
        case "Recipes":
          SettingsFormContext = FormulaPushPullFrameworkViewModelHelper.CreateSettingsFormContext(SetOverwriteName, this, false);
          _queryDefinitionType = BestmixQueryDefinitionType.FormulaPushPullFrameworkQueryDefinition;
          break;
        case "Ingredients":
          SettingsFormContext = IngredientPushPullFrameworkViewModelHelper.CreateSettingsFormContext(false);
          _queryDefinitionType = BestmixQueryDefinitionType.IngredientPushPullFrameworkQueryDefinition;
          break;
      }
      SettingsFormContext.Entity = Entity;
    }

    /// <summary>
    /// Used entities are recomputed from the current filter JSON only when the used-entities tab is
    /// the one selected.
    /// </summary>
    public void TabChanged()
    {
      if (SelectedTabIndex == _tabIndexUsedEntities)
      {
        SetUsedEntitiesAndCreateGridContext();
      }
    }

    /// <summary>
    /// Callback for the recipe settings form: maps the chosen name to an overwrite type and stores
    /// its string form; nothing happens when recipe settings are absent.
    /// </summary>
    private async Task SetOverwriteName(string arg)
    {
      if (Entity?.FormulaPushPullSettings != null)
      {
        Entity.FormulaPushPullSettings.OverwriteTypeName = BestmixPushPullOverwriteType.GetByName(arg).ToString();
      }

      await Task.CompletedTask;
    }

    public override async Task<bool> OnBeforeEntitySave()
    {
      // Runs the validator attached in OnAfterEntityOpened, which has OnBeforeValidate subscribed.
      await Validator.Validate(Entity);

      if (HasValidationErrors)
      {
        // An incomplete query gets its own message; any other error uses the generic save-failed
        // message.
        if (Entity.FieldErrors.Any(x => x.ErrorTokenName == BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete.Name))
        {
          DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete,
            NorrorelTranslateToken.MsgBox_SaveFailedTitle);
        }
        else
        {
          ShowSaveFailedMessage(Entity);
        }

        // Returning false stops the save.
        return false;
      }

      return true;
    }

    public override async Task OnAfterEntitySaved()
    {
      await base.OnAfterEntitySaved();
      // Makes the saved query the baseline, so HasChangesInQuery reports false until it is edited
      // again.
      QueryDefinitionControlViewModel.SetStateToNoChanges();
    }

    public override async Task OnAfterEntityRefreshed()
    {
      await base.OnAfterEntityRefreshed();

      // After a refresh the used-entities grid is rebuilt, but only while its tab is showing.
      if (SelectedTabIndex == _tabIndexUsedEntities)
      {
        SetUsedEntitiesAndCreateGridContext();
      }
    }

    public override Task CustomizeHeaderFormContext(NorrorelFormContext<PushPullFramework> formContext)
    {
      // Adds a one-way, read-only field to the header that shows the subtype's display value.
      formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.DisplayValue)
        .WithIsOneWayBinding(true)
        .WithIsReadOnly(true);

      return Task.CompletedTask;
    }

    private void SetUsedEntitiesAndCreateGridContext()
    {
      // Used entities are always looked up with the recipe query definition name, whatever the
      // framework's subtype.
      Entity.UsedEntities = FilterReferenceHelper.GetUsedEntities(Entity.FilterJson, BestmixQueryDefinitionType.RecipeQueryDefinition.Name);
      UsedEntitiesGridContext = Entity.UsedEntities.CreateUsedEntitiesGridContext();
    }

    private bool HasChangesInQuery()
    {
      // Query edits count only when the user may update and the screen is not in view mode; an
      // editor that is not yet loaded counts as unchanged.
      if (!HasAccessUpdate || IsViewMode)
        return false;

      return QueryDefinitionControlViewModel?.HasChanges ?? false;
    }

    public override async Task<bool> HasPendingChanges()
    {
      // A change in the query is enough; the base check runs only when the query is unchanged.
      bool hasPendingChanges = HasChangesInQuery();

      if (!hasPendingChanges)
        hasPendingChanges = await base.HasPendingChanges();

      return hasPendingChanges;
    }

    /// <summary>
    /// Field names per tab for tab validation. General returns the header form's bound fields and
    /// Conditions maps to Filter. Settings, used entities or any other index return an empty list.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
      switch (tabIndex)
      {
        case _tabIndexGeneral:
          return TabValidator.GetBoundFields(HeaderFormContext);
        case _tabIndexConditions:
          return new List<string>{nameof(Entity.Filter)};
      }

      return new List<string>();
    }

    private async Task LoadQueryDefinitionControl()
    {
      // Factory and DTO mapper are created for the query definition type chosen by subtype.
      var viewModelFactory = await QueryViewModelFactory.CreateInstance(this, () => false, _queryDefinitionType, false);
      var viewModelMapper = viewModelFactory.CreateViewModelToDtoMapper();

      // The JSON callback stores new filter JSON on the entity and reloads the editor from the
      // resulting Entity.Filter, so the entity and the editor stay in step.
      QueryDefinitionControlViewModel = new QueryDefinitionControlViewModel(this, viewModelFactory, viewModelMapper,
        _queryDefinitionType,
        async json =>
        {
          Entity.SetFilterJson(json);
          await QueryDefinitionControlViewModel.LoadFilter(Entity.Filter, false);
        },
        true
      );
      // The second argument is true only for ingredient frameworks.
      await QueryDefinitionControlViewModel.LoadFilter(Entity.Filter, _queryDefinitionType.Name == BestmixQueryDefinitionType.IngredientPushPullFrameworkQueryDefinition.Name);
      // Loading the stored filter must not count as an edit, so a freshly opened screen reports no
      // pending query changes.
      QueryDefinitionControlViewModel.SetStateToNoChanges();
    }
  }
}
