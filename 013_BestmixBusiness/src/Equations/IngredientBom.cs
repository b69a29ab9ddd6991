/*
 * Holds one bill-of-materials line for an ingredient: its API name, origin code, proportion ratio
 * and concentrate flag. The constructor sets all four, and each stays writable afterwards.
 */
namespace Bestmix.Business.Equations
{
    internal class IngredientBom
    {
        public string ApiName { get; set; }
        
        public string OriginCode { get; set; }
        public double ProportionRatio { get; set; }
        public bool IsConcentrate { get; set; }

        public IngredientBom(string ingredientApiName, string originCode, double proportionFactor, bool isConcentrate)
        {
            ApiName = ingredientApiName;
            OriginCode = originCode;
            // The proportionFactor argument is stored unchanged as ProportionRatio.
            ProportionRatio = proportionFactor;
            IsConcentrate = isConcentrate;
        }
    }
}
