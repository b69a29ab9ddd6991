/*
 * Checks a ration's feeding-sheet settings in a fixed order and returns the first failure as a
 * translated message: parameter, from, till and step must be set, step must not be 0, the step
 * count must not exceed 100, and the number of concentrate materials must be above 0 and within
 * the ration template's limit. Once every check passes, the helper sets the parameter's visual
 * range values on the ration. It then runs the RationSetFeedingSheetResult shared function to
 * produce the result.
 */
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// Calculate the results of the feeding sheet.
    /// </summary>
    [ExecutesSharedFunction(nameof(RationCalculateFeedingSheet), false)]
    public class RationCalculateFeedingSheet : BestmixSharedFunctionExecutor<Ration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            if (Entity.FeedingSheetParameterId == null)
                return FunctionResponse.Fail(BestmixToken.ErrMsg_FeedingSheetNoParameter);

            if (Entity.FeedingSheetFrom == null)
                return FunctionResponse.Fail(BestmixToken.ErrMsg_FeedingSheetNoFrom);

            if (Entity.FeedingSheetTill == null)
                return FunctionResponse.Fail(BestmixToken.ErrMsg_FeedingSheetNoTill);

            if (Entity.FeedingSheetStep == null)
                return FunctionResponse.Fail(BestmixToken.ErrMsg_FeedingSheetNoStep);

            if (Entity.FeedingSheetStep == 0)
                return FunctionResponse.Fail(BestmixToken.ErrMsg_StepIs0);

            // The count includes both endpoints: From 10, Till 20 and Step 3 give Ceiling(10 / 3)
            // = Ceiling(3.33) = 4, plus 1, which is 5 steps.
            var numberOfSteps = Math.Ceiling((Entity.FeedingSheetTill.Value - Entity.FeedingSheetFrom.Value) / Entity.FeedingSheetStep.Value) + 1;

            if (numberOfSteps > 100)
                return FunctionResponse.Fail(BestmixToken.ErrMsg_StepExceeds100);

            var numberOfConcentrateMaterials = Entity.FeedingSheetParameterMaterials().Count();
            if (numberOfConcentrateMaterials == 0)
                return FunctionResponse.Fail(BestmixToken.ErrMsg_FeedingSheetNoConcentrateMaterials);

            // validate if complement materials exceeds the materialcount
            var rationTemplate = Entity.FormulaRelatedData.RationTemplate;
            // An unset template maximum becomes 0, so with no limit configured any non-empty
            // concentrate material list is rejected here.
            if (numberOfConcentrateMaterials > rationTemplate.FeedingSheetMaxComplementMaterials.GetValueOrDefault())
                return FunctionResponse.Fail(BestmixToken.ErrMsg_FeedingSheetNumberOfConcentratesExceeds);

            var feedingSheetHelper = await HasFeedingSheetHelperFactory.Create(BusinessServices);

            // The range values are written onto the ration before the nested shared function runs,
            // within the same Execute call.
            await feedingSheetHelper.SetParameterVisualRangeValues(Entity);

            try
            {
                await ExecuteSharedFunction(SharedFunction.RationSetFeedingSheetResult);
            }
            catch (NorrorelException ex)
            {
                // The exception message is tried as the name of a translate token, so a failure
                // that carries a known token name is returned as an ordinary failed response.
                var translatToken = NorrorelTranslateToken.GetByName(ex.Message);
                if (translatToken != null)
                    return FunctionResponse.Fail(translatToken);

                // Messages that match no token are rethrown with their original stack trace
                // intact.
                throw;
            }
            return FunctionResponse.Ok();
        }

    }
}
