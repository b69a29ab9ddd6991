/*
 * Copy-wizard finishing page for a text, whose entity type is Library. Its header form comes from
 * the shared builder plus a multi-language description field. The constructor picks the header
 * label from the copy method. OnInitialized awaits base setup, builds the form, then subscribes a
 * validator with the default rules to the target entity.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Texts;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeTextFieldsViewModel : CopyWizardFinisherPageViewModelBase<Library>
{
    private INorrorelFormContext formContext;

    public INorrorelFormContext FormContext
    {
        get => formContext;
        private set
        {
            // Returning early on an equal value means the view is notified only when the form
            // context is actually replaced.
            if (Equals(formContext, value)) return;
            formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Library.TranslateToken;

    public ChangeTextFieldsViewModel(CopyContext<Library> copyContext)
        : base(copyContext)
    {
        // CopyToNew and CopyToExisting each get their own label with the lower-cased display token
        // as a parameter; any other copy method leaves Header null.
        Header = copyContext.CopyMethod == CopyMethod.CopyToNew ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken) : copyContext.CopyMethod == CopyMethod.CopyToExisting ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken) : null;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        FormContext = await CreateFormContext();
        Validator = new Validator<Library>(this).AddDefaultRules();
        Validator.Subscribe(CopyContext.TargetEntity);
    }

    public async Task<INorrorelFormContext> CreateFormContext()
    {
        var formContext = await new HeaderFormContextBuilder().CreateHeaderForm(CopyContext, this, this);
        formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, Norrorel.Framework.Enums.DisplayWidth.Large);
        // Because this is a delegate, it yields whatever CopyContext.TargetEntity holds when the
        // form calls it, not the instance present at build time.
        formContext.DynamicEntity = () => CopyContext.TargetEntity;

        return formContext;
    }
}
