/*
 * Builds the article copy wizard's field-editing page. The base page initializes first. A header
 * form is then built from the copy context, its extended-description field is taken out, and the
 * form is bound to the copy's target entity. Last, a validator with default and domain-key rules
 * subscribes to that same target entity in validate-only mode.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Articles
{
    [UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
    public class ChangeArticleFieldsViewModel : CopyWizardFinisherPageViewModelBase<Article>
    {
        private INorrorelFormContext _formContext;

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            private set
            {
                // Assigning the instance already held returns early, so no property-change
                // notification is raised.
                if (Equals(_formContext, value))
                {
                    return;
                }
                _formContext = value;
                NotifyOfPropertyChange(() => FormContext);
            }
        }

        public sealed override NorrorelTranslateToken DisplayToken => BestmixDomainType.Article.TranslateToken;

        public ChangeArticleFieldsViewModel(CopyContext<Article> copyContext) : base(copyContext)
        {
            // The copy method picks the header. CopyToNew gives the new-entity label and
            // CopyToExisting gives the existing-entity label, each filled with the lowercased
            // article token. Any other method leaves Header null.
            Header = copyContext.CopyMethod == CopyMethod.CopyToNew ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken) : copyContext.CopyMethod == CopyMethod.CopyToExisting ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken) : null;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            FormContext = await CreateFormContext();

            Validator = new Validator<Article>(this)
                .AddDefaultRules()
                .AddDomainKeyRules();

            Validator.Subscribe(CopyContext.TargetEntity, SubscriptionMode.ValidateOnly);
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var formContext = await new HeaderFormContextBuilder().CreateHeaderForm<Article>(CopyContext, this, this);

            // The extended description field that the header form contains is removed, so this
            // page does not show it.
            var field = formContext.GetField(x => x.ExtendedDescription);
            formContext.FormFields.Remove(field);

            // A lambda is used so the form reads CopyContext.TargetEntity each time it is
            // evaluated. If the target entity is replaced later, the form follows the new one.
            formContext.DynamicEntity = () => CopyContext.TargetEntity;

            return formContext;
        }
    }
}
