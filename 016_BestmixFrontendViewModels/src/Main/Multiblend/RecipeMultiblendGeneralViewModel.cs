/*
 * Builds the form shown on the general tab of a multiblend recipe editor and wires its field edits
 * back to the recipe and to sibling views. The form is rebuilt as a new context on initialization
 * and after every entity refresh. Fields are filled from the entity and from list objects fetched
 * through ApiClient. The parent's template settings and label width are applied before the form is
 * published through GeneralFormContext. Edits to location or animal group run server functions, an
 * animal type change marks the parent's nutrient view for refresh, a solver options edit asks the
 * helper for a solver status rebuild, and a site change pushes a site filter to the parent's
 * formulas view.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Builders;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed class RecipeMultiblendGeneralViewModel : EditViewModelPartBase<RecipeMultiblend>
{
    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    /// <summary>
    /// Backing field for HasFormulasSelected, which makes the site lookup read-only; it is only
    /// assigned while building a single-site form.
    /// </summary>
    private bool _hasFormulasSelected;

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_General;

    /// <summary>
    /// Computed from Entity.ProjectTypeName on each read, so it follows the entity after a refresh.
    /// </summary>
    public bool IsSingleSiteType => BestmixFormulaProjectSpecificType.IsSingleSiteType(Entity.ProjectTypeName);

    public bool HasFormulasSelected
    {
        get => _hasFormulasSelected;
        set
        {
            // PropertyChanged is raised only on a real change, so rebuilding a form with the same
            // formula state sends no notification.
            if (_hasFormulasSelected == value) return;
            _hasFormulasSelected = value;
            OnPropertyChanged(nameof(HasFormulasSelected));
        }
    }

    public RecipeMultiblendGeneralViewModel(RecipeMultiblendViewModelHelper viewModelHelper)
    {
        _viewModelHelper = viewModelHelper;
    }

    private NorrorelFormContext<RecipeMultiblend>? _generalFormContext;

    public NorrorelFormContext<RecipeMultiblend>? GeneralFormContext
    {
        get => _generalFormContext;
        set
        {
            // Each rebuild creates a new context instance, so bindings are normally notified after
            // CreateAndSetGeneralFormContext.
            if (Equals(_generalFormContext, value)) return;
            _generalFormContext = value;
            OnPropertyChanged(nameof(GeneralFormContext));
        }
    }

    /// <summary>
    /// The null-forgiving cast gives null if the parent is another type, and the member accesses
    /// below would then throw.
    /// </summary>
    private RecipeMultiblendEditViewModel ParentViewModel => (base.ParentViewModel as RecipeMultiblendEditViewModel)!;

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The form is built only after base initialization, because it reads Entity and the
        // parent's settings.
        await CreateAndSetGeneralFormContext();
    }

    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();
        await CreateAndSetGeneralFormContext();

        GeneralFormContext?.ApplyTemplateSettings(ParentViewModel.GetFormFieldTemplateSettings());
    }

    private async Task CreateAndSetGeneralFormContext()
    {
        // A fresh context is built on every call and replaces the previous one whole, so no field
        // state carries over between builds.
        var ctx = new NorrorelFormContext<RecipeMultiblend>();

        // --- siteId (FK to ListSite, only for single-site projects) ---
        if (IsSingleSiteType)
        {
            // Once any formula exists the site is locked: with 3 formulas this is true, and the
            // dynamic read-only check below disables the site field.
            HasFormulasSelected = Entity.Formulas.Count > 0;
            var sites = await ApiClient.GetListObjects<ListSite>();
            // Only sites the user can read are offered, and the second condition also drops the
            // entry with Id -1.
            var filterSites = new NorrorelFilter<ListSite>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);
            filterSites.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEquals, -1);
            
            ctx.AddFieldForeignKeyLookup<RecipeMultiblend, ListSite>(
                    this,
                    this,
                    BestmixToken.Field_Site,
                    x => x.Site,
                    sites,
                    filterSites,
                    null!,
                    OnSiteChanged)
                .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Site)
                .WithDynamicIsReadOnly(() => HasFormulasSelected);
        }

        // Visibility is taken from Customer.Id when the form is built, so a customer change only
        // shows after the next rebuild.
        ctx.AddFieldText(
                BestmixToken.Field_Customer,
                x => x.Customer)
            .WithIsOneWayBinding(true)
            .WithIsReadOnly(true)
            .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Customer)
            .WithIsVisible(Entity.Customer.Id > 0);

        // --- locationcode (text + embedded lookupedit) ---
        var locationLookupGrid = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(() => Entity.Customer.Locations);
        // Each lookup keeps its grid layout and its popup window settings under separate user
        // setting keys.
        locationLookupGrid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Multiblend_Intermediate_LocationLookupGrid);
        locationLookupGrid.UserSettingsForLookupEdit = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Multiblend_Intermediate_LocationLookup);
        // The lookup grid reads Entity.Customer.Locations through a lambda, so it lists the
        // current customer's locations, and user edits go to SetLocation.
        ctx.AddFieldLookupedit<string>(
                BestmixToken.Field_Location,
                x => x.LocationCode,
                locationLookupGrid,
                displayWidth: DisplayWidth.Medium,
                onFieldUserEdited: SetLocation)
            .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Location)
            .WithIsVisible(Entity.Customer.Id > 0);

        // --- animalgroupcode (text + embedded lookupedit) ---
        var animalGroupLookupGrid = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(() => Entity.Customer.AnimalGroups);
        animalGroupLookupGrid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Multiblend_Intermediate_AnimalGroupLookupGrid);
        animalGroupLookupGrid.UserSettingsForLookupEdit = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Multiblend_Intermediate_AnimalGroupLookup);

        // User edits go to SetAnimalGroup, which sends the code to the server, not to a direct
        // write on the entity.
        ctx.AddFieldLookupedit<string>(
                BestmixToken.Field_AnimalGroup,
                x => x.AnimalGroupCode,
                animalGroupLookupGrid,
                displayWidth: DisplayWidth.Medium,
                onFieldUserEdited: SetAnimalGroup)
            .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.AnimalGroup)
            .WithIsVisible(Entity.Customer.Id > 0);

        // Shows the translated name of the project type, read-only and one-way, so it cannot be
        // edited here.
        ctx.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.ProjectType.TranslateToken.TokenTranslatedValue)
            .WithIsOneWayBinding(true)
            .WithIsReadOnly(true)
            .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Type);

        ctx.AddFieldText(BestmixToken.Field_Template, x => x.RecipeProjectTemplate)
            .WithIsOneWayBinding(true)
            .WithIsReadOnly(true)
            .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Template);

        // --- animaltypeid (FK to ListAnimalType) ---
        var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
        // No filter is given, so every fetched animal type is offered; a change runs
        // OnAnimalTypeChanged.
        ctx.AddFieldForeignKeyLookup<RecipeMultiblend, ListAnimalType>(
                this,
                this,
                BestmixToken.UILabel_UseNutrientSelectionOfAnimalType,
                x => x.AnimalType,
                animalTypes,
                null!,
                null!,
                OnAnimalTypeChanged)
            .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.AnimalType);

        // --- reportCustomerId (FK to ListCustomer) ---
        var reportCustomers = await ApiClient.GetListObjects<ListCustomer>();
        ctx.AddFieldForeignKeyLookup<RecipeMultiblend, ListCustomer>(
                this,
                this,
                BestmixToken.Field_ReportCustomer,
                x => x.ReportCustomer,
                reportCustomers,
                null!,
                null!,
                null!,
                false,
                false,
                null!,
                false,
                false,
                null!,
                true)
            .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.ReportCustomer);

        // --- optimization solver options ---
        ctx.AddFieldText(BestmixToken.Field_OptimizationSolverOptions, t => t.OptimizationSolverOptions, displayWidth: DisplayWidth.Large, onFieldUserEdited: OnSolverSettingsChanged)
            .WithDisplayHeightInPixels(100)
            .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.OptimizationSolverOptions).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.RecipeProjectTemplate, BestmixToken.Field_OptimizationSolverOptionsInfoTitle, BestmixToken.Field_OptimizationSolverOptionsInfo, this));

        // The memo height is set through the property because the fluent chain ends at WithKey.
        ctx.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, displayWidth: DisplayWidth.Large)
            .WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Memo)
            .DisplayHeightInPixels = 200;

        // A lambda is used so the context always reads the current Entity, not the instance
        // present at build time.
        ctx.DynamicEntity = () => Entity;

        // Template settings and label width are applied before publishing, so bindings never see
        // an unconfigured form.
        ctx.ApplyTemplateSettings(ParentViewModel.GetFormFieldTemplateSettings());
        ctx.LabelWidth = ParentViewModel.HeaderLabelWidth;
        GeneralFormContext = ctx;

        await Task.CompletedTask;
    }

    public async Task SetLocation(object? arg)
    {
        // Nothing is sent when there is no entity or the code is unchanged; re-entering the
        // current code "A1" makes no server call, and a null arg with a null current code also
        // returns.
        if (Entity == null || Entity.LocationCode == arg?.ToString()) return;

        // The server function makes the change, so any side effects come from the server's result
        // and not from this view model.
        await ExecuteFunction(ApiFunction.SetLocation, Entity, new FunctionArgument().WithString(arg?.ToString()));
    }

    public async Task SetAnimalGroup(object? arg)
    {
        if (Entity == null || Entity.AnimalGroupCode == arg?.ToString()) return;

        await ExecuteFunction(ApiFunction.SetAnimalGroup, Entity, new FunctionArgument().WithString(arg?.ToString()));
    }

    private Task OnAnimalTypeChanged(ListAnimalType? t)
    {
        // The nutrient selection table is only marked for refresh, so the rebuild is deferred
        // until that view is next activated.
        ParentViewModel.FormulaMultiblendNutrientsViewModel.RefreshNutrientSelectionTableOnNextActivate();
        return Task.CompletedTask;
    }

    private Task OnSolverSettingsChanged(string? newValue)
    {
        // Any edit of the options text, even one giving the same value, asks the helper for a
        // solver status rebuild.
        _viewModelHelper.EnsureSolverStatusRebuild();
        return Task.CompletedTask;
    }

    /// <summary>
    /// A null site adds a SiteId filter on the fixed value -2. Any other site adds a SiteId filter
    /// on that site's Id, so the overview is narrowed to the selected site.
    /// </summary>
    private async Task OnSiteChanged(ListSite? site)
    {
        // The filter targets the formulas view's overview rows and holds exactly one SiteId
        // condition after the branch below.
        var filter = new NorrorelFilter<RecipeMultiblendRecipeOverviewRow>();

        if (site == null)
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.SiteId, NorrorelFilterOperator.Equals, -2);
        else
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.SiteId, NorrorelFilterOperator.Equals, site.Id);

        // The parent is told about the site first, and then the formulas view gets the new filter
        // and rebuilds its buttons with it.
        await ParentViewModel.SiteFilterSelected(site);

        ParentViewModel.FormulaMultiblendFormulasViewModel.FormulaSiteFilter = filter;
        ParentViewModel.FormulaMultiblendFormulasViewModel.CreateAndSetFormulasButtons();

        await Task.CompletedTask;
    }
}
