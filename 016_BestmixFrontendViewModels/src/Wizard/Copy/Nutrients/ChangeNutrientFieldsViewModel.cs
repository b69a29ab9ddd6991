/*
 * Drives the page of a copy wizard where the user edits the fields of a nutrient being copied to a
 * new or an existing entity. The constructor picks the page header from the copy method.
 * OnInitialized must run first: it runs the base setup, then builds the form, then creates the
 * validator. The form gets its header fields from a shared builder and adds a read-only type field
 * plus equation code and memo fields. Both the form and the validator work on
 * CopyContext.TargetEntity.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Nutrients;

[UseViewFromAttribute(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeNutrientFieldsViewModel : CopyWizardFinisherPageViewModelBase<Nutrient>
{
    private INorrorelFormContext _formContext;

    public INorrorelFormContext FormContext
    {
        get => _formContext;
        private set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Nutrient.TranslateToken;

    public ChangeNutrientFieldsViewModel(CopyContext<Nutrient> copyContext) : base(copyContext)
    {
        // Only CopyToNew and CopyToExisting get a label; any other copy method leaves Header null.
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

        Validator = new NutrientValidator(this);
        // The validator subscribes to the same target entity that the form reads through
        // DynamicEntity.
        Validator.Subscribe(CopyContext.TargetEntity);
    }

    public async Task<INorrorelFormContext> CreateFormContext()
    {
        // This view model is passed for both of the builder's view-model arguments.
        var formContext = await new HeaderFormContextBuilder().CreateHeaderForm(
            CopyContext,
            this,
            this);

        // The type is shown through the subtype's DisplayValue. One-way binding and read-only mean
        // edits in the form never write back to the entity.
        formContext.AddFieldText(BestmixToken.Field_NutrientType, x => x.DomainSubType.DisplayValue, DisplayWidth.W300)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding();

        formContext.AddFieldText(NorrorelTranslateToken.Field_EquationDisplayName, x => x.EquationCode, DisplayWidth.W300);

        formContext.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.W600)
            .WithDisplayHeightInPixels(100);

        // DynamicEntity is a lambda, so the form reads CopyContext.TargetEntity at each use
        // instead of capturing the entity that existed when the form was built.
        formContext.DynamicEntity = () => CopyContext.TargetEntity;

        return formContext;
    }
}
