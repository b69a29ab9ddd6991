/*
 * Holds the allergen data of one label layout component, storing each text as an array with one
 * entry per language. GetLayoutComponentDataForLanguageIndex maps a language id to an array
 * position. It then returns a copy whose arrays keep only that entry, so Allergen.Description,
 * which reads entry 0, yields the chosen language.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Labeling;

public class LayoutComponentAllergensData : ILayoutComponentData
{
    public int LayoutComponentId { get; set; }

    [JsonIgnore]
    public BestmixLayoutComponentType LayoutComponentType => BestmixLayoutComponentType.LayoutComponentAllergens;
    public LabelPrintSettings PrintSettings { get; set; }

    /// <summary>
    /// False for the default empty Allergens list.
    /// </summary>
    public bool HasData => Allergens.Any();
    public int ProductId { get; set; }
    public int AllergenSetId { get; set; }
    public string AllergenSetCode { get; set; }
    public string[] AllergenSetDescription { get; set; }

    /// <summary>
    /// Every per-language array must have an element at idx, because ElementAt throws otherwise.
    /// Null Values or DeclarationValues produce a one-element array holding null. Example:
    /// Descriptions {"A","B"} with indexByLanguageId {7:1} and languageId 7 gives idx 1 and
    /// Descriptions {"B"}.
    /// </summary>
    public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings)
    {
        var idx = indexByLanguageId.GetValueForKey(languageId);
        var result = new LayoutComponentAllergensData()
        {
            LayoutComponentId = LayoutComponentId,
            ProductId = ProductId,
            AllergenSetCode = AllergenSetCode,
            AllergenSetDescription = new []{AllergenSetDescription.ElementAt(idx)},         
            Allergens = Allergens.Select(allergen => new LayoutComponentAllergensData.Allergen
            {
                Id = allergen.Id,
                Code = allergen.Code,
                Order = allergen.Order,
                Descriptions = new[]{allergen.Descriptions.ElementAt(idx)},
                Sequence = allergen.Sequence,
                PrintValue = allergen.PrintValue,
                Values = new[]{allergen.Values?.ElementAt(idx)},
                DeclarationValues = new []{allergen.DeclarationValues?.ElementAt(idx)}
            }).ToList(),
            PrintSettings = newPrintSettings,
            AllergenSetId = AllergenSetId
        };
        return result;
    }

    public List<Allergen> Allergens { get; set; } = new();

    public class Allergen
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public int Order { get; set; }
        public string[] Descriptions { get; set; }

        /// <summary>
        /// Reads the first entry, which after the per-language copy is the selected language.
        /// </summary>
        [JsonIgnore]
        public string Description => Descriptions[0];

        public int Sequence { get; set; }
        public bool PrintValue { get; set; }
        public string[] Values { get; set; }
        public string[] DeclarationValues { get; set; }
    }
}
