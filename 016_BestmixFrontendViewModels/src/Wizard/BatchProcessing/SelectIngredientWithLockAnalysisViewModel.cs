/*
 * Adds a check to an ingredient selection list page that runs when the wizard page is evaluated.
 * After base validation passes, it reads the ingredients chosen at the configured level. It
 * rejects the page if any of them is locked for the analysis of the overlay type and the user
 * lacks the matching permission to ignore that lock. The overlay type given to the constructor
 * chooses both the lock flag and the permission: site, or otherwise customer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    [UseViewFrom(typeof(SelectWithListControlViewModel<>))]
    public class SelectIngredientWithLockAnalysisViewModel : SelectWithListControlViewModel<ListIngredient>
    {
        private readonly NorrorelDomainType overlayType;
        private readonly ConfigurationObjectIndex objectLevel;

        public SelectIngredientWithLockAnalysisViewModel(
            ISharedConfiguration sharedState,
            ConfigurationObjectIndex level,
            NorrorelDomainType overlayType,
            EntityPermission configurationEntitiesDataPermission,
            List<ListIngredient> entities = null,
            NorrorelFilter<ListIngredient> filter = null,
            INorrorelGridContext<ListIngredient> contextOverride = null)
            : base(sharedState, level, configurationEntitiesDataPermission, true, entities, filter, contextOverride)
        {
            this.overlayType = overlayType;
            this.objectLevel = level;
        }

        public override async Task<bool> EvaluatePage()
        {
            var isValid = await base.EvaluatePage();

            if (isValid)
            {
                // Reads the chosen ingredients at the level passed to the constructor; each entry
                // is cast to ListIngredient below.
                var activeIngredients = _sharedState.Configuration.GetEntityIdCollection(this.objectLevel).ListObjects;

                // Overlay types are compared by Name, so any overlay whose name is not the site's
                // uses the customer lock and permission.
                var neededPermission = overlayType.Name == BestmixDomainType.Site.Name
                    ? BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis
                    : BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis;

                // The permission check comes first, so the ingredient list is scanned only when
                // the user lacks the permission.
                if (!Permissions.HasFunctionPermission(neededPermission,false)
                    &&
                    activeIngredients.Any(x => (overlayType.Name == BestmixDomainType.Site.Name)
                        ? ((ListIngredient)x).LockSiteAnalysis
                        : ((ListIngredient)x).LockCustomerAnalysis))
                {
                    // The overlay's translate token is passed to the message as a lowercased
                    // parameter; this fails the page even though base validation succeeded.
                    Errors.Add(BestmixToken.UILabel_LockOverlays
                        .WithParamsToLower(overlayType.TranslateToken));
                    isValid = false;
                }
            }

            return isValid;
        }
    }
}
