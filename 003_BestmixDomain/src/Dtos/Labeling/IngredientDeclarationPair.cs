/*
 * Immutable pairing of an ingredient's declaration details with its ingredient setting row. Being
 * a struct, it is copied by value, but the two objects it refers to are shared.
 */
using Bestmix.Domain.Blobs.Labels;

#nullable enable

namespace Bestmix.Domain.Dtos.Labeling
{
    public readonly struct IngredientDeclarationPair
    {
        public IngredientDeclarationPair(LabelingComponentSettingsIngredientDetailsValue declarationDetails, ListOfIngredientSettingRow settingRow)
        {
            DeclarationDetails = declarationDetails;
            SettingRow = settingRow;
        }
        public LabelingComponentSettingsIngredientDetailsValue DeclarationDetails { get; }
        public ListOfIngredientSettingRow SettingRow { get; }
    }
}
