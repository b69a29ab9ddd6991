/*
 * Groups a label definition id, a label id, a language id and the matching LabelDefinition domain
 * object into one record. The parameterless constructor leaves the ids at 0 and the object null,
 * while the other constructor sets all four.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class ResurrectedLabelDefinitionData
    {
        public ResurrectedLabelDefinitionData()
        {
        }
        public ResurrectedLabelDefinitionData(int labelDefinitionId, int labelId, int languageId, LabelDefinition labelDefinition)
        {
            LabelDefinitionId = labelDefinitionId;
            LabelId = labelId;
            LanguageId = languageId;
            LabelDefinition = labelDefinition;
        }

        public int LabelDefinitionId { get; set; }
        public int LabelId { get; set; }
        public int LanguageId { get; set; }
        public LabelDefinition LabelDefinition { get; set; }
    }
}
