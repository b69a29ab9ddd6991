/*
 * Links one sample id to one customer id for a batch detail update. The constructor requires both
 * ids.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
	public class SetSampleDetailValueBatchProcessingArg : CustomFunctionArgument
	{
		public SetSampleDetailValueBatchProcessingArg(int sampleId, int customerId)
		{
            SampleId = sampleId;
            CustomerId = customerId;
        }

        public int SampleId { get; set; }

        public int CustomerId { get; set; }
    }
}
