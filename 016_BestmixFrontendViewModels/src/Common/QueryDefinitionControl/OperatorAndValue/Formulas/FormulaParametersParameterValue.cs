/*
 * Wraps an optional ListParameter together with the text shown for it. A null id leaves Parameter
 * null and shows a translated prompt built from the parameter domain type. Any other id is
 * resolved through the list object cache, and the display text is taken from the parameter's
 * DisplayValue.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaParametersParameterValue
{
    public ListParameter? Parameter { get; set; }
    public string? DisplayText { get; private set; }

    public FormulaParametersParameterValue(int? parameterId, IListObjectCache listObjectCache)
    {
        SetParameterAndDisplayText(parameterId, listObjectCache);
    }

    private void SetParameterAndDisplayText(int? parameterId, IListObjectCache listObjectCache)
    {
        if (parameterId is null)
        {
            DisplayText = NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(BestmixDomainType.Parameter).TokenTranslatedValue;
            return;
        }

        // The parameter is looked up in the cache by id, and its DisplayValue becomes the display
        // text.
        Parameter = listObjectCache.Get<ListParameter>((int)parameterId);
        DisplayText = Parameter.DisplayValue;
    }

    /// <summary>
    /// Returning DisplayText lets controls that show the object through ToString display the prompt
    /// or the parameter name.
    /// </summary>
    public override string? ToString() => DisplayText;
}
