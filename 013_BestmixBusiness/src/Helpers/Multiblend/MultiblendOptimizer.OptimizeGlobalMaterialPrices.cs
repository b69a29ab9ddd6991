/*
 * Re-solves a multiblend model, then writes one material's global price into the recipe: stock,
 * contract stock or market price, depending on the parameterization target. The solve happens
 * first. A full optimization runs when no solver model exists or the solver status is dirty
 * against Initial; otherwise the current model is restarted. It then dispatches on the target's
 * name to the matching price setter and looks up the material's constraint for the site, dimension
 * and material. The returned result comes from the solve step, taken before the price is set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Entities.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Interfaces.RepositoryOptimization;
using Bestmix.Domain.Settings;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Optimization.Solvers;
using Microsoft.CodeAnalysis.Scripting;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Net.Http;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Transactions;

namespace Bestmix.Business.Helpers.Multiblend {
    public partial class MultiblendOptimizer {
        /// <summary>
        /// From the argument, only the solver kinds, parallel flag, solver options and
        /// redundant-constraint flag are read; the converter and helpers go both to the restart
        /// path and to the contract and market setters.
        /// </summary>
        public async Task<RecipeMultiblendOptimizationResult> OptimizeGlobalMaterialPrices(Bestmix.Domain.FunctionArguments.Multiblend.RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,
            MaterialParameterizationTarget parametricsTarget,
            NorrorelTypedId materialTypedId,
            int siteId,
            int currentDimensionId,
            UnitConverterPrice priceConverter,
            CostsHelper costsHelper,
            RecipeMultiblendDimensionHelper dimensionHelper,
            Optimizer optimizer,
            bool calculateSensitivity) {

            RecipeMultiblendOptimizationResult result = null;
            // With no model yet, or with a status that has changed since Initial, there is nothing
            // valid to restart from, so the model is rebuilt by a full optimization.
            if (_sharedState.SolverModel == null || _sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Initial)) {
                result = await OptimizeMultiblend(recipeMultiblendOptimizeArg.SolverKindSingleblend, recipeMultiblendOptimizeArg.SolverKindMultiblend, recipeMultiblendOptimizeArg.InParallel,
                    false, false, false, recipeMultiblendOptimizeArg.OptimizationSolverOptions, recipeMultiblendOptimizeArg.RemoveRedundantFixedQuadraticConstraints, false, false, calculateSensitivity, null, true);
            } else {
                // The restart solves through a lambda calling Solve with the argument's options;
                // the null-conditional passes null options when the argument is null, whereas the
                // full-optimization branch reads the argument directly.
                result = await RestartOrAlternativeSolution(priceConverter, costsHelper, dimensionHelper, optimizer, calculateSensitivity, false, false, true, (model, sw) => Solve(model, recipeMultiblendOptimizeArg?.OptimizationSolverOptions, true, sw));
            }

            IHasLowerUpperPrice materialConstraint = null;
            NorrorelTypedId materialTypedId2 = null;
            // The target's Name must equal the member name exactly, since it is compared against
            // nameof; any other name falls through to the exception.
            if (parametricsTarget.Name == nameof(MaterialParameterizationTarget.GlobalStockPrice)) {
                await SetGlobalMaterialStockPrice(materialTypedId, siteId, false, true);
                // This takes the first constraint of the Stock subtype for the current dimension,
                // site and material, and leaves null when none matches.
                materialConstraint ??= _recipeMultiblend.MaterialStockConstraints.FirstOrDefault(x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name
                    && x.DimensionId == currentDimensionId
                    && x.SiteId == siteId
                    && x.MaterialTypedId == materialTypedId);
            } else if (parametricsTarget.Name == nameof(MaterialParameterizationTarget.GlobalContractStockPrice)) {
                // The setter receives the first dimension id, while the constraint lookup below
                // filters on currentDimensionId.
                await SetGlobalMaterialContractStockPrice(priceConverter, costsHelper, dimensionHelper, materialTypedId, siteId, dimensionHelper.FirstDimensionId, false, true);
                materialConstraint ??= _recipeMultiblend.MaterialStockConstraints.FirstOrDefault(x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name
                    && x.DimensionId == currentDimensionId
                    && x.SiteId == siteId
                    && x.MaterialTypedId == materialTypedId);
            } else if (parametricsTarget.Name == nameof(MaterialParameterizationTarget.GlobalMarketPrice)) {
                await SetGlobalMaterialMarketPrice(priceConverter, costsHelper, dimensionHelper, materialTypedId, siteId, dimensionHelper.FirstDimensionId, false, true, false, true);
                materialConstraint ??= _recipeMultiblend.MaterialMarketConstraints.FirstOrDefault(x =>
                    x.DimensionId == currentDimensionId &&
                    x.SiteId == siteId &&
                    x.MaterialTypedId == materialTypedId);
                if (materialTypedId2 != null) {
                    await SetGlobalMaterialMarketPrice(priceConverter, costsHelper, dimensionHelper, materialTypedId2, siteId, dimensionHelper.FirstDimensionId, false, true, false, true);
                }
            } else {
                // Unsupported targets throw only after the solve has run, so its result is lost to
                // the caller.
                throw new NotImplementedException($"{parametricsTarget.Name} is not yet implemented");
            }

            // This is the solve outcome; the price changes made above are not reflected in it.
            return result;
        }
    }
}
