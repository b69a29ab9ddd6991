/*
 * Works out per-animal feeding results for several rations by running one equation on each ration.
 * It loads the equation by id with a batch get. It builds a nutrient selection from the
 * pass-through object's livestock nutrients. For each ration row it clears the ration's bounds,
 * copies the material constraint bounds onto the matching material infos, and runs the equation
 * with that row's animal rows. If a ration's run throws, each of its animals gets an error row and
 * the loop goes on. At the end, any successful row without material rows is marked as an error.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Cloning;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("RationIndividualAnimalFeeding", false)]
    public class RationIndividualAnimalFeeding : BestmixSharedFunctionExecutor<Ration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            RationIndividualAnimalFeedingPassThroughObject rationIndividualAnimalFeedingArg = args.PassThroughObject as RationIndividualAnimalFeedingPassThroughObject;
            // The pass-through object must be of this type; if it is missing or of another type,
            // execution stops here before any work is done.
            Ensure.NotNull(rationIndividualAnimalFeedingArg, "SharedFunction RationIndividualAnimalFeeding requires RationIndividualAnimalFeedingPassThroughObject");

            // Only one id is requested. If the batch returns no equation, equations.First() throws
            // inside the try below, and every animal row of every ration becomes an error row.
            var funcHelperResponse = await base.ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new Equation(), new FunctionArgument().WithIntList(new List<int>() { rationIndividualAnimalFeedingArg.EquationId }));
            List<Equation> equations = funcHelperResponse.Result.Json.FromJson<List<Equation>>(null);
            // The helper is built once and reused for all rations.
            var equationHelper = await ExecuteFormulaEquationHelper.BuildExecuteFormulaEquationHelper(BusinessServices);
            var individualAnimalFeedingResult = new List<IndividualAnimalFeedingResultRow>();

            // All ration runs share this one selection. Each livestock nutrient adds its id, show
            // flag and optimization type name as the constraint name.
            var nutrientSelectionFeedingSheet = new NutrientSelectionFeedingSheetValueCollection();
            nutrientSelectionFeedingSheet.AddRange(rationIndividualAnimalFeedingArg.FeedingLivestockNutrients.Select(x =>
                {
                    return new NutrientSelectionFeedingSheetValue()
                    {
                        NutrientId = x.NutrientId,
                        Show = x.ShowInCalculatedResult,
                        BestmixFeedingSheetNutrientConstraintName = x.FeedingLivestockOptimizationTypeName
                    };
                }));

            foreach (var row in rationIndividualAnimalFeedingArg.RationIndividualAnimalFeedingRationRows)
            {
                
                Ration ration = row.Ration;
                // This is a reference comparison. Only the executor's own entity is cloned, so the
                // changes below don't reach it. Any other ration is changed in place.
                if (ration == Entity) // Do not update persisted object
                {
                    ration = ration.Clone();
                }

                // Clear visual min/max. No visual selection for individual feeding
                ration.TotalBalancedMaximum = ration.TotalBalancedVisualMaximum = ration.TotalBalancedMinimum = ration.TotalBalancedVisualMinimum = ration.TotalNonBalancedVisualMinimum = ration.TotalNonBalancedVisualMaximum = null;
                // Material bounds are cleared first, so a material with no matching constraint
                // ends up with no minimum or maximum instead of keeping old values.
                ration.MaterialInfos.ForEach(x =>
                {
                    x.Minimum = x.Maximum = null;
                });

                // Update raw material mins and maxes from constraints
                (ration.MaterialInfos.Join(ration.MaterialConstraints, x => new { x.MaterialTypedId, x.IsConcentrate }, x => new {x.MaterialTypedId, x.IsConcentrate }, (materialInfo, materialConstraint) => new { materialInfo, materialConstraint }))
                    .ForEach(x =>
                    {
                        // The join matches on both material id and concentrate flag. If one
                        // material info matches several constraints, it is written once per match
                        // and keeps the values of the last one.
                        x.materialInfo.ConstraintTypeName = x.materialConstraint.ConstraintTypeName;
                        x.materialInfo.Minimum = x.materialConstraint.Minimum;
                        x.materialInfo.Maximum = x.materialConstraint.Maximum;
                    });

                try
                {
                    
                    // Only the individual-feeding rows of the result are kept. Passing the row's
                    // animal rows makes the results come out per animal.
                    FormulaEquationResultWrapper equationResultWrapper = await equationHelper.Execute(ration, equations.First(), false, true, true, nutrientSelectionFeedingSheet, false, row.RationIndividualAnimalFeedingRationRows, null, null);
                    individualAnimalFeedingResult.AddRange(equationResultWrapper.FormulaIndividualAnimalFeedingResult);
                }
                catch (Exception)
                {
                    // Any exception throws away the whole ration's results. Each input animal
                    // still gets a row carrying its code, identifier, stage and the ration id, so
                    // callers can match the error to the animal.
                    foreach (var animalRow in row.RationIndividualAnimalFeedingRationRows)
                    {
                        individualAnimalFeedingResult.Add(new IndividualAnimalFeedingResultRow()
                        {
                            // Copied input values from calculation
                            AnimalCode = animalRow.AnimalCode,
                            AnimalIdentifier = animalRow.AnimalIdentifier,
                            CurrentLivestockStageId = animalRow.LivestockStageId,
                            RationId = row.Ration.Id,
                            HasErrors = true,
                            Error = new TokenWithParameters(BestmixToken.UiLabel_EquationExecutionError),
                        });
                    }
                    continue;
                }
            }

            // The list is a snapshot of the rows without errors. Rows that already failed keep
            // their original error.
            foreach (var resultRow in individualAnimalFeedingResult.Where(r => !r.HasErrors).ToList())
            {
                // A row that succeeded but has null or empty material rows is turned into an error
                // row with the no-balancing-materials label.
                if (resultRow.MaterialRows.IsNullOrEmpty())
                {
                    resultRow.HasErrors = true;
                    resultRow.Error = new TokenWithParameters(BestmixToken.UiLabel_NoBalancingMaterialsInRation);
                }
            }

            // The response is always Ok. Failures are reported per row through HasErrors and
            // Error.
            return FunctionResponse.Ok(individualAnimalFeedingResult);
        }
    }
}
