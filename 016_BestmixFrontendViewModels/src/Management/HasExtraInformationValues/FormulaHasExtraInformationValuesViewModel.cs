/*
 * Extends the shared extra-information view model for formula templates with a second form for
 * extra settings. Once base initialization completes, it builds a form with a single lookup field
 * listing every price difference option, bound to the current Entity. Choosing an option runs the
 * server function that sets the price difference on that entity.
 */
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.HasExtraInformationValues;

public class FormulaHasExtraInformationValuesViewModel<TEntity> : HasExtraInformationValuesViewModel<TEntity> where TEntity : FormulaTemplate, IHasExtraInformationValues, new()
{
    private NorrorelFormContext<TEntity> _extraSettingsFormContext;
    public NorrorelFormContext<TEntity> ExtraSettingsFormContext
    {
        get => _extraSettingsFormContext;
        // Assigning an equal value returns early and raises no change notification.
        set
        {
            if (Equals(_extraSettingsFormContext, value))
                return;
            _extraSettingsFormContext = value;
            OnPropertyChanged(nameof(ExtraSettingsFormContext));
        }
    }

    public FormulaHasExtraInformationValuesViewModel(ExtraInformationSequenceRowFactory sequenceRowFactory)
        : base(sequenceRowFactory)
    {
    }

    /// <summary>
    /// The base is awaited first, so the form is built only afterwards and binds to whatever Entity
    /// holds at that point.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        CreateExtraSettingsFormContext();
    }

    private void CreateExtraSettingsFormContext()
    {
        var formContext = new NorrorelFormContext<TEntity>();

        formContext.AddFieldEnumLookup(
            Domain.TranslateTokens.BestmixToken.Field_PriceDifference,
            x => x.PriceDifferenceName,
            BestmixPriceDifference.GetAll(),
            PriceDifferenceChanged, Norrorel.Framework.Enums.DisplayWidth.Auto);

        // The form is fully set up before it is published through the property, so listeners are
        // notified only once it is complete.
        formContext.Entity = Entity;
        ExtraSettingsFormContext = formContext;

    }

    /// <summary>
    /// Sends the entity along with the chosen name as a single string argument.
    /// </summary>
    private async Task PriceDifferenceChanged(string priceDifferenceName)
    {
        await ExecuteFunction(ApiFunction.FormulaTemplateSetPriceDifference, Entity, new Norrorel.Framework.Core.FunctionArgument().WithString(priceDifferenceName));

    }


}
