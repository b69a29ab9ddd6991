using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Fetches a customer's ingredient overlay descriptions from the server and keeps the last fetched
/// dictionary on this instance for reuse by later calls for the same customer.
/// </summary>
public class GetIngredientOverlayDescriptionsForCustomerHelper
{
    private readonly ICanExecuteApiFunction _canExecuteApiFunction;
    private Dictionary<int, string> _overlayDictionary;
    private int _overlayCustomerId;

    public GetIngredientOverlayDescriptionsForCustomerHelper(ICanExecuteApiFunction canExecuteApiFunction)
    {
        _canExecuteApiFunction = canExecuteApiFunction;
        _overlayDictionary = null;
    }

    public async Task<Dictionary<int, string>> GetIngredientOverlayDescriptionsForCustomer(Formula mainFormula, bool isConcentrate)
    {
        int customerId = mainFormula.CustomerId;
        Dictionary<int, string> overlayDictionary = null;

        if (isConcentrate)
        {
            // For a concentrate, the customer comes from the first included sub formula flagged as
            // concentrate; First throws if no such sub formula exists.
            customerId = ((Formula)mainFormula.IncludedSubFormulas.First(x => ((Formula)x).IsConcentrate)).CustomerId;
        }

        // Customer id -1 skips the server call and returns a new empty dictionary, which is not
        // cached.
        if (customerId != -1)
        {
            if (_overlayDictionary != null && _overlayCustomerId == customerId)
            {
                // Later calls for the same customer hand out the same instance, so those callers share it.
                overlayDictionary = _overlayDictionary;
            }
            else
            {
                var functionResponse = await _canExecuteApiFunction.ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer, new Ingredient(), new FunctionArgument().WithInt(customerId));

                _overlayDictionary = overlayDictionary = functionResponse.Result.Json.FromJson<Dictionary<int, string>>();
                _overlayCustomerId = customerId;
            }
        }
        else
        {
            overlayDictionary = new Dictionary<int, string>();
        }

        return overlayDictionary;
    }
}
