/*
 * Holds a claim-set label component whose texts are kept as arrays with one entry per language,
 * and makes a single-language copy of it. GetLayoutComponentDataForLanguageIndex turns the
 * language id into an array position through indexByLanguageId. It then builds a new object whose
 * language arrays each hold only the entry at that position, so reads of element [0], such as
 * Claim.Description, return that language.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class LayoutComponentClaimData : ILayoutComponentData
    {
        public int LayoutComponentId { get; set; }

        [JsonIgnore]
        public BestmixLayoutComponentType LayoutComponentType => BestmixLayoutComponentType.LayoutComponentClaim;

        public LabelPrintSettings PrintSettings { get; set; }

        public List<Claim> Claims { get; set; } = new();

        /// <summary>
        /// Only the claims count here: a claim set with no claims reports no data even when
        /// ClaimSetDescription is filled.
        /// </summary>
        public bool HasData => Claims.Count != 0;

        public int ProductId { get; set; }

        public int ClaimSetId { get; set; }
        public string ClaimSetCode { get; set; }
        public string[] ClaimSetDescription { get; set; }

        public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings)
        {
            // Example: with indexByLanguageId {5:0, 9:1} and languageId 9, Index is 1, and
            // ClaimSetDescription ["A","B"] becomes ["B"]. ElementAt throws when an array has
            // fewer than Index+1 entries, so each language array read here must reach that
            // position.
            int Index = indexByLanguageId.GetValueForKey(languageId);

            var cloned = new LayoutComponentClaimData
            {
                LayoutComponentId = LayoutComponentId,
                ProductId = ProductId,
                ClaimSetCode = ClaimSetCode,
                ClaimSetDescription = [ClaimSetDescription.ElementAt(Index)]
            };

            var nuts = new List<Claim>();
            foreach (var rec in Claims)
            {
                var newRec = new Claim
                {
                    Id = rec.Id,
                    Code = rec.Code,
                    Order = rec.Order,
                    Descriptions = [rec.Descriptions.ElementAt(Index)],
                    Sequence = rec.Sequence,
                    PrintValue = rec.PrintValue,
                    Values = [rec.Values.ElementAt(Index)],
                    DeclarationValues = [rec.DeclarationValues.ElementAt(Index)]
                };
                nuts.Add(newRec);
            }

            cloned.Claims = nuts;
            // The copy takes the caller's print settings, not this instance's PrintSettings.
            cloned.PrintSettings = newPrintSettings;
            cloned.ClaimSetId = ClaimSetId;

            return cloned;
        }

        public class Claim
        {
            public int Id { get; set; }
            public string Code { get; set; }

            /// <summary>
            /// Order of the analysis field (the level).  Lowest the number is bottom most.
            /// </summary>
            public int Order { get; set; }

            public string[] Descriptions { get; set; }

            /// <summary>
            /// After a language copy this reads the chosen language's text; it throws on an empty
            /// array.
            /// </summary>
            [JsonIgnore]
            public string Description => Descriptions[0];

            public int Sequence { get; set; }

            /// <summary>
            /// 0 or 1
            /// </summary>
            public bool PrintValue { get; set; }

            /// <summary>
            /// Language values will only be present for selected print language
            /// </summary>
            public string[] Values { get; set; }

            /// <summary>
            /// Language values will only be present for selected print language
            /// </summary>
            public string[] DeclarationValues { get; set; }
        }
    }
}
