/*
 * Drives the copy-wizard page for a parameter's fields. OnInitialized runs the base setup and
 * builds the form. It then loads the full ListParameter list and passes it to a
 * ParameterValidator, which it subscribes to the target entity. The form is the shared header form
 * plus a read-only type field and an editable equation code field. A user edit to the equation
 * code triggers a working-copy update on the server.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Parameters
{
    [UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
    public class ChangeParameterFieldsViewModel : CopyWizardFinisherPageViewModelBase<Parameter>
    {
        private INorrorelFormContext _formContext;

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            private set
            {
                if (Equals(_formContext, value)) return;

                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Parameter.TranslateToken;

        public ChangeParameterFieldsViewModel(CopyContext<Parameter> copyContext) : base(copyContext)
        {
            // CopyToNew and CopyToExisting each get their own label; any other copy method leaves
            // Header null.
            Header = copyContext.CopyMethod == CopyMethod.CopyToNew
                         ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken)
                         : copyContext.CopyMethod == CopyMethod.CopyToExisting
                             ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken)
                             : null;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            FormContext = await CreateFormContext();

            // Fetched only after the form is built; the validator receives the whole list, not
            // just the current parameter.
            var gridParameters = await ApiClient.GetListObjects<ListParameter>();

            Validator = new ParameterValidator(this, gridParameters);

            Validator.Subscribe(CopyContext.TargetEntity, SubscriptionMode.ModifyValidationProfile);
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var form = await new HeaderFormContextBuilder().CreateHeaderForm(CopyContext, this, this);

            // Shows the sub type's display value; read-only plus one-way binding keep the field
            // display-only.
            form.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.DisplayValue,
                    DisplayWidth._300).WithIsReadOnly(true).WithIsOneWayBinding(true);

            form.AddFieldText(NorrorelTranslateToken.Field_EquationDisplayName, x => x.EquationCode, displayWidth: DisplayWidth._300, 
                                     onFieldUserEdited: SetEquationCode);

            // Evaluated on each call, so the form always binds to the entity currently held in
            // CopyContext.
            form.DynamicEntity = () => CopyContext.TargetEntity;

            return form;
        }


        /// <summary>
        /// Called after the user edits the equation code; only the target entity is sent to
        /// UpdateWorkingCopy, and the code argument is not forwarded.
        /// </summary>
        public async Task SetEquationCode(string code)
        {
            await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, CopyContext.TargetEntity);
        }
    }
}
