/*
 * Copy-wizard finishing page for a sync configuration that builds its own header form instead of
 * subclassing the generic change-fields page. The constructor picks a header label from the copy
 * method. OnInitialized then awaits base setup, builds the form, and creates a validator that is
 * subscribed to the target entity. The form comes from the shared header builder with the extended
 * description field removed and a read-only type field added, and it reads the current target
 * entity through a delegate.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.SyncTenants;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeSyncConfigurationFieldsViewModel : CopyWizardFinisherPageViewModelBase<SyncConfiguration>
{
    private INorrorelFormContext formContext;

    public INorrorelFormContext FormContext
    {
        get => formContext;
        private set
        {
            // Returning early on an equal value avoids sending a redundant change notification to
            // the bound view.
            if (Equals(formContext, value)) return;
            formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    public sealed override NorrorelTranslateToken DisplayToken => BestmixDomainType.SyncConfiguration.TranslateToken;

    public ChangeSyncConfigurationFieldsViewModel(CopyContext<SyncConfiguration> copyContext)
        : base(copyContext)
    {
        // CopyToNew gives a "new entity" label and CopyToExisting an "existing entity" label, both
        // taking the lower-cased display token as a parameter; any other method leaves Header
        // null.
        Header = copyContext.CopyMethod == CopyMethod.CopyToNew ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken) : copyContext.CopyMethod == CopyMethod.CopyToExisting ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken) : null;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        FormContext = await CreateFormContext();
        Validator = new Validator<SyncConfiguration>(this).AddDefaultRules().AddDomainKeyRules();
        Validator.Subscribe(CopyContext.TargetEntity);
    }

    public async Task<INorrorelFormContext> CreateFormContext()
    {
        var formContext = await new HeaderFormContextBuilder().CreateHeaderForm(CopyContext, this, this);
        var field = formContext.GetField(x => x.ExtendedDescription);
        formContext.FormFields.Remove(field);
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, r => r.DomainSubType.DisplayValue, Norrorel.Framework.Enums.DisplayWidth.Medium).WithIsReadOnly().WithIsOneWayBinding();
        formContext.DynamicEntity = () => CopyContext.TargetEntity;

        return formContext;
    }
}
