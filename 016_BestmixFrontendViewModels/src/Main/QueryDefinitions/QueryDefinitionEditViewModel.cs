/*
 * Drives editing of a query definition whose filter is built in a nested
 * QueryDefinitionControlViewModel rather than in plain form fields. When the entity opens, it
 * builds the used-entities grid and installs a QueryDefinitionValidator whose BeforeValidate hook
 * copies the control's filter onto the entity. It then checks rights on the filter's selected
 * items and either closes with a message or loads the control. Saving validates the tabs and the
 * entity and reports the most specific error, and pending changes are taken from the control
 * before the base check. The Public checkbox is one-way bound and changes visibility through the
 * SetPrivate API function.
 */
namespace Bestmix.Frontend.ViewModels.Main.QueryDefinitions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Validation;

using Bestmix.Business.Validators.QueryDefinitions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers;


using Bestmix.Domain.NorrorelEnums;
using IViewModelFactory = Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories.IViewModelFactory;

public class QueryDefinitionEditViewModel : EditViewModelBase<QueryDefinition>, IHasTabIndexValidation
{
    private INorrorelGridContext usedEntitiesGridContext;
    private int selectedTabIndex;
    /// <summary>
    /// Tab positions used to pick the start tab, to map fields to tabs in GetFieldsOnTab and to
    /// decide when the used-entities list is rebuilt.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexQuery = 1;
    private const int TabIndexUsedEntities = 2;
    /// <summary>
    /// Backs the read-only state of the Public checkbox; it is recomputed after the entity is
    /// opened and after it is saved.
    /// </summary>
    private bool isPublicReadonly;

    private QueryDefinitionControlViewModel queryDefinitionControlViewModel;

    public INorrorelGridContext UsedEntitiesGridContext
    {
        get => this.usedEntitiesGridContext;
        set
        {
            if (Equals(this.usedEntitiesGridContext, value))
            {
                return;
            }

            this.usedEntitiesGridContext = value;
            this.OnPropertyChanged(nameof(this.UsedEntitiesGridContext));
        }
    }

    public int SelectedTabIndex
    {
        get => this.selectedTabIndex;
        set
        {
            if (this.selectedTabIndex == value)
            {
                return;
            }

            this.selectedTabIndex = value;
            this.OnPropertyChanged(nameof(this.SelectedTabIndex));
        }
    }

    /// <summary>
    /// These permission checks pass throwExceptionIfNoPermission as false, so a missing permission
    /// yields false instead of an exception.
    /// </summary>
    public bool IsQueryTabVisible => this.Permissions.HasFunctionPermission(
        BestmixFunctionPermission.QueryDefinition_TabQuery,
        throwExceptionIfNoPermission: false);

    public bool UsedEntitiesVisible => this.Permissions.HasFunctionPermission(
        BestmixFunctionPermission.QueryDefinition_TabUsedItems,
        false);

    public bool CanCreatePublicQueryDefinition => this.Permissions.HasFunctionPermission(
        BestmixFunctionPermission.QueryDefinitionFunction_CreatePublicItem, false);

    public bool IsPublicReadonly
    {
        get => this.isPublicReadonly;
        private set
        {
            if (this.isPublicReadonly == value)
            {
                return;
            }

            this.isPublicReadonly = value;
            this.OnPropertyChanged(nameof(this.IsPublicReadonly));
        }
    }

    /// <inheritdoc />
    public override bool HasAccessCreate => base.HasAccessCreate && ((this.Entity?.IsPrivate ?? false) || this.CanCreatePublicQueryDefinition);

    /// <inheritdoc />
    public override HashSet<string> ValidationFieldNamesToExclude => new () { nameof(QueryDefinition.User), nameof(QueryDefinition.UserId) };

    /// <inheritdoc />
    public bool[] TabErrors { get; } = new bool[10];

    public QueryDefinitionControlViewModel QueryDefinitionControlViewModel
    {
        get => this.queryDefinitionControlViewModel;
        private set
        {
            if (Equals(this.queryDefinitionControlViewModel, value))
            {
                return;
            }

            this.queryDefinitionControlViewModel = value;
            this.OnPropertyChanged(nameof(this.QueryDefinitionControlViewModel));
        }
    }

    /// <inheritdoc />
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Start on Query tab for new Query Definitions
        this.SelectedTabIndex = this.IsNewlyCreatedEntity && this.IsQueryTabVisible ? TabIndexQuery : TabIndexGeneral;
    }

    /// <summary>
    /// Handles the <see cref="QueryDefinitionValidator.BeforeValidate"/> event.
    /// Sets the filter json on the entity from the query definition control view model and shows validation errors.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="entity">The query definition that is to be validated.</param>
    private void OnBeforeValidate(object sender, QueryDefinition entity)
    {
        // Converts the control's filter DTO according to the entity's subtype name and the
        // selected customer-specific filter, then stores it as filter JSON, so the validator
        // checks the query built in the control rather than the previously stored filter.
        var dto = QueryDefinitionHelper.GetFilterBasedOnQueryDefinitionType(
            this.QueryDefinitionControlViewModel.GetFilterDto(),
            entity.DomainSubType.Name,
            this.QueryDefinitionControlViewModel.SelectedCustomerSpecificFilterName);

        this.Entity.SetFilterJson(dto);

        // Lets the control mark its own invalid parts in addition to the entity field errors.
        this.QueryDefinitionControlViewModel.ShowValidationErrors();
    }

    /// <inheritdoc />
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        // The grid is first built from the entity's stored UsedEntities; the list is recalculated
        // from the filter JSON only when the used-entities tab is shown.
        this.UsedEntitiesGridContext = (this.Entity?.UsedEntities).CreateUsedEntitiesGridContext();

        // A new validator is created for each opened entity, and its BeforeValidate handler is
        // attached before it becomes Validator, so validation through Validator, including the one
        // in OnBeforeEntitySave, first syncs the filter.
        var validator = new QueryDefinitionValidator(this, this.ApiClient.ListObjectCache, this.Permissions);
        validator.BeforeValidate += this.OnBeforeValidate;
        this.Validator = validator;

        // Public stays read-only once the definition is public, or when the user lacks the
        // create-public permission; e.g. a private definition plus the permission gives false, so
        // the box is editable.
        this.IsPublicReadonly = (this.Entity?.IsPublic ?? false) || !this.CanCreatePublicQueryDefinition;

        // If the rights check on the stored filter's selected items fails, a message is shown and
        // the dialog closes, and the query control is not loaded.
        if (!await validator.ValidateSelectedItemsRights(this.Entity.Filter))
        {
            this.DialogProvider.ShowMessageBox(
                this,
                BestmixToken.UiLabel_OpenQueryDefinitionFilterEntitiesInsufficientRights,
                BestmixDomainType.QueryDefinition.TranslateToken);
            await this.TryCloseAsync(dialogResult: true);
        }
        else
        {
            await this.LoadQueryDefinitionControl();
        }
    }

    public override async Task<bool> OnBeforeEntitySave()
    {
        // Tabs are validated only when there are items; the entity validator then runs, which
        // through OnBeforeValidate first copies the control's filter into the entity.
        if (this.Items.IsNullOrEmpty() == false)
        {
            await this.TabValidator.ValidateAllTabs(onlyRefresh: false);
        }

        await this.Validator.Validate(this.Entity);
        if (this.HasValidationErrors)
        {
            void ShowFailedMessage(NorrorelTranslateToken errorMessageToken)
            {
                this.DialogProvider.ShowMessageBox(
                    this,
                    errorMessageToken,
                    NorrorelTranslateToken.MsgBox_SaveFailedTitle);
            }

            // Errors are checked in priority order: an incomplete query first, then the material
            // limit, whose error token already carries its parameters and is shown as is, and
            // otherwise a generic save-failed message.
            var entityFieldErrors = this.Entity.FieldErrors;

            if (entityFieldErrors.Any(x => x.ErrorTokenName == BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete.Name))
            {
                ShowFailedMessage(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);
            }
            else if (entityFieldErrors.Any(x => x.ErrorTokenName == BestmixToken.ErrMsg_CannotSelectMoreThanXMaterials.Name))
            {
                var fieldError = entityFieldErrors.First(x => x.ErrorTokenName == BestmixToken.ErrMsg_CannotSelectMoreThanXMaterials.Name);
                var translateTokenWithParameters = fieldError.Error;

                ShowFailedMessage(translateTokenWithParameters);
            }
            else
            {
                this.ShowSaveFailedMessage(this.Entity, null);
            }

            // Returning false stops the save.
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public override async Task OnAfterEntitySaved()
    {
        await base.OnAfterEntitySaved();

        // Recomputed because the saved entity may now be public; the control's change state is
        // reset so the saved query no longer counts as pending.
        this.IsPublicReadonly = (this.Entity?.IsPublic ?? false) || !this.CanCreatePublicQueryDefinition;
        this.QueryDefinitionControlViewModel.SetStateToNoChanges();
    }

    /// <inheritdoc />
    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();
        // The used-entities list is rebuilt only when its tab is the selected one, the same rule
        // as in TabChanged.
        if (this.SelectedTabIndex == TabIndexUsedEntities)
        {
            this.SetUsedEntitiesAndCreateGridContext();
        }
    }

    /// <inheritdoc />
    public override async Task<bool> HasPendingChanges()
    {
        // Query changes short-circuit the base check; e.g. an edited filter returns true without
        // awaiting base.HasPendingChanges.
        var hasChangesInQuery = this.HasChangesInQuery();

        // skip base.HasPendingChanges() if query definition(QueryDefinitionControlViewModel) has pending changes
        return hasChangesInQuery ? hasChangesInQuery : await base.HasPendingChanges();
    }

    /// <inheritdoc />
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<QueryDefinition> formContext)
    {
        // Type shows the subtype's display value and cannot be edited.
        formContext.AddFieldText(
            NorrorelTranslateToken.Field_Type,
            queryDefinition => queryDefinition.DomainSubType.DisplayValue,
            DisplayWidth.FieldDefaultWidth)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);

        // One-way binding keeps the checkbox from writing IsPublic itself; the change goes to
        // IsPublicChanged instead, and read-only is re-evaluated from IsPublicReadonly.
        formContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.IsPublic, this.IsPublicChanged)
            .WithIsOneWayBinding(isonewaybinding: true)
            .WithDynamicIsReadOnly(() => this.IsPublicReadonly);

        await Task.FromResult(true);
    }

    /// <summary>
    /// Executes the set private function.
    /// </summary>
    /// <param name="isPublic">if set to <see langword="true" /> [is public].</param>
    private Task IsPublicChanged(bool isPublic)
    {
        // SetPrivate takes the inverse of the checkbox, so ticking Public sends false.
        return this.ExecuteFunction(ApiFunction.SetPrivate, this.Entity, new FunctionArgument().WithBool(!isPublic));
    }

    /// <inheritdoc />
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        // General reports the fields bound in the header form, Query maps to the Filter property,
        // and any other tab, including used entities, has no fields to validate.
        switch (tabIndex)
        {
            case TabIndexGeneral:
                return this.TabValidator.GetBoundFields(this.HeaderFormContext);
            case TabIndexQuery:
                return new List<string> { nameof(QueryDefinition.Filter) };
            default:
                return new List<string>();
        }
    }

    /// <summary>
    /// Loads the query definition control.
    /// </summary>
    private async Task LoadQueryDefinitionControl()
    {
        // The factory depends on the entity's subtype and is given a canExecute that is true only
        // while the entity is private.
        var factory = await this.GetViewModelFactoryBasedOnQueryDefinitionType();
        var mapper = factory.CreateViewModelToDtoMapper();

        // processGeneratedJson lets the control hand back generated JSON: it is stored on the
        // entity and the resulting Filter is reloaded into the control.
        this.QueryDefinitionControlViewModel = new QueryDefinitionControlViewModel(
            this,
            factory,
            mapper,
            (BestmixQueryDefinitionType)this.Entity.DomainSubType,
            processGeneratedJson: async (json) =>
            {
                this.Entity.SetFilterJson(json);
                await this.QueryDefinitionControlViewModel.LoadFilter(this.Entity.Filter);
            },
            queryInVisible: true);

        // The state is reset after the first load so that loading the stored filter does not count
        // as a user change.
        await this.QueryDefinitionControlViewModel.LoadFilter(this.Entity.Filter);
        this.QueryDefinitionControlViewModel.SetStateToNoChanges();
    }

    /// <summary>
    /// Handles a change of the selected tab.
    /// </summary>
    public void TabChanged()
    {
        if (this.SelectedTabIndex == TabIndexUsedEntities)
        {
            this.SetUsedEntitiesAndCreateGridContext();
        }
    }

    private void SetUsedEntitiesAndCreateGridContext()
    {
        // Recomputes the used entities from the entity's current filter JSON and subtype name,
        // then replaces the grid context so the view rebinds.
        this.Entity.UsedEntities = FilterReferenceHelper.GetUsedEntities(this.Entity.FilterJson, this.Entity.DomainSubTypeName);
        this.UsedEntitiesGridContext = this.Entity.UsedEntities.CreateUsedEntitiesGridContext();
    }

    /// <summary>
    /// Indicates whether there are Query Definition control changes.
    /// </summary>
    /// <returns><see langword="true" /> when Query Definition control has changes; otherwise <see langword="false"/>.</returns>
    private bool HasChangesInQuery()
    {
        // No query changes are reported without update rights, in view mode, or while the control
        // has not been loaded.
        if (this.HasAccessUpdate == false || this.IsViewMode)
        {
            return false;
        }

        if (this.QueryDefinitionControlViewModel == null)
        {
            return false;
        }

        return this.QueryDefinitionControlViewModel.HasChanges;
    }

    private async Task<IViewModelFactory> GetViewModelFactoryBasedOnQueryDefinitionType()
    {
        // The lambda reads IsPrivate each time it is called, so it follows later changes of
        // visibility.
        Func<bool> canExecute = () => this.Entity.IsPrivate;
        return await QueryViewModelFactory.CreateInstance(this, canExecute, BestmixQueryDefinitionType.GetByName(this.Entity.DomainSubTypeName));
    }
}
