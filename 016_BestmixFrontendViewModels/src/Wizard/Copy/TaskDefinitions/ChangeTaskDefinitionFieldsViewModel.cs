/*
 * Copy-wizard finishing page for a task definition that builds its header form with the shared
 * builder and adds a public checkbox. The checkbox is editable only when the user may create
 * public items, the target is not already public, and the copy does not go to an existing item.
 * Toggling it calls the SetPrivate API function. OnInitialized awaits base setup, builds the form,
 * then subscribes a task definition validator to the target entity.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Business.Validators;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.TaskDefinitions;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeTaskDefinitionFieldsViewModel : CopyWizardFinisherPageViewModelBase<TaskDefinition>
{
    private INorrorelFormContext formContext;

    public INorrorelFormContext FormContext
    {
        get => formContext;
        private set
        {
            if (Equals(formContext, value)) return;
            formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.TaskDefinition.TranslateToken;

    public bool CanCreatePublicTaskDefinition => Permissions.HasFunctionPermission(BestmixFunctionPermission.TaskDefinitionFunction_CreatePublicItem);

    /// <summary>
    /// Example: a private target, a user with the permission, and CopyToNew give false, so the box
    /// is editable. Once the target reports IsPublic true, the box locks. A null target counts as
    /// not public.
    /// </summary>
    public bool IsPublicReadonly => (CopyContext.TargetEntity?.IsPublic ?? false) || !CanCreatePublicTaskDefinition || CopyContext.CopyMethod == CopyMethod.CopyToExisting;

    public ChangeTaskDefinitionFieldsViewModel(CopyContext<TaskDefinition> copyContext)
        : base(copyContext)
    {
        Header = copyContext.CopyMethod == CopyMethod.CopyToNew ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken) : copyContext.CopyMethod == CopyMethod.CopyToExisting ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken) : null;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        FormContext = await CreateFormContext();
        Validator = new TaskDefinitionValidator(this);
        Validator.Subscribe(CopyContext.TargetEntity);
    }

    public async Task<INorrorelFormContext> CreateFormContext()
    {
        var formContext = await new HeaderFormContextBuilder().CreateHeaderForm(CopyContext, this, this);
        // One-way binding means the checkbox never writes IsPublic itself; changes go only through
        // IsPublicChanged.
        formContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.IsPublic, IsPublicChanged)
            .WithIsOneWayBinding()
            .WithDynamicIsReadOnly(() => IsPublicReadonly);
        formContext.DynamicEntity = () => CopyContext.TargetEntity;

        return formContext;
    }

    private Task IsPublicChanged(bool isPublic)
    {
        // The API takes a private flag, so the checkbox value is negated: checking public sends
        // false.
        return ExecuteFunction(ApiFunction.SetPrivate, CopyContext.TargetEntity, new FunctionArgument().WithBool(!isPublic));
    }
}
