/*
 * Builds the header block of an entity editing form. It adds a code field, a user name and active
 * flag, description fields and a folder lookup, each only when the entity type implements the
 * matching interface. One entry point produces a form whose fields read through the view model's
 * Entity property; the other produces a form bound to the entity itself. Both attach change-code
 * dialogs and auto-generation toggle buttons to the code field, and both choose the default focus.
 * In the entity-bound form, folder changes go through SetFolderId, and manual code edits are
 * assigned locally and then revalidated.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Main.ProductMasters;

using Bestmix.Frontend.ViewModels.Management.Users;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.DomainMetaModel;

namespace Bestmix.Frontend.ViewModels.Builders;

/// <summary>
/// Holds no state of its own and reads the API client and client context from the running
/// application on each access, so every call builds a fresh, independent form.
/// </summary>
public sealed class HeaderFormContextBuilder : IHeaderFormContextBuilder
{
    #region Properties

    public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;
    /// <summary>
    /// Supplies the permission checks and code-generation settings used below.
    /// </summary>
    public INorrorelClientContext ClientContext => ViewModelBase.ApplicationServices.ClientContext;

    #endregion Properties

    #region Methods

    /// <summary>
    /// Produces a form whose field selectors go through x.Entity, so TViewModel must expose its
    /// entity via IHasEntity&lt;TEntity&gt;. Field presence is decided by interfaces on the
    /// declared TEntity, not on the runtime type of the entity.
    /// </summary>
    public async Task<NorrorelFormContext2<TViewModel>> CreateHeaderForm<TViewModel, TEntity>(TViewModel viewModel)
        where TViewModel : class, INorrorelViewModel, IHasEntity<TEntity> where TEntity : class, IDomainObject
    {
        var form = new NorrorelFormContext2<TViewModel>(viewModel);

        // The domain type name restricts the folder choices to folders registered for this entity
        // type.
        var domainType = NorrorelDomainType.GetByType<TEntity>();
        var entityType = typeof(TEntity);
        if ((entityType.Is<IHasCode>()))
        {
            // Existing entities show their code read-only. For a newly created entity the value is
            // bound only once, so the text the user types is not overwritten by later changes to
            // the entity.
            var field = form.AddFieldText(NorrorelTranslateToken.Field_Code, x => ((IHasCode)x.Entity).Code, displayWidth: DisplayWidth.Narrow);
            field.IsOneWayBinding = true;
            field.IsOneTimeBinding = ((IHasEntity)viewModel).IsNewlyCreatedEntity;
            field.IsReadOnly = !((IHasEntity)viewModel).IsNewlyCreatedEntity;
            field.BindingDelayInMilliseconds = 500;
            field.OnFieldUserEditing = async code =>
            {
                // A missing entity counts as not new through the ?? true, so edits are ignored
                // unless a new entity exists. A code equal to the current one is also ignored,
                // which avoids a server call for a no-op edit.
                if ((((IHasEntity<TEntity>)viewModel)?.Entity)?.IsNotNew ?? true) return;
                if ((((IHasCode)(((IHasEntity<TEntity>)viewModel)?.Entity))?.Code == code)) return;
                using (new BusyIndicator(viewModel))
                {
                    // The busy indicator is disposed when the using block ends, including when the
                    // API call throws.
                    await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetCode, ((IHasEntity<TEntity>)viewModel).Entity, new FunctionArgument().WithString(code));
                }
            };
            // The change-code button appears only for view models implementing IHasChangeCode. It
            // is visible only while AllowChangeCode is true, and its command can execute only if
            // the user has Update permission on the current entity.
            if (viewModel is IHasChangeCode hasChangeCode)
            {
                field.EditButtonDialogCommand = ViewModelBase.Builders?.CommandBuilder.Create(() =>
                {
                    var dlg = new ChangeCodeDialogViewModel<TEntity>(viewModel);
                    dlg.Entity = ((IHasEntity<TEntity>)viewModel).Entity;
                    ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dlg, null);
                }, () =>
                {
                    return ClientContext.Permissions.HasDataPermission(((IHasEntity<TEntity>)viewModel).Entity, EntityPermission.Update);
                });
                field.EditButtonIsEnabled = true;
                field.EditButtonDynamicIsVisible = () => hasChangeCode.AllowChangeCode;
            }
            // Adds the toggle buttons only for new entities that support generated codes; see
            // AddCodeAutoGenerationButtons.
            AddCodeAutoGenerationButtons(((IHasEntity<TEntity>)viewModel).Entity as IDomainObject, field);
        }

        // Description and extended description are always added together, in that order, for
        // multi-language types.
        if (entityType.Is<IHasMultiLanguageDescriptions>())
            form.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => ((IHasMultiLanguageDescriptions)x.Entity).Description, displayWidth: DisplayWidth.Wide);

        if (entityType.Is<IHasMultiLanguageDescriptions>())
            form.AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription, x => ((IHasMultiLanguageDescriptions)x.Entity).ExtendedDescription, displayWidth: DisplayWidth.Wide);

        if (entityType.Is<IHasFolder>())
        {
            // Example: for a domain type named Ingredient, only folders whose DomainTypeName
            // equals that name pass this filter.
            var filter = new NorrorelFilter<ListFolder>();
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainTypeName, NorrorelFilterOperator.Equal, domainType.Name);
            // For permission-versioned entities the folder list comes from the view model's
            // AllowedFolders through a lambda, so it is read when the lookup asks for it rather
            // than fixed at build time.
            if (typeof(TEntity).Is<IHasPermissionVersion>() && viewModel is IHasEntityWithPermissionVersion hasEntityWithPermissionVersion)
            {
                // After a folder is picked on a new entity, the view model is told to refresh its
                // access properties. Existing entities are not notified.
                form.AddFieldForeignKeyLookup<TViewModel, TEntity, ListFolder>(viewModel, NorrorelTranslateToken.Field_Folder, x => ((IHasFolder)x.Entity).Folder, () => hasEntityWithPermissionVersion.AllowedFolders, () => filter, null, async folder =>
                {
                    if (viewModel is IHasAccessProperties hasAccessProperties)
                    {
                        if ((((IHasEntity<TEntity>)viewModel).Entity)?.IsNew == true)
                        {
                            hasAccessProperties.NotifyHasAccessProperties();
                        }
                    }
                });
            }
            else
            {
                // A snapshot taken at build time: all folders of this domain type, sorted by
                // display value.
                IList<ListFolder> allFolders = (await NorrorelApplication.CurrentApplication.ApiClient.GetListObjects<ListFolder>()).Where(x => x.DomainTypeName == domainType.Name).OrderBy(x => x.DisplayValue).ToList();
                // When FolderId is a security property, the list is narrowed to folders the user
                // may read.
                if (NorrorelMetaModel.GetClassInfo(entityType).GetFieldInfo("FolderId").IsSecurityProperty)
                {
                    allFolders = (ClientContext.Permissions.FilterForGivenDomainTypeSecurityProperty<ListFolder>(allFolders, domainType, "FolderId", EntityPermission.Read));
                    // A new entity whose FolderId is not among the readable folders has its folder
                    // cleared, for example FolderId 7 with readable folders {3, 5}. A null
                    // FolderId also matches when the list is non-empty, and an empty list always
                    // matches because All is true on no elements.
                    if ((((IHasEntity<TEntity>)viewModel).Entity)?.IsNew == true && allFolders.All(x => x.Id != ((IHasFolderId)((IHasEntity<TEntity>)viewModel).Entity).FolderId))
                    {
                        using (new BusyIndicator(viewModel))
                        {
                            await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, ((IHasEntity<TEntity>)viewModel).Entity, new FunctionArgument().WithString("FolderId").WithInt(null));
                            if (viewModel is IHasAccessProperties hasAccessProperties)
                            {
                                if ((((IHasEntity<TEntity>)viewModel).Entity)?.IsNew == true)
                                {
                                    hasAccessProperties.NotifyHasAccessProperties();
                                }
                            }
                        }
                    }
                }
                form.AddFieldForeignKeyLookup<TViewModel, TEntity, ListFolder>(viewModel, NorrorelTranslateToken.Field_Folder, x => ((IHasFolder)x.Entity).Folder, allFolders, filter, null, async folder =>
                {
                    if (viewModel is IHasAccessProperties hasAccessProperties)
                    {
                        if ((((IHasEntity<TEntity>)viewModel).Entity)?.IsNew == true)
                        {
                            hasAccessProperties.NotifyHasAccessProperties();
                        }
                    }
                });
            }
        }

        // New entities start on the code field and existing ones on the description. A new entity
        // without IHasCode gets no default focus here.
        if (((IHasEntity)viewModel).IsNewlyCreatedEntity && ((entityType.Is<IHasCode>())))
            form.SetDefaultFocus(x => ((IHasCode)x.Entity).Code);

        if (! ((IHasEntity)viewModel).IsNewlyCreatedEntity)
            if (entityType.Is<IHasMultiLanguageDescriptions>())
                form.SetDefaultFocus(x => ((IHasMultiLanguageDescriptions)x.Entity).Description);

        return form;
    }

    /// <summary>
    /// Uses the container itself as the validation listener and the view model. Each cast yields
    /// null when the container does not implement that type.
    /// </summary>
    public Task<NorrorelFormContext<T>> CreateHeaderForm<T>(IHasEntity<T> entityContainer) where T : class, IDomainObject
    {
        return CreateHeaderForm(entityContainer, entityContainer as IHasValidity, entityContainer as ViewModelBase);
    }

    /// <summary>
    /// Produces a form bound to the entity rather than the view model. DynamicEntity re-reads
    /// entityContainer.Entity on every call, so the form follows whatever entity the container
    /// currently holds.
    /// </summary>
    public async Task<NorrorelFormContext<T>> CreateHeaderForm<T>(IHasEntity<T> entityContainer, IHasValidity? validationListener, ViewModelBase viewModel) where T : class, IDomainObject
    {
        var form = new NorrorelFormContext<T>(validationListener);
        form.DynamicEntity = () => entityContainer.Entity;

        var domainType = NorrorelDomainType.GetByType<T>();
        var entityType = typeof(T);
        var settings = new ApplicationSettings(ClientContext);
        if ((entityType.Is<IHasCode>()))
        {
            var codeField = form.AddFieldText(NorrorelTranslateToken.Field_Code, x => ((IHasCode)x).Code, displayWidth: DisplayWidth.Narrow);

            codeField.IsOneWayBinding = true;
            codeField.IsOneTimeBinding = entityContainer.IsNewlyCreatedEntity;
            codeField.IsReadOnly = !entityContainer.IsNewlyCreatedEntity;
            codeField.BindingDelayInMilliseconds = 500;
            codeField.OnFieldUserEditing = async code =>
            {
                // Same guards as the view-model form: skip when the entity is missing, already
                // saved, or already has this code.
                if (((entityContainer.Entity)?.IsNotNew) ?? true) return;
                if (((((IHasCode)(entityContainer.Entity))?.Code == code))) return;
                using (new BusyIndicator(viewModel))
                {
                    // Unlike the view-model form, the code is assigned locally rather than through
                    // an API call, and validation is re-run right after.
                    SetCode(code, entityContainer.Entity);
                    viewModel.NotifyValidation();
                }
            };
            if (entityContainer is IHasChangeCode hasChangeCode)
            {
                codeField.EditButtonDialogCommand = ViewModelBase.Builders?.CommandBuilder.Create(() =>
                {
                    ChangeCodeDialogViewModel<T> dlg;
                    // The dialog subtype is picked from the runtime entity type; the checks run in
                    // order, the first match wins, and any other entity gets the base dialog.
                    if (entityContainer.Entity is ProductMaster)
                        dlg = new ProductMasterChangeCodeDialogViewModel<T>(viewModel);
                    else if (entityContainer.Entity is Recipe)
                        dlg = new RecipeChangeCodeDialogViewModel<T>(viewModel);
                    else if (entityContainer.Entity is User)
                        dlg = new UserChangeCodeDialogViewModel<T>(viewModel);
                    else if (entityContainer.Entity is Ingredient)
                        dlg = new IngredientChangeCodeDialogViewModel<T>(viewModel);
                    else
                        dlg = new ChangeCodeDialogViewModel<T>(viewModel);
                    dlg.Entity = entityContainer.Entity;
                    ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dlg, null);
                }, () => ClientContext.Permissions.HasDataPermission(entityContainer.Entity, EntityPermission.Update));
                codeField.EditButtonIsEnabled = true;
                codeField.EditButtonDynamicIsVisible = () => hasChangeCode.AllowChangeCode;
            }
            AddCodeAutoGenerationButtons(entityContainer.Entity, codeField);
        }

        // User entities also get a required name field and an active checkbox, placed between the
        // code and the descriptions.
        if (entityType.Is<IUser>())
        {
            form.AddFieldText(NorrorelTranslateToken.Field_Name, x => ((IUser)x).Name, displayWidth: DisplayWidth.Wide).WithIsRequired();
            form.AddFieldCheckBox(BestmixToken.Field_Active, x => ((IUser)x).Active);
        }

        if (entityType.Is<IHasMultiLanguageDescriptions>())
            form.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => ((IHasMultiLanguageDescriptions)x).Description, displayWidth: DisplayWidth.Wide);

        if (entityType.Is<IHasMultiLanguageDescriptions>())
            form.AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription, x => ((IHasMultiLanguageDescriptions)x).ExtendedDescription, displayWidth: DisplayWidth.Wide);

        if (entityType.Is<IHasFolder>())
        {
            var filter = new NorrorelFilter<ListFolder>();
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainTypeName, NorrorelFilterOperator.Equal, domainType.Name);
            if (typeof(T).Is<IHasPermissionVersion>() && viewModel is IHasEntityWithPermissionVersion hasEntityWithPermissionVersion)
            {
                // The lookup is given NorrorelApiFunction.Nothing, and the selection is applied in
                // the callback through SetFolderId. A cleared selection passes a null id.
                form.AddFieldForeignKeyLookup(entityContainer, viewModel, NorrorelTranslateToken.Field_Folder, x => ((IHasFolder)x).Folder,
                        () => hasEntityWithPermissionVersion.AllowedFolders, () => filter, NorrorelApiFunction.Nothing, async folder =>
                        {
                            await SetFolderId(viewModel, entityContainer.Entity, folder?.Id);
                        });
            }
            else
            {
                IList<ListFolder> allFolders = (await NorrorelApplication.CurrentApplication.ApiClient
                        .GetListObjects<ListFolder>()).Where(x => x.DomainTypeName == domainType.Name).OrderBy(x => x.DisplayValue).ToList();
                if (NorrorelMetaModel.GetClassInfo(entityType).GetFieldInfo("FolderId").IsSecurityProperty)
                {
                    allFolders = (ClientContext.Permissions
                            .FilterForGivenDomainTypeSecurityProperty<ListFolder>(allFolders, domainType, "FolderId",
                                    EntityPermission.Read));
                    // Uses the same clearing rule as the view-model form, but through SetFolderId,
                    // which also refreshes access properties for new entities.
                    if ((entityContainer.Entity)?.IsNew == true && allFolders.All(x => x.Id != ((IHasFolderId)entityContainer.Entity).FolderId))
                    {
                        using (new BusyIndicator(viewModel))
                        {
                            await SetFolderId(viewModel, entityContainer.Entity, null);
                        }
                    }
                }
                form.AddFieldForeignKeyLookup(entityContainer, viewModel, NorrorelTranslateToken.Field_Folder, x => ((IHasFolder)x).Folder,
                    allFolders, filter, NorrorelApiFunction.Nothing, async folder =>
                    {
                        await SetFolderId(viewModel, entityContainer.Entity, folder?.Id);
                    });
            }
        }

        if (entityContainer.IsNewlyCreatedEntity && ((entityType.Is<IHasCode>())))
            form.SetDefaultFocus(x => ((IHasCode)x).Code);

        if (! entityContainer.IsNewlyCreatedEntity)
            if (entityType.Is<IHasMultiLanguageDescriptions>())
                form.SetDefaultFocus(x => ((IHasMultiLanguageDescriptions)x).Description);

        return form;
    }

    /// <summary>
    /// Trims trailing whitespace only, so "AB12  " becomes "AB12" and a null code stays null.
    /// Callers only reach this for IHasCode types with a non-null entity, because the cast and the
    /// assignment need both.
    /// </summary>
    private static void SetCode<T>(string? code, T entity) where T : class, IDomainObject
    {
        ((IHasCode)entity).Code = code?.TrimEnd();
    }

    /// <summary>
    /// Entities marked IUsesClientSideBusinessLogic run the SetForeignKey shared function through
    /// the view model; all others go through the API client. Both paths send "FolderId" with the
    /// id, and a null id clears the folder.
    /// </summary>
    private static async Task SetFolderId<T>(ViewModelBase viewModel, T entity, int? folderId) where T : class, IDomainObject
    {
        if (entity is IUsesClientSideBusinessLogic)
        {
            await viewModel.ExecuteSharedFunction(SharedFunction.SetForeignKey, entity, new FunctionArgument().WithString("FolderId").WithInt(folderId));
        }
        else
        {
            await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, entity, new FunctionArgument().WithString("FolderId").WithInt(folderId));
        }
        // Access properties are refreshed only for unsaved entities, matching the callbacks in the
        // view-model form.
        if (viewModel is IHasAccessProperties hasAccessProperties)
        {
            if (entity.IsNew)
            {
                hasAccessProperties.NotifyHasAccessProperties();
            }
        }
    }

    /// <summary>
    /// Does nothing unless the object is a new entity implementing ISupportsAutogeneratedCode. It
    /// also does nothing for a recipe being copied to a new version, or when auto-generation is not
    /// configured for the domain type.
    /// </summary>
    private void AddCodeAutoGenerationButtons(IDomainObject domainObject,  NorrorelFormField<string> codeField)
    {
        if (domainObject is ISupportsAutogeneratedCode supportsAutogeneratedCode && domainObject!=null && domainObject.IsNew)
        {
            if (domainObject is Recipe { IsCopyToNewVersion: true }) return; 
            if (!CodeGenerationHelper.IsAutoGenerationSetForDomainType(ClientContext, supportsAutogeneratedCode))
                return;
            var commandBuilder = new CommandBuilder();

            // Users allowed to override get both an auto and a manual toggle. Both toggles are
            // disabled while generation is in progress, and the code field is editable only while
            // manual is selected.
            if (CodeGenerationHelper.CanOverrideAutoGeneration(this.ClientContext))
            {
                codeField.WithToggleTextButtons(new NorrorelToggleTextButton(NorrorelTranslateToken.UILabel_CodeAutoGenerate, commandBuilder.Create(() =>
                {
                    CodeGenerationOptionWasChanged(codeField, supportsAutogeneratedCode, true);
                }), () => !supportsAutogeneratedCode.GenerationInProgress, true),
                    new NorrorelToggleTextButton(NorrorelTranslateToken.UILabel_CodeManual, commandBuilder.Create(() =>
                    {
                        CodeGenerationOptionWasChanged(codeField, supportsAutogeneratedCode, false);
                    }), () => !supportsAutogeneratedCode.GenerationInProgress));
                codeField.DynamicIsEnabled = () => supportsAutogeneratedCode.IsManualSelected;
            }
            else
            {
                // Users without override rights get only the auto toggle, and auto mode is applied
                // immediately so the field shows the generated or placeholder code from the start.
                codeField.WithToggleTextButtons(new NorrorelToggleTextButton(NorrorelTranslateToken.UILabel_CodeAutoGenerate, commandBuilder.Create(() =>
                {
                    CodeGenerationOptionWasChanged(codeField, supportsAutogeneratedCode, true);
                }), () => !supportsAutogeneratedCode.GenerationInProgress, true));
                CodeGenerationOptionWasChanged(codeField, supportsAutogeneratedCode, true);
                codeField.DynamicIsEnabled = () => supportsAutogeneratedCode.IsManualSelected;
            }
        }
    }

    /// <summary>
    /// Acts only on DomainObjectWithCodeDesc instances, recording the chosen mode before touching
    /// the code.
    /// </summary>
    private static void CodeGenerationOptionWasChanged(NorrorelFormField<string> codeField, ISupportsAutogeneratedCode supportsAutogeneratedCode, bool isAutoGenerationSelected)
    {
        if (supportsAutogeneratedCode is DomainObjectWithCodeDesc doCode)
        {
            supportsAutogeneratedCode.IsAutoGenerationSelected = isAutoGenerationSelected;
            doCode.DisableNotifications();
            if (isAutoGenerationSelected)
            {
                // Auto mode shows the generated code, or the translated placeholder text while no
                // code has been generated yet.
                doCode.Code = supportsAutogeneratedCode.GeneratedCode == null ? CodeGenerationHelper.CodeFieldPlaceholder.TokenTranslatedValue : supportsAutogeneratedCode.GeneratedCode;
            }
            else
            {
                // Manual mode restores the code the entity started with, or an empty string if
                // there was none.
                doCode.Code = supportsAutogeneratedCode.InitialCode ?? string.Empty;
            }
            // The displayed value is set with notifications off and then pushed to the field
            // through ResetBinding. Only afterwards, with notifications on again, does auto mode
            // replace Code with a temporary code, so the field is refreshed with the generated or
            // placeholder text before that replacement.
            doCode.EnableNotifications();
            codeField?.ResetBinding?.Invoke();
            if (isAutoGenerationSelected)
            {
                doCode.Code = CodeGenerationHelper.GetTemporaryCode();
            }
        }
    }

    #endregion Methods
}
