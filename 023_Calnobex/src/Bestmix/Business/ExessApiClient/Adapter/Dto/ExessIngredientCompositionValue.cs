/*
 * Pairs an ingredient code with its concentration in one composition.
 */
namespace Bestmix.Business.ExessApiClient.Adapter.Dto
{
    public class ExessIngredientCompositionValue
    {
        public string IngredientCode { get; set; }
        public double Concentration { get; set; }
    }
}
