/*
 * Ingredient selection page that adds one rule to the base list validation: the selected
 * ingredients may span at most one customer. After the base check passes, it reads the selection
 * stored in the shared configuration at the level given to the constructor. It ignores ingredients
 * whose CustomerId is -1 and fails with an error when more than one distinct customer remains.
 * Multi-select folder navigation is always on for the base list.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.DynamicQueries;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.RecursiveUpdate;
[UseViewFrom(typeof(SelectWithListControlViewModel<>))]
public class SelectIngredientWithDifferentCustomersViewModel : SelectWithListControlViewModel<ListIngredient>
{
    private readonly ConfigurationObjectIndex _objectLevel;

    public SelectIngredientWithDifferentCustomersViewModel(ISharedConfiguration sharedState,
        ConfigurationObjectIndex level,
        EntityPermission configurationEntitiesDataPermission,
        NorrorelFilter<ListIngredient> filter = null,
        NorrorelTranslateToken domainTypeDisplayTokenOverwrite = null)
        : base(sharedState,
              level,
              configurationEntitiesDataPermission,
              multiSelectFolderNavigation: true,
              filter: filter,
              domainTypeDisplayTokenOverwrite: domainTypeDisplayTokenOverwrite)
    {
        _objectLevel = level;
    }

    public override async Task<bool> EvaluatePage()
    {
        var res = await base.EvaluatePage();
        // When the base check fails, the customer rule is skipped, so only the base errors are
        // shown.
        if (res)
        {
            var level = this._sharedState.Configuration.GetEntityIdCollection(_objectLevel);
            // Customers 3, 3 and -1 give a count of 1 and pass. Customers 3 and 7 give 2 and fail.
            var value = level.ListObjects.Cast<ListIngredient>().Where(x => x.CustomerId != -1).Select(x => x.CustomerId).Distinct().Count();
            if (value > 1)
            {
                Errors.Add(BestmixToken.ErrMsg_YouCannotSelectIngredientsWithDifferentCustomers);
                res = false;
            }
        }
        return res;
    }
}
