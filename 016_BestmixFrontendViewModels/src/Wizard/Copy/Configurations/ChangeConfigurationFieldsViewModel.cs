/*
 * Shows the copy wizard page where the target configuration's header fields, its type and its
 * public flag are set before the copy finishes. The constructor picks the page header from the
 * copy method. OnInitialized builds the form first and then subscribes a ConfigurationValidator to
 * the copy target. Ticking the public box calls the SetPrivate API function with the inverted
 * value.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Configurations
{
    /// <summary>
    /// Page where fields can be filled in/ changed for copying a configuration. 
    /// </summary>
    [UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
    public class ChangeConfigurationFieldsViewModel : CopyWizardFinisherPageViewModelBase<Configuration>
    {
        public INorrorelFormContext FormContext { get; private set; }

        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Configuration.TranslateToken;

        public bool CanCreatePublicConfiguration => Permissions.HasFunctionPermission(BestmixFunctionPermission.ConfigurationFunction_CreatePublicItem);

        /// <summary>
        /// The public box is locked when the target is already public, when the user lacks the
        /// create-public permission, or when copying into an existing configuration. For example, a
        /// private target on CopyToNew with the permission stays editable.
        /// </summary>
        public bool IsPublicReadonly => (this.CopyContext.TargetEntity?.IsPublic ?? false) || !CanCreatePublicConfiguration || this.CopyContext.CopyMethod == CopyMethod.CopyToExisting;

        public ChangeConfigurationFieldsViewModel(CopyContext<Configuration> copyContext) : base(copyContext)
        {
            // Only CopyToNew and CopyToExisting get a header; any other copy method leaves it
            // null.
            base.Header = copyContext.CopyMethod == CopyMethod.CopyToNew ?
                BestmixToken.UILabel_NewEntity.WithParamsToLower(this.DisplayToken) :
                copyContext.CopyMethod == CopyMethod.CopyToExisting ?
                    BestmixToken.UILabel_ExistingEntity.WithParamsToLower(this.DisplayToken) :
                    (NorrorelTranslateToken?)null;
        }

        public override async Task OnInitialized()
        {
            // The base initialization runs first, and the form is built before the validator that
            // observes the same target entity.
            await base.OnInitialized();
            FormContext = await CreateFormContext();
            var listParameters = await ApiClient.GetListObjects<ListParameter>();
            Validator = new ConfigurationValidator(this, listParameters);
            Validator.Subscribe(this.CopyContext.TargetEntity);
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            // The shared header fields come from the builder, and the fields below are appended
            // after them.
            var ctx = await new HeaderFormContextBuilder().CreateHeaderForm(this.CopyContext, this, this);

            // The type is shown only, with one-way binding and no editing.
            ctx
               .AddFieldText(NorrorelTranslateToken.Field_Type, x => x.ConfigurationComposedType.DisplayValue, Norrorel.Framework.Enums.DisplayWidth.Medium)
               .WithIsOneWayBinding(true)
               .WithIsReadOnly(true);
            ctx
               .AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.IsPublic, IsPublicChanged)
               .WithIsOneWayBinding(true)
               .WithDynamicIsReadOnly(() => this.IsPublicReadonly);
            // A lambda is used so the form always reads the copy context's current target, even if
            // it is replaced.
            ctx.DynamicEntity = () => this.CopyContext.TargetEntity;
            return ctx;
        }

        private Task IsPublicChanged(bool isPublic)
        {
            // The checkbox reports "public", but the API function sets "private", so the value is
            // negated: checking the box sends false.
            return ExecuteFunction(ApiFunction.SetPrivate, this.CopyContext.TargetEntity, new FunctionArgument().WithBool(!isPublic));
        }
    }
}
