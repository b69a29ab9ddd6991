/*
 * Starts and stops an audit session on the server for a set of ingredient, recipe or production
 * order ids, using the StartAuditSession and StopAuditSession API functions. Each start method
 * records whether auditing is enabled for its entity type and caches the task returned by Start.
 * Repeated start calls therefore share one session until StopSession completes and clears the
 * cache. StopSession awaits that cached task before it sends the stop, so it can reuse the entity
 * ids that Start stored once the start call finished.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.AuditTrail;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers.AuditTrail
{
    public class AuditSessionHelper
    {
        private readonly ICanExecuteApiFunction _canExecuteApiFunction;
        private ApplicationSettings _applicationSettings;
        /// <summary>
        /// Every start call overwrites this flag, even one that reuses an existing task, so Start
        /// and StopSession both see the flag of the most recent start method.
        /// </summary>
        private bool _isEnabledInApplicationSettings;
        /// <summary>
        /// Also holds a completed task when Start returned early because auditing was off. It is
        /// cleared only at the end of a successful StopSession.
        /// </summary>
        private Task? _startAuditSessionTask;
        /// <summary>
        /// Set only after the start API call returns, which is why StopSession reads it only after
        /// awaiting the start task.
        /// </summary>
        private EntityIdBlobCollection _entityIds;

        public AuditSessionHelper(
            ICanExecuteApiFunction canExecuteApiFunction,
            ApplicationSettings applicationSettings)
        {
            _canExecuteApiFunction = canExecuteApiFunction;
            _applicationSettings = applicationSettings;
        }

        public Task StartIngredientSession(IEnumerable<int> ingredientIds)
        {
            _isEnabledInApplicationSettings = _applicationSettings.IngredientAuditTrailActive;
            // The ids are copied into a new collection, and Start runs only when no task is
            // cached. Otherwise the given ids are ignored and the existing task is returned.
            _startAuditSessionTask ??= Start(new EntityIdBlobCollection(BestmixDomainType.Ingredient)
            {
                EntityIds = new Norrorel.Framework.Core.NorrorelObservableCollection<int>(ingredientIds)
            });
            return _startAuditSessionTask;
        }

        public Task StartRecipeSession(IEnumerable<int> recipeIds)
        {
            _isEnabledInApplicationSettings = _applicationSettings.RecipeAuditTrailActive;
            _startAuditSessionTask ??= Start(new EntityIdBlobCollection(BestmixDomainType.Recipe)
            {
                EntityIds = new Norrorel.Framework.Core.NorrorelObservableCollection<int>(recipeIds)
            });
            return _startAuditSessionTask;
        }

        public Task StartPOSession(IEnumerable<int> productionOrderIds)
        {
            _isEnabledInApplicationSettings = _applicationSettings.ProductionOrderAuditTrailActive;
            _startAuditSessionTask ??= Start(new EntityIdBlobCollection(BestmixDomainType.ProductionOrder)
            {
                EntityIds = new Norrorel.Framework.Core.NorrorelObservableCollection<int>(productionOrderIds)
            });
            return _startAuditSessionTask;
        }

        private async Task Start(EntityIdBlobCollection entityIds)
        {
            if (!_isEnabledInApplicationSettings)
            {
                return;
            }

            if (_startAuditSessionTask != null)
            {
                return;
            }


            var funcArg = new StartAuditSessionArg
            {
                EntityIds = entityIds,
            };

            await _canExecuteApiFunction.ExecuteFunction(ApiFunction.StartAuditSession, funcArg);
            _entityIds = entityIds;
        }

        /// <summary>
        /// Does nothing when auditing is off for the last started entity type. Throws when no start
        /// was requested since the last completed stop.
        /// </summary>
        public async Task StopSession()
        {
            if (!_isEnabledInApplicationSettings)
            {
                return;
            }

            if (_startAuditSessionTask is null)
            {
                throw new System.NotSupportedException("Cannot stop audit session. It was not started yet.");
            }

            // Awaiting the start first guarantees that _entityIds is set. If the start call
            // failed, its exception surfaces here and the stop is never sent.
            await _startAuditSessionTask;

            var funcArg = new StopAuditSessionArg
            {
                EntityIds = _entityIds,
            };

            await _canExecuteApiFunction.ExecuteFunction(ApiFunction.StopAuditSession, funcArg);
            // Cleared only after the stop call succeeds, so a failed stop leaves the session task
            // cached and a later start call returns it.
            _startAuditSessionTask = null;
        }
    }
}
