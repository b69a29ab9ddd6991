/*
 * Ingredient selection page for the overlay-analysis batch wizard that also refuses to continue
 * when a chosen ingredient has its analysis locked for the given overlay type. The constructor
 * forwards everything to the generic list-selection base and keeps the overlay type. EvaluatePage
 * first lets the base validate the page, then checks the lock flags of the selected ingredients
 * against the user's permission to ignore them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis
{
    /// <summary>
    /// Reuses the view of the generic selection control; only the page validation differs.
    /// </summary>
    [UseViewFrom(typeof(SelectWithListControlPerfViewModel<>))]
    public class SelectIngredientWithLockAnalysisPerfViewModel :
        SelectWithListControlPerfViewModel<ListIngredient>
    {
        /// <summary>
        /// Decides which lock flag and which ignore-lock permission apply. Only the Site type is
        /// told apart; every other type uses the customer flag and permission.
        /// </summary>
        private readonly NorrorelDomainType _overlayType;

        public SelectIngredientWithLockAnalysisPerfViewModel(ISharedConfiguration sharedState,
            ConfigurationObjectIndex objectIndex,
            EntityPermission configurationEntitiesDataPermission,
            NorrorelDomainType overlayType,
            IEnumerable<ListIngredient> entities = null,
            NorrorelFilter<ListIngredient> filter = null,
            INorrorelGridContext<ListIngredient> overrideContext = null,
            NorrorelTranslateToken domainTypeDisplayTokenOverwrite = null,
            bool mandatory = true, bool initializeOnEmptyList = false,
            EntityLockHelper entityLockHelper = null,
            Func<Configuration, NorrorelFilter<ListIngredient>> getFilterAfterConfigurationSelected = null,
            bool ignoreConfigurationSelections = false
        ) : base(sharedState, objectIndex, configurationEntitiesDataPermission, true,
            entities, filter, overrideContext,
            domainTypeDisplayTokenOverwrite, mandatory, initializeOnEmptyList, entityLockHelper,
            getFilterAfterConfigurationSelected, ignoreConfigurationSelections)
        {
            _overlayType = overlayType;
        }

        /// <summary>
        /// The lock check runs only when the base validation has passed, so base errors are
        /// reported first.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            bool result = await base.EvaluatePage();
            if (result)
            {
                // The selected ingredients are read back from the configuration slot given by
                // ObjectIndex and cast to ListIngredient below.
                var entities = SharedState.Configuration.GetEntityIdCollection(ObjectIndex).ListObjects;
                NorrorelFunctionPermission permission = _overlayType.Name ==
                                                     BestmixDomainType.Site.Name
                    ? BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis
                    : BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis;
                // Users who hold the ignore-lock permission skip the scan. Otherwise one locked
                // ingredient is enough to fail the page.
                if (!Permissions.HasFunctionPermission(permission, false) && entities
                    .Any(x => _overlayType.Name ==
                              BestmixDomainType.Site.Name
                        ? ((ListIngredient)x).LockSiteAnalysis
                        : ((ListIngredient)x).LockCustomerAnalysis))
                {
                    // The message names the overlay type through its translate token.
                    Errors.Add(BestmixToken.UILabel_LockOverlays.WithParamsToLower(_overlayType.TranslateToken));
                    result = false;
                    // because not shown in the batchScreen we can not give an warning like when adding unauthorized entities
                }
            }
            return result;
        }
    }
}
