/*
 * Sets the limit type of one nutrient constraint on a formula and on each formula related to it,
 * with includeMySelf requesting the formula itself too. For each related formula, the analysis set
 * name picks the basis, concentrate or default constraint list. The constraint matching nutrient
 * and constraint type is then updated or, for a non-null limit type, created. The work is
 * synchronous and returns a completed response.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.Helpers.Formulas;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetNutrientLimitType", false)]
public class FormulaSetNutrientLimitType : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var paramIn = args.Json.FromJson<FormulaSetNutrientLimitTypeArg>();
        var nutrientId = paramIn.NutrientId;
        var constraintTypeName = paramIn.ConstraintTypeName;
        var limitTypeId = paramIn.LimitTypeId;
        
        var modifyUsingParentDataId = Entity.GetTypedId();
        var bestmixAnalysisSetName = paramIn.BestmixAnalysisSetName;
        
        // Item1 of each related item is the id used to locate the formula itself or its
        // sub-formula within Entity.
        var relatedItems = CreateRelatedFormulasHelper.Create(BusinessServices).DetermineRelatedFormulas(Entity, modifyUsingParentDataId, isConcentrate: false, includeMySelf: true);
        foreach (var relatedItem in relatedItems)
        {
            modifyUsingParentDataId = relatedItem.Item1;
            var relatedEntity = Entity.GetSelfOrSubFormula(modifyUsingParentDataId)!;
            
            // Any set name other than Basis or Concentrate falls through to NutrientConstraints.
            var nutrientConstraints =
                bestmixAnalysisSetName == BestmixAnalysisSet.Basis.Name ? relatedEntity.BasisNutrientConstraints :
                bestmixAnalysisSetName == BestmixAnalysisSet.Concentrate.Name ? relatedEntity.ConcentrateNutrientConstraints : relatedEntity.NutrientConstraints;
            var nutrientConstraint = nutrientConstraints.FirstOrDefault(x =>
                x.NutrientId == nutrientId && x.ConstraintTypeName == constraintTypeName);
            
            if (nutrientConstraint == null)
            {
                // Clearing the limit type where no constraint exists is a no-op; processing
                // continues with the remaining related formulas.
                if (limitTypeId is null) continue;
                
                var systemValues = BusinessServices.ApplicationSettings;
                var systemNutrientDryMatterId = systemValues.SystemNutrientDryMatterId;
                // SubOptimal is false only for the dry matter nutrient on a Ration when
                // RationAllowSuboptimalDM is off. Every other nutrient, and dry matter on other
                // formulas, gets true.
                var suboptimalDMForRation = relatedEntity is Ration ? systemValues.RationAllowSuboptimalDM : true;
                nutrientConstraint = new NutrientConstraint
                {
                    NutrientId = nutrientId,
                    ConstraintTypeName = constraintTypeName,
                    Use = true,
                    SubOptimal = (nutrientId != systemNutrientDryMatterId) || suboptimalDMForRation
                };
                nutrientConstraints.Add(nutrientConstraint);
            }
            // Existing constraints take the new value even when it is null, which clears their
            // limit type.
            nutrientConstraint.LimitTypeId = limitTypeId;
        }

        return FunctionResponse.OkTask();
    }
}
