/*
 * Drives the edit screen for one customer. Each tab is shown only when three things hold: the user
 * has the tab's function permission, the customer's template marks the tab visible, and any
 * tab-specific condition is met. After an entity opens, the template is fetched and each tab's
 * part view model is added or removed to match. On the first load the template's default tab is
 * activated. The read-only state for unit fields and a validator are then rebuilt. Saving asks
 * before dropping animals that have no livestock stage. A failed save lists the generic and
 * livestock-priority errors in one message box. The button bar can gain a relation-tables dialog.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.Customer;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Customers;

/// <summary>
/// Each tab part property is null whenever its tab is not attached, so a null check tells whether
/// the part is currently registered with the edit view model.
/// </summary>
public class CustomerEditViewModel : EditViewModelBase<Customer>
{
    // internal for use in same assembly (and associated unit tests)
    internal bool ViewLoaded { get; set => SetField(ref field, value); }

    // tab visibility based on customer template and function permission
    public bool IsContactInfoTabVisible
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_TabContactInfo) &&
           CustomerTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.CustomerTabKey.ContactInfo.Name) == true;

    /// <summary>
    /// The "== true" comparisons turn a null anywhere in the template chain into false, so a
    /// missing template hides the tab. This tab also needs the template to have at least one
    /// parameter value.
    /// </summary>
    public bool IsParametersTabVisible
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_TabParameters) &&
           CustomerTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.CustomerTabKey.Parameters.Name) == true &&
           CustomerTemplate?.ParameterValues?.Any() == true;

    /// <summary>
    /// Hidden when the template has no location parameter values, even if permission and tab
    /// setting allow it.
    /// </summary>
    public bool IsLocationsTabVisible
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_TabLocations) &&
           CustomerTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.CustomerTabKey.Locations.Name) == true &&
           CustomerTemplate?.LocationsParameterValues?.Any() == true;

    /// <summary>
    /// Needs at least one selected model animal group; a template whose groups are all unselected
    /// hides the tab.
    /// </summary>
    public bool IsAnimalGroupsTabVisible
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_TabAnimalGroups) &&
           CustomerTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.CustomerTabKey.AnimalGroups.Name) == true &&
           CustomerTemplate?.ModelAnimalGroups?.Any(v => v.Selected) == true;

    /// <summary>
    /// Unlike the other tabs, the extra condition here is the Feed feature rather than template
    /// content.
    /// </summary>
    public bool IsLivestockTabVisible
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_TabLivestock) &&
           CustomerTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.CustomerTabKey.Livestock.Name) == true &&
           Permissions.HasFeature(BestmixFeature.Feed);

    /// <summary>
    /// A new customer, with Id -1, hides this tab. When no entity is set, null != -1 is true, so
    /// only permission and template decide.
    /// </summary>
    public bool IsProductionParametersTabVisible
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_TabProductionParameters) &&
           CustomerTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.CustomerTabKey.ProductionParameters.Name) == true &&
           Entity?.Id != -1;

    /// <summary>
    /// Inverted feature check: the tab disappears when the FoodOrPetFood feature is present.
    /// </summary>
    public bool IsOwnMaterialsTabVisible
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_TabOwnMaterials) &&
           CustomerTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.CustomerTabKey.OwnMaterials.Name) == true &&
           !Permissions.HasFeature(BestmixFeature.FoodOrPetFood);

    public bool IsDiscountTabVisible
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_TabDiscount) &&
           CustomerTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.CustomerTabKey.Discount.Name) == true;

    /// <summary>
    /// Same new-entity rule as production parameters: a customer with Id -1 cannot show shared
    /// users.
    /// </summary>
    public bool IsSharedUsersTabVisible
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_TabSharedUsers) &&
           CustomerTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.CustomerTabKey.SharedUsers.Name) == true &&
           Entity?.Id != -1;

    /// <summary>
    /// Decides whether CustomizeGroupedButtonBar adds the relation-tables button.
    /// </summary>
    public bool HasFunctionViewRelationTables
        => Permissions.HasFunctionPermission(BestmixFunctionPermission.CustomerFunction_ViewRelationTables);


    public CustomerTemplate CustomerTemplate
    {
        get;
        private set
        {
            // Reassigning the same template returns early, so no change notifications are raised.
            if (Equals(field, value))
            {
                return;
            }

            field = value;

            // Every tab visibility property except none reads CustomerTemplate, so all nine are
            // re-raised here to let bound tab headers re-evaluate after the template changes.
            OnPropertyChanged(nameof(IsContactInfoTabVisible));
            OnPropertyChanged(nameof(IsParametersTabVisible));
            OnPropertyChanged(nameof(IsLocationsTabVisible));
            OnPropertyChanged(nameof(IsAnimalGroupsTabVisible));
            OnPropertyChanged(nameof(IsLivestockTabVisible));
            OnPropertyChanged(nameof(IsProductionParametersTabVisible));
            OnPropertyChanged(nameof(IsOwnMaterialsTabVisible));
            OnPropertyChanged(nameof(IsDiscountTabVisible));
            OnPropertyChanged(nameof(IsSharedUsersTabVisible));
            OnPropertyChanged(nameof(CustomerTemplate));
        }
    }

    // determines if read only or not
    public bool UnitFieldsAreReadOnly { get; set => SetField(ref field, value); }

    /// <summary>
    /// Created once in OnAfterEntityOpened and never removed there, so the General tab is the
    /// fallback that ActivateDefaultTab can always target.
    /// </summary>
    public CustomerGeneralViewModel? CustomerGeneralViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerGeneralViewModel));
        }
    }

    /// <summary>
    /// The contact info tab is backed by the generic supplier connector part typed to Customer,
    /// tied to IsContactInfoTabVisible.
    /// </summary>
    public SupplierConnectorViewModel<Customer>? CustomerSupplierViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerSupplierViewModel));
        }
    }

    public CustomerParametersViewModel? CustomerParametersViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerParametersViewModel));
        }
    }

    public CustomerLocationsViewModel? CustomerLocationsViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerLocationsViewModel));
        }
    }

    public CustomerModelAnimalGroupCollectionViewModel? CustomerModelAnimalGroupCollectionViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerModelAnimalGroupCollectionViewModel));
        }
    }

    public CustomerProductionParametersViewModel? CustomerProductionParametersViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerProductionParametersViewModel));
        }
    }

    public CustomerOwnMaterialsViewModel? CustomerOwnMaterialsViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerOwnMaterialsViewModel));
        }
    }

    public CustomerDiscountViewModel? CustomerDiscountViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerDiscountViewModel));
        }
    }

    public CustomerSharedCustomerViewModel? CustomerSharedCustomerViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerSharedCustomerViewModel));
        }
    }

    public CustomerLivestockViewModel? CustomerLivestockViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomerLivestockViewModel));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        await ApiClient.GetListObjects<ListParameter>();
    }

    /// <summary>
    /// Opens a customer object the caller already holds. The fetcher just hands back that instance,
    /// and the id comes from the same object.
    /// </summary>
    public async Task OpenNewEntity(Customer customer)
    {
        await OpenEntityUsingFetcher(customer.Id, async () =>
        {
            await Task.CompletedTask;
            return customer;
        });
    }

    /// <summary>
    /// Order matters here. ApplyTemplateSettings loads CustomerTemplate before any visibility check
    /// or part creation reads it. The parts must exist before ActivateDefaultTab picks one. Each
    /// tab is reconciled on every call, so it is added when missing and visible and removed when
    /// present and hidden. This lets a later open with another template bring the parts in line.
    /// Relies on Entity being set, because ApplyTemplateSettings leaves the template unloaded
    /// otherwise.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        await ApplyTemplateSettings(HeaderFormContext);

        #region add editviewmodel parts based on template visiblities

        if (CustomerGeneralViewModel is null)
        {
            CustomerGeneralViewModel = new CustomerGeneralViewModel();
            AddEditViewModelParts([CustomerGeneralViewModel]);
        }

        if (CustomerSupplierViewModel is null && IsContactInfoTabVisible)
        {
            CustomerSupplierViewModel = new SupplierConnectorViewModel<Customer>();
            AddEditViewModelParts([CustomerSupplierViewModel]);
        }
        else if (CustomerSupplierViewModel is not null && !IsContactInfoTabVisible)
        {
            RemoveEditViewModelParts([CustomerSupplierViewModel]);
            CustomerSupplierViewModel = null;
        }

        // Only extended parameter values marked InputByUser count. For example, a template with
        // three parameter values, none of them user input, gives an empty list. The parameters
        // part is then not created, and an existing one is removed, even if IsParametersTabVisible
        // is true.
        var parameterIds = new List<int>(
            CustomerTemplate.ParameterValuesCustomerExtended
                            .Where(p => p.InputByUser)
                            .Select(pm => pm.ParameterId));

        if (parameterIds.Any() && CustomerParametersViewModel is null && IsParametersTabVisible)
        {
            CustomerParametersViewModel = new CustomerParametersViewModel();
            AddEditViewModelParts([CustomerParametersViewModel]);
        }
        else if ((!parameterIds.Any() || !IsParametersTabVisible) &&
                 CustomerParametersViewModel is not null)
        {
            RemoveEditViewModelParts([CustomerParametersViewModel]);
            CustomerParametersViewModel = null;
        }

        // The part receives the template in its constructor, so it is built from the template
        // loaded just above.
        if (CustomerTemplate.LocationsParameterValues.Any() && CustomerLocationsViewModel is null && IsLocationsTabVisible)
        {
            CustomerLocationsViewModel = new CustomerLocationsViewModel(CustomerTemplate);
            AddEditViewModelParts([CustomerLocationsViewModel]);
        }
        else if ((!CustomerTemplate.LocationsParameterValues.Any() || !IsLocationsTabVisible) &&
                 CustomerLocationsViewModel is not null)
        {
            RemoveEditViewModelParts([CustomerLocationsViewModel]);
            CustomerLocationsViewModel = null;
        }

        // The removal branch uses All(!Selected), the exact complement of Any(Selected), so
        // exactly one branch can apply when the visibility test agrees.
        if (CustomerTemplate.ModelAnimalGroups.Any(v => v.Selected) && CustomerModelAnimalGroupCollectionViewModel is null && IsAnimalGroupsTabVisible)
        {
            CustomerModelAnimalGroupCollectionViewModel = new CustomerModelAnimalGroupCollectionViewModel(CustomerTemplate);
            AddEditViewModelParts([CustomerModelAnimalGroupCollectionViewModel]);
        }

        else if ((CustomerTemplate.ModelAnimalGroups.All(v => !v.Selected) || !IsAnimalGroupsTabVisible) &&
                 CustomerModelAnimalGroupCollectionViewModel is not null)
        {
            RemoveEditViewModelParts([CustomerModelAnimalGroupCollectionViewModel]);
            CustomerModelAnimalGroupCollectionViewModel = null;
        }

        if (CustomerLivestockViewModel is null && IsLivestockTabVisible)
        {
            CustomerLivestockViewModel = new CustomerLivestockViewModel();
            AddEditViewModelParts([CustomerLivestockViewModel]);
        }
        else if (CustomerLivestockViewModel is not null && !IsLivestockTabVisible)
        {
            RemoveEditViewModelParts([CustomerLivestockViewModel]);
            CustomerLivestockViewModel = null;
        }

        // The Id -1 test repeats the one inside IsProductionParametersTabVisible. Removal needs
        // only the visibility test, which already includes it.
        if (Entity.Id != -1 && CustomerProductionParametersViewModel is null && IsProductionParametersTabVisible)
        {
            CustomerProductionParametersViewModel = new CustomerProductionParametersViewModel();
            AddEditViewModelParts([CustomerProductionParametersViewModel]);
        }
        else if (CustomerProductionParametersViewModel is not null && !IsProductionParametersTabVisible)
        {
            RemoveEditViewModelParts([CustomerProductionParametersViewModel]);
            CustomerProductionParametersViewModel = null;
        }

        if (CustomerOwnMaterialsViewModel is null && IsOwnMaterialsTabVisible)
        {
            CustomerOwnMaterialsViewModel = new CustomerOwnMaterialsViewModel();
            AddEditViewModelParts([CustomerOwnMaterialsViewModel]);
        }
        else if (CustomerOwnMaterialsViewModel is not null && !IsOwnMaterialsTabVisible)
        {
            RemoveEditViewModelParts([CustomerOwnMaterialsViewModel]);
            CustomerOwnMaterialsViewModel = null;
        }

        if (CustomerDiscountViewModel is null && IsDiscountTabVisible)
        {
            CustomerDiscountViewModel = new CustomerDiscountViewModel();
            AddEditViewModelParts([CustomerDiscountViewModel]);
        }
        else if (CustomerDiscountViewModel is not null && !IsDiscountTabVisible)
        {
            RemoveEditViewModelParts([CustomerDiscountViewModel]);
            CustomerDiscountViewModel = null;
        }

        if (Entity.Id != -1 && CustomerSharedCustomerViewModel is null && IsSharedUsersTabVisible)
        {
            CustomerSharedCustomerViewModel = new CustomerSharedCustomerViewModel();
            AddEditViewModelParts([CustomerSharedCustomerViewModel]);
        }
        else if (CustomerSharedCustomerViewModel is not null && !IsSharedUsersTabVisible)
        {
            RemoveEditViewModelParts([CustomerSharedCustomerViewModel]);
            CustomerSharedCustomerViewModel = null;
        }

        #endregion

        // The default tab is activated only on the first load; ViewLoaded prevents later opens
        // from jumping back to it.
        if (!ViewLoaded)
        {
            await ActivateDefaultTab();
            ViewLoaded = true;
        }

        // Unit fields become read-only when the edited customer is the working data set's own
        // customer. The header form reads this through the lambda passed in
        // CustomizeHeaderFormContext, so it sees the updated value.
        var wds = new WorkingDataSet(ClientContext);
        UnitFieldsAreReadOnly = Entity.Id == wds.CustomerId;

        // The validator is rebuilt on every open with the current parameter list, the freshly
        // loaded template and the data language from the working data set.
        var parameters = await ApiClient.GetListObjects<ListParameter>();
        Validator = new CustomerValidator(this, parameters, CustomerTemplate, wds.DataLanguageId);
    }

    /// <summary>
    /// Base checks run first and can veto the save. Only then is the livestock check done.
    /// </summary>
    public override async Task<bool> OnBeforeEntitySave()
    {
        if (!await base.OnBeforeEntitySave())
        {
            return false;
        }

        // A CurrentLivestockStageId equal to default, 0 for an int id, counts as an animal without
        // a stage.
        var hasAnimalsWithoutStage = Entity.LivestockData.AnimalParameterValues.Any(v => v.CurrentLivestockStageId == default);

        if (hasAnimalsWithoutStage)
        {
            // GetValueOrDefault maps a null dialog result to false, so closing the box counts as
            // Cancel and aborts the save.
            var confirm  = DialogProvider.ShowMessageBox(this,
                                                         BestmixToken.MsgBox_AnimalsWithoutStageWarning_Save,
                                                         NorrorelTranslateToken.Empty,
                                                         MsgBoxButton.OKCancel,
                                                         MsgBoxImage.Exclamation).GetValueOrDefault();

            if (confirm)
            {
                // On OK, the animals without a stage are removed by the shared function before the
                // save continues with true.
                await ExecuteSharedFunction(SharedFunction.RemoveAnimalsWithoutLivestockStage, Entity);
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Builds one message box text from the entity's unique errors. Generic lines come first, then
    /// one line per livestock priority error in a fixed order, each ending in a newline.
    /// </summary>
    protected override void ShowSaveFailedMessage(IDomainObject entity, FunctionResponse? response = null)
    {
        var fieldErrors = entity.GetUniqueErrors();
        var customFieldErrors = new NorrorelFieldErrors();

        // The four livestock priority errors are left out of the set passed to the generic checks.
        // Each gets its own translated line below instead of being summed up by the generic text.
        customFieldErrors.AddRange(fieldErrors.Where(
                                       e => e.ErrorTokenName != BestmixToken.ErrMsg_LivestockStageMissingPriorities.Name
                                         && e.ErrorTokenName != BestmixToken.ErrMsg_LivestockStagePrioritiesNotUnique.Name
                                         && e.ErrorTokenName != BestmixToken.ErrMsg_CustomerLiveStockCriteriaMissingPriority.Name
                                         && e.ErrorTokenName != BestmixToken.ErrMsg_LivestockCriteriaPrioritiesNotUnique.Name));

        var displayValue = string.Empty;
        if (HasUniqueErrorType(customFieldErrors))
        {
            displayValue += $"{NorrorelTranslateToken.MsgBox_CombinationNotUnique.TokenTranslatedValue}\n";
        }

        if (HasNonUniqueErrorType(customFieldErrors))
        {
            displayValue += $"{NorrorelTranslateToken.MsgBox_StillRequiredFields.TokenTranslatedValue}\n";
        }

        // The livestock checks use the unfiltered fieldErrors, since customFieldErrors no longer
        // holds these tokens. For example, duplicate stage priorities alone yield just the
        // stage-priorities line.
        if (fieldErrors.Any(x => x.ErrorTokenName == BestmixToken.ErrMsg_LivestockStagePrioritiesNotUnique.Name))
        {
            displayValue += $"{BestmixToken.ErrMsg_LivestockStagePrioritiesNotUnique.TokenTranslatedValue}\n";
        }

        if (fieldErrors.Any(x => x.ErrorTokenName == BestmixToken.ErrMsg_LivestockStageMissingPriorities.Name))
        {
            displayValue += $"{BestmixToken.ErrMsg_LivestockStageMissingPriorities.TokenTranslatedValue}\n";
        }

        if (fieldErrors.Any(x => x.ErrorTokenName == BestmixToken.ErrMsg_CustomerLiveStockCriteriaMissingPriority.Name))
        {
            displayValue += $"{BestmixToken.ErrMsg_CustomerLiveStockCriteriaMissingPriority.TokenTranslatedValue}\n";
        }

        if (fieldErrors.Any(x => x.ErrorTokenName == BestmixToken.ErrMsg_LivestockCriteriaPrioritiesNotUnique.Name))
        {
            displayValue += $"{BestmixToken.ErrMsg_LivestockCriteriaPrioritiesNotUnique.TokenTranslatedValue}\n";
        }

        // The combined text is turned into a token and shown under the save-failed title with an
        // error icon.
        DialogProvider.ShowMessageBox(this, displayValue.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Error);
    }

    /// <summary>
    /// Suffixes the key name with the entity's template id, so customer user settings are kept per
    /// template. A key named "Layout" with TemplateId 7 becomes "Layout_7".
    /// </summary>
    internal NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        => NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Customer, $"{userSettingKey.Name}_{Entity.TemplateId}");

    /// <summary>
    /// The four base fields get customer form field keys first, so template settings keyed by
    /// CustomerFormFieldKey can match them. Template settings are applied last, after the extension
    /// adds its fields, so they cover those fields too. The read-only flag is passed as a lambda
    /// rather than a value, so later changes to UnitFieldsAreReadOnly are seen.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Customer> formContext)
    {
        formContext.GetField(x => x.Code).Key = FormFieldKeys.CustomerFormFieldKey.Code;
        formContext.GetField(x => x.Description).Key = FormFieldKeys.CustomerFormFieldKey.Descr;
        formContext.GetField(x => x.ExtendedDescription).Key = FormFieldKeys.CustomerFormFieldKey.ExtDescr;
        formContext.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.CustomerFormFieldKey.Folder;

        // include not read only fields and changing the key to the value of property wrappers
        await CustomerViewModelContextBuilder.ExtendCustomerHeaderFormContext(this, this, formContext, Enums.Customer.CustomerFormOrigin.Edit, () => UnitFieldsAreReadOnly);
        await ApplyTemplateSettings(formContext);
    }

    /// <summary>
    /// Returns without change when no entity is open. The template is fetched on every call, so
    /// the template current for the entity is used.
    /// </summary>
    private async Task ApplyTemplateSettings(NorrorelFormContext<Customer> formContext)
    {
        if (Entity == null)
        {
            return;
        }

        // Assigning through the property raises the tab visibility notifications in its setter.
        CustomerTemplate = await ApiClient.Get<CustomerTemplate>(Entity.TemplateId);

        // Turns the template's intermediate screen settings into form settings for the customer
        // domain type before they are applied to the form.
        var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormFieldKeys.CustomerFormFieldKey>(CustomerTemplate.TemplateSettings.IntermediateScreenSettings, BestmixDomainType.Customer);

        formContext.ApplyTemplateSettings(templateSettings);
    }

    /// <summary>
    /// Cases compare DefaultTabName with the key members' identifiers via nameof. A hidden default
    /// tab falls back to General, and a name that matches no case, such as Livestock, activates
    /// nothing. Expects OnAfterEntityOpened to have created the visible parts first.
    /// </summary>
    protected async Task ActivateDefaultTab()
    {
        switch (CustomerTemplate.TemplateSettings.TabSettings.DefaultTabName)
        {
            case nameof(TabKeys.CustomerTabKey.General):
                await ActivateItemAsync(CustomerGeneralViewModel);
                break;
            case nameof(TabKeys.CustomerTabKey.ContactInfo):
                if (IsContactInfoTabVisible)
                {
                    await ActivateItemAsync(CustomerSupplierViewModel);
                }
                else
                {
                    await ActivateItemAsync(CustomerGeneralViewModel);
                }

                break;
            case nameof(TabKeys.CustomerTabKey.Parameters):
                if (IsParametersTabVisible)
                {
                    await ActivateItemAsync(CustomerParametersViewModel);
                }
                else
                {
                    await ActivateItemAsync(CustomerGeneralViewModel);
                }

                break;
            case nameof(TabKeys.CustomerTabKey.Locations):
                if (IsLocationsTabVisible)
                {
                    await ActivateItemAsync(CustomerLocationsViewModel);
                }
                else
                {
                    await ActivateItemAsync(CustomerGeneralViewModel);
                }

                break;
            case nameof(TabKeys.CustomerTabKey.AnimalGroups):
                if (IsAnimalGroupsTabVisible)
                {
                    await ActivateItemAsync(CustomerModelAnimalGroupCollectionViewModel);
                }
                else
                {
                    await ActivateItemAsync(CustomerGeneralViewModel);
                }

                break;
            case nameof(TabKeys.CustomerTabKey.ProductionParameters):
                if (IsProductionParametersTabVisible)
                {
                    await ActivateItemAsync(CustomerProductionParametersViewModel);
                }
                else
                {
                    await ActivateItemAsync(CustomerGeneralViewModel);
                }

                break;
            case nameof(TabKeys.CustomerTabKey.OwnMaterials):
                if (IsOwnMaterialsTabVisible)
                {
                    await ActivateItemAsync(CustomerOwnMaterialsViewModel);
                }
                else
                {
                    await ActivateItemAsync(CustomerGeneralViewModel);
                }

                break;
            case nameof(TabKeys.CustomerTabKey.Discount):
                if (IsDiscountTabVisible)
                {
                    await ActivateItemAsync(CustomerDiscountViewModel);
                }
                else
                {
                    await ActivateItemAsync(CustomerGeneralViewModel);
                }

                break;
            case nameof(TabKeys.CustomerTabKey.SharedUsers):
                if (IsSharedUsersTabVisible)
                {
                    await ActivateItemAsync(CustomerSharedCustomerViewModel);
                }
                else
                {
                    await ActivateItemAsync(CustomerGeneralViewModel);
                }

                break;
        }
    }

    /// <summary>
    /// Refresh runs only when all three hold: this session caused the notification, it concerns a
    /// Parameter, and the action is a delete. The refresh is flagged as notification-triggered and
    /// shows the pending-changes message.
    /// </summary>
    public override async Task HandleAsync(EntityNotification entityNotification, CancellationToken cancellationToken)
    {
        await base.HandleAsync(entityNotification, CancellationToken.None);

        if (entityNotification.IsSelfOriginated && entityNotification.DomainObjectType == nameof(Parameter) && entityNotification.Action == EntityAction.Delete)
        {
            await RefreshData(triggeredByNotification: true, showPendingChangesMessage: true);
        }
    }

    /// <summary>
    /// The button's command can always execute, but the button's own condition ties it to
    /// HasAccessRead. It goes into the Misc detail group with the Control modifier. The base task
    /// is returned after the button is added.
    /// </summary>
    public override Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        var result = base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        if (HasFunctionViewRelationTables)
        {
            var commandViewRelationTables = CommandBuilder.CreateAsync(ViewRelationTables,
                                                                       () => true,
                                                                       modifier: ModifierKeys.Control);

            var buttonViewRelationTables = new NorrorelMenuButton(BestmixToken.Button_ViewRelationTables,
                                                               BestmixImage.CrossReferenceTable,
                                                               commandViewRelationTables,
                                                               () => HasAccessRead);

            buttonGroupsCollection.AddToSpecificGroup(
                (int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Misc,
                buttonViewRelationTables);
        }

        return result;
    }

    /// <summary>
    /// A newly created customer gets an information box instead of the dialog. Otherwise the
    /// cross-reference dialog opens for the entity with this view model as owner. Runs
    /// synchronously and returns a completed task to fit the async command.
    /// </summary>
    private Task ViewRelationTables()
    {
        if (IsNewlyCreatedEntity)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_ViewCrossReferencesCustomerIsNew,
                BestmixToken.UILabel_ViewRelationTables,
                MsgBoxButton.OK,
                MsgBoxImage.Information);
        }
        else
        {
            var crossReferenceTablesViewModel = new ViewCustomerCrossReferenceTablesViewModel(Entity, this);
            DialogProvider.ShowDialog(crossReferenceTablesViewModel, this);
        }

        return Task.CompletedTask;
    }
}
