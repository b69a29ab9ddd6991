/*
 * Argument for setting customer detail values in batch: the customer id, the change responsible id
 * and the template id, all plain settable integers.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetCustomerDetailValueBatchProcessingArg : CustomFunctionArgument
    {
        public SetCustomerDetailValueBatchProcessingArg(int customerId, int changeResponsibleId, int templateId)
        {
            this.CustomerId = customerId;
            this.ChangeResponsibleId = changeResponsibleId;
            this.TemplateId = templateId;
        }

        public int CustomerId { get; set; }
        public int ChangeResponsibleId { get; set; }
        public int TemplateId { get; set; }
    }
}
