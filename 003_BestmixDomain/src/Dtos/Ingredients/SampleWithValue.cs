/*
 * Pairs a sample id with its optional value; SampleProcessingValueRow keeps a list of these in
 * SampleValues.
 */
namespace Bestmix.Domain.Dtos.Ingredients
{
    public class SampleWithValue
    {
        public SampleWithValue()
        {
        }

        /// <summary>
        /// Sets both members directly; value may be null.
        /// </summary>
        public SampleWithValue(int sampleId, double? value)
        {
            SampleId = sampleId;
            Value = value;
        }

        public int SampleId { get; set; }

        public double? Value { get; set; }
    }
}
