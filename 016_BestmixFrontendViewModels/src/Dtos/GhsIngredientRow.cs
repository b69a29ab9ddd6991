/*
 * Holds the display data of one ingredient in a GHS listing. The constructor assigns its five
 * arguments to the matching properties in the same order.
 */
namespace Bestmix.Frontend.ViewModels.Dtos
{
    public class GhsIngredientRow
    {
        public string Code { get; set; }
        
        public string CustomerCode { get; set; }

        public string Description { get; set; }
        
        public string ExtendedDescription { get; set; }

        public string Classification { get; set; }

        public GhsIngredientRow(string code, string customerCode,  string description, string extendedDescription, string classification)
        {
            Code = code;
            CustomerCode = customerCode;
            Description = description;
            ExtendedDescription = extendedDescription;
            Classification = classification;
        }
    }
}
