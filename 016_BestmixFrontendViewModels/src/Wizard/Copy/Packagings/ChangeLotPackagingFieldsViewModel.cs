/*
 * Drives the copy-wizard page that edits the fields of the target lot packaging. OnInitialized
 * runs the base setup first, then builds the form, and only then attaches a LotPackagingValidator
 * to CopyContext.TargetEntity. The form is the shared header form plus a required size field and a
 * unit lookup. When the user edits the size, OnVisualSizeEdited sends the new value to the server
 * through ExecuteFunction.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Packagings
{
    [UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
    public class ChangeLotPackagingFieldsViewModel : CopyWizardFinisherPageViewModelBase<LotPackaging>
    {
        private INorrorelFormContext _formContext;

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            private set
            {
                // Equals compares against the current form, so assigning the same context again
                // raises no PropertyChanged.
                if (Equals(_formContext, value)) return;

                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.LotPackaging.TranslateToken;

        public ChangeLotPackagingFieldsViewModel(CopyContext<LotPackaging> copyContext) : base(copyContext)
        {
            // The header follows the copy method: CopyToNew gives the new-entity label,
            // CopyToExisting gives the existing-entity label, and any other method leaves Header
            // null.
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

            Validator = new LotPackagingValidator(this);

            Validator.Subscribe(CopyContext.TargetEntity, SubscriptionMode.ModifyValidationProfile);
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var formContext = await new HeaderFormContextBuilder().CreateHeaderForm(CopyContext, this, this);

            // Size is required and shown with two decimals; a user edit also runs
            // OnVisualSizeEdited.
            formContext.AddFieldNumeric(BestmixToken.Field_Size, x => x.VisualSize, DisplayWidth._300,
                                        onFieldUserEdited: OnVisualSizeEdited).WithIsRequired().WithNumberOfDecimals(2);

            // Units of type CurrencyUnit are filtered out, so the lookup offers only units of
            // other types.
            var units = (await ApiClient.GetListObjects<ListUnit>()).Where(x => x.UnitType != BestmixUnitType.CurrencyUnit);

            formContext.AddFieldForeignKeyLookup(CopyContext, this, BestmixToken.Field_Unit, x => x.Unit, units);

            // The lambda reads TargetEntity each time it is called, so the form follows whatever
            // entity the copy context holds at that moment.
            formContext.DynamicEntity = () => CopyContext.TargetEntity;

            return formContext;
        }

        private async Task OnVisualSizeEdited(double? arg)
        {
            // The edited value, which may be null, is wrapped as a double argument for the SetSize
            // function on the target entity.
            await ExecuteFunction(ApiFunction.SetSize, CopyContext.TargetEntity, new FunctionArgument().WithDouble(arg));
        }
    }
}
