/*
 * Adds ration-level checks to the formula validator: the feeding sheet range (from, till, step)
 * and a uniqueness check on the livestock stage. Each feeding sheet rule skips new rations and
 * requires its value only when a feeding sheet parameter is set and the sheet applies to the type.
 * The livestock stage rule asks the API once for the stage ids already used by the ration's
 * customer. It caches them in a field, so later validations on the same instance reuse that list.
 */
using Norrorel.Framework.ApiInterfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Business.Validators
{
    public class RationValidator : FormulaValidator<Ration>
    {
        private readonly RationTemplate _template;
        /// <summary>
        /// Null until the first livestock stage check; then holds the used stage ids fetched for
        /// that entity's customer and is never refreshed within this instance.
        /// </summary>
        private List<int> _livestockStagesAlreadyInUse;

        public RationValidator(ICanExecuteApiFunction canExecuteApiFunction, RationTemplate template, int? dataLanguageId, bool hasFunctionShowPrices, bool addDomainKeyRules = true) : base(canExecuteApiFunction, template, dataLanguageId, hasFunctionShowPrices, addDomainKeyRules)
        {
            _template = template;

            // One rule covers the stored value and its visual counterpart; the check itself reads
            // only the stored value.
            AddRule(new List<Expression<Func<Ration, object>>> { x => x.FeedingSheetFrom, x => x.VisualFeedingSheetFrom }, ValidateFeedingSheetFrom);
            AddRule(new List<Expression<Func<Ration, object>>> { x => x.FeedingSheetTill, x => x.VisualFeedingSheetTill }, ValidateFeedingSheetTill);
            AddRule(new List<Expression<Func<Ration, object>>> { x => x.FeedingSheetStep, x => x.VisualFeedingSheetStep }, ValidateFeedingSheetStep);
            AddRule(x => x.LivestockStage, ValidateLivestockStage);
        }

        private TokenWithParameters ValidateFeedingSheetFrom(Ration entity)
        {
            // New rations are exempt, so a freshly created ration passes without a range.
            if(entity.IsNew)
            {
                return null;
            }

            // Example: with a feeding sheet parameter id set and the sheet applicable, a null From
            // yields RequiredValue; without a parameter id no value is required.
            if (entity.FeedingSheetParameterId.HasValue && !entity.FeedingSheetNotApplicableForType)
            {
                if (!entity.FeedingSheetFrom.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        private TokenWithParameters ValidateFeedingSheetTill(Ration entity)
        {
            if (entity.IsNew)
            {
                return null;
            }

            if (entity.FeedingSheetParameterId.HasValue && !entity.FeedingSheetNotApplicableForType)
            {
                if (!entity.FeedingSheetTill.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        private TokenWithParameters ValidateFeedingSheetStep(Ration entity)
        {
            if (entity.IsNew)
            {
                return null;
            }

            if (entity.FeedingSheetParameterId.HasValue && !entity.FeedingSheetNotApplicableForType)
            {
                if (!entity.FeedingSheetStep.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        private async Task<TokenWithParameters> ValidateLivestockStage(Ration entity)
        {
            // A ration without a stage skips the lookup entirely, so no API call is made.
            if (entity.LivestockStageId.HasValue && (await GetLivestockStagesAlreadyInUse(entity)).Contains(entity.LivestockStageId.Value))
            {
                // A CustomerId of -1 selects the general-ration message; any other id selects the
                // customer message.
                return new TokenWithParameters(entity.CustomerId != -1 ? BestmixToken.ErrMsg_RationCustomerAlreadyUsedLivestockStage : BestmixToken.ErrMsg_RationGeneralAlreadyUsedLivestockStage);
            }

            return null;
        }

        private async Task<List<int>> GetLivestockStagesAlreadyInUse(Ration entity)
        {
            // The list is fetched from the first entity seen, so that entity's CustomerId decides
            // the cached result for all later entities validated by this instance.
            if (_livestockStagesAlreadyInUse == null)
            {
                await SetLivestockStagesAlreadyInUse(entity);
            }

            return _livestockStagesAlreadyInUse;
        }

        private async Task SetLivestockStagesAlreadyInUse(Ration entity)
        {
            // The API function receives the ration plus its customer id as an int argument, with
            // no progress handler.
            var usedLivestocks = await CanExecuteApiFunction.ExecuteFunction(ApiFunction.RationGetCustomerAlreadyUsedLivestockStages, entity, new FunctionArgument().WithInt(entity.CustomerId), (IProgressNotificationHandler)null);
            // The function's JSON result is parsed into the list of stage ids that the cache
            // holds.
            _livestockStagesAlreadyInUse = usedLivestocks.Result.Json.FromJson<List<int>>((JsonSerializerSettings)null);
        }
    }
}
