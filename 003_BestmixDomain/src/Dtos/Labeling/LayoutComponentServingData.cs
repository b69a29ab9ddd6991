/*
 * Carries the nutrient table of a serving-type label layout component: a flat list of nutrients
 * whose texts are stored per language in parallel arrays, and a tree of servings, analyses,
 * nutrient values and RI rounding entries. GetLayoutComponentDataForLanguageIndex turns a
 * multi-language instance into a new single-language one. The caller's indexByLanguageId maps a
 * language id to a position in every per-language array, and only that position is kept while the
 * rest of the tree is rebuilt as new objects. The result gets the caller's print settings rather
 * than this instance's. HasData reports whether any nutrients are present.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class LayoutComponentServingData : ILayoutComponentData
    {
        public int LayoutComponentId { get; set; }
        /// <summary>
        /// Computed from a constant, so it is left out of JSON and every instance reports the
        /// serving component type.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public Bestmix.Domain.NorrorelEnums.BestmixLayoutComponentType LayoutComponentType => NorrorelEnums.BestmixLayoutComponentType.LayoutComponentServing;
        public int ProductId { get; set; }
        public int NutrientSetId { get; set; }
        public int? NutrientSetForRiId { get; set; }
        public LabelPrintSettings PrintSettings { get; set; }
        /// <summary>
        /// True as soon as Nutrients holds at least one entry; servings are not considered. It
        /// throws if Nutrients has been set to null, since the initializer only covers new
        /// instances.
        /// </summary>
        public bool HasData
        {
            get
            {
                return Nutrients.Count != 0;
            }
        }

        /// <summary>
        /// Builds the single-language copy in two passes, nutrients first and then servings, and
        /// attaches both lists to the new instance only at the end. The source instance is read but
        /// never modified.
        /// </summary>
        public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId,
            LabelPrintSettings newPrintSettings)
        {
            // The index is a position in the per-language arrays, not a language id. Example: with
            // indexByLanguageId {7: 0, 12: 1} and languageId 12, index is 1, so Descriptions
            // ["Protein", "Eiwit"] becomes ["Eiwit"].
            var index = indexByLanguageId.GetValueForKey(languageId);
            // PrintSettings comes from the caller, so each language copy can print with its own
            // settings. The other ids are taken over unchanged.
            var newData = new LayoutComponentServingData { LayoutComponentId = LayoutComponentId, NutrientSetId = NutrientSetId, NutrientSetForRiId = NutrientSetForRiId, PrintSettings = newPrintSettings };
            var nutrients = new List<Nutrient>();
            foreach (var nutrient in Nutrients)
            {
                var newNutrient = new Nutrient();
                newNutrient.NutrientId = nutrient.NutrientId;
                newNutrient.Code = nutrient.Code;
                newNutrient.NutrientUnitId = nutrient.NutrientUnitId;
                newNutrient.OnWeightBaseUnitDescription = nutrient.OnWeightBaseUnitDescription;
                // Each per-language array is cut down to a one-element array holding the entry at
                // index. ElementAt throws when the array is null or shorter than index + 1, so
                // every nutrient needs an entry for every mapped language.
                newNutrient.OnWeightBaseUnitDescriptions = new[] { nutrient.OnWeightBaseUnitDescriptions.ElementAt(index) };
                newNutrient.AbsoluteUnitDescription = nutrient.AbsoluteUnitDescription;
                newNutrient.AbsoluteUnitDescriptions = new[] { nutrient.AbsoluteUnitDescriptions.ElementAt(index) };
                // After this step Descriptions[0] holds the chosen language, which is what the
                // Description getter reads.
                newNutrient.Descriptions = new[] { nutrient.Descriptions.ElementAt(index) };
                newNutrient.RoundingFactor = nutrient.RoundingFactor;
                newNutrient.Sequence = nutrient.Sequence;
                newNutrient.PrintValue = nutrient.PrintValue;
                newNutrient.PrintBold = nutrient.PrintBold;
                newNutrient.IsMinimumGuaranteed = nutrient.IsMinimumGuaranteed;
                newNutrient.IsMaximumGuaranteed = nutrient.IsMaximumGuaranteed;

                nutrients.Add(newNutrient);
            }

            // The serving tree is rebuilt level by level, so the copy gets its own lists. Serving
            // and Analysis create their child lists in their initializers, which lets the loops
            // below call Add directly.
            var servings = new List<Serving>();
            foreach (var serving in Servings)
            {
                var newServing = new Serving { ServingId = serving.ServingId, Description = serving.Description };
                foreach (var analysi in serving.Analysis)
                {
                    var newAnalysis = new Analysis { Value = analysi.Value, ValueName = analysi.ValueName };
                    // Nutrient values keep all their numbers unchanged; only the objects and lists
                    // holding them are new. TextsToPrint is an array assigned as is, so the copy
                    // and the source share the same array object.
                    foreach (var nutrientValue in analysi.NutrientValues)
                    {
                        // MinimumGuaranteed and MaximumGuaranteed are carried over from the source value.
                        var newNutrientValue = new NutrientValue { NutrientId = nutrientValue.NutrientId, UnitId = nutrientValue.UnitId, Value = nutrientValue.Value, Ri = nutrientValue.Ri,
                            MinimumGuaranteed = nutrientValue.MinimumGuaranteed, MaximumGuaranteed = nutrientValue.MaximumGuaranteed,
                            MinDecimals = nutrientValue.MinDecimals, MaxDecimals = nutrientValue.MaxDecimals, RoundingFactor = nutrientValue.RoundingFactor, Sequence = nutrientValue.Sequence,
                            PrintValue = nutrientValue.PrintValue, PrintBold = nutrientValue.PrintBold, PrintText = nutrientValue.PrintText, TextsToPrint = nutrientValue.TextsToPrint,
                            RiRoundingDatas = new List<RiRoundingData>() };
                        // NutrientValue has no initializer for RiRoundingDatas, which is why the
                        // new value above is given an empty list before these entries are added.
                        // The source value's list must not be null, or this loop throws.
                        foreach (var riRoundingData in nutrientValue.RiRoundingDatas)
                        {
                            var newRiRoundingData = new RiRoundingData
                            {
                                Threshold = riRoundingData.Threshold,
                                RoundingFactor = riRoundingData.RoundingFactor,
                                MinDecimals = riRoundingData.MinDecimals,
                                MaxDecimals = riRoundingData.MaxDecimals,

                            };
                            newNutrientValue.RiRoundingDatas.Add(newRiRoundingData);
                        }
                        newAnalysis.NutrientValues.Add(newNutrientValue);
                    }
                    newServing.Analysis.Add(newAnalysis);
                }
                servings.Add(newServing);
            }

            newData.Nutrients = nutrients;
            newData.Servings = servings;
            return newData;
        }

        /// <summary>
        /// Both lists start empty, so a freshly created instance reports HasData as false and can
        /// be copied without null checks at the top level.
        /// </summary>
        public List<Nutrient> Nutrients { get; set; } = new List<Nutrient>();
        public List<Serving> Servings { get; set; } = new List<Serving>();

        public class Nutrient
        {
            public int NutrientId { get; set; }
            public string Code { get; set; }
            public int? NutrientUnitId { get; set; }
            public string OnWeightBaseUnitDescription { get; set; }
            public string[] OnWeightBaseUnitDescriptions { get; set; }
            public string AbsoluteUnitDescription { get; set; }
            public string[] AbsoluteUnitDescriptions { get; set; }
            public string[] Descriptions { get; set; }
            /// <summary>
            /// Left out of JSON; it reads the first entry of Descriptions. It throws when
            /// Descriptions is null or empty, and on a single-language copy it yields the selected
            /// language's text.
            /// </summary>
            [Newtonsoft.Json.JsonIgnoreAttribute]
            public string Description
            {
                get
                {
                    return Descriptions[0];
                }
            }
            public string RoundingFactor { get; set; }
            public int Sequence { get; set; }
            public bool PrintValue { get; set; }
            public bool PrintBold { get; set; }
            /// <summary>
            /// The guarantee flags are carried over by the per-language copy.
            /// </summary>
            public bool IsMinimumGuaranteed { get; set; }
            public bool IsMaximumGuaranteed { get; set; }
        }
        public class NutrientValue
        {
            public int NutrientId { get; set; }
            public int? UnitId { get; set; }
            public double? Value { get; set; }
            public double? MinimumGuaranteed { get; set; }
            public double? MaximumGuaranteed { get; set; }
            public double? Ri { get; set; }
            /// <summary>
            /// No initializer here, unlike the child lists of Serving and Analysis, so this stays
            /// null unless the creator or a deserializer sets it.
            /// </summary>
            public List<RiRoundingData> RiRoundingDatas { get; set; }
            public int MinDecimals { get; set; }
            public int MaxDecimals { get; set; }
            public string RoundingFactor { get; set; }
            public int Sequence { get; set; }
            public bool PrintValue { get; set; }
            public bool PrintBold { get; set; }
            public bool PrintText { get; set; }
            public string[] TextsToPrint { get; set; }
        }
        public class Serving
        {
            public int ServingId { get; set; }
            public string Description { get; set; }
            public List<Analysis> Analysis { get; set; } = new List<Analysis>();
        }
        public class Analysis
        {
            public string Value { get; set; }
            public string ValueName { get; set; }
            public List<NutrientValue> NutrientValues { get; set; } = new List<NutrientValue>();
        }
        public class RiRoundingData
        {
            public double? Threshold { get; set; }
            public string RoundingFactor { get; set; }
            public int MinDecimals { get; set; }
            public int MaxDecimals { get; set; }
        }
    }
}
