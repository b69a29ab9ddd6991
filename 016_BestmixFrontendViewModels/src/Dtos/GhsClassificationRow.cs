/*
 * Holds the display data of one GHS classification entry. Note that the constructor takes codeText
 * last, after type, which differs from the property order.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Dtos
{
    public class GhsClassificationRow
    {
        public string Code { get; set; }
        
        public string CodeText { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public GhsClassificationRow(string code, string description, string type, string codeText)
        {
            Code = code;
            Description = description;
            Type = type;
            CodeText = codeText;
        }
    }
}
