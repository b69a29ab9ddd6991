/*
 * Holds one row of CAS data in a GHS blob, keyed by its sequence number. Setters skip unchanged
 * values and notify on real changes. Changing Sequence also notifies DomainKey because the key is
 * built from it. ToggleValidation is left out of the JSON and has no database attribute.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Blobs
{
    public class GhsCasValue : BlobValue
    {
        private int sequence;
        private string casNumber;
        private double? concentration;
        private bool toggleValidation;

        /// <summary>
        /// Built from Sequence alone, so two rows with the same sequence in one collection would
        /// give the same key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Sequence);

        /// <summary>
        /// internal sequence number required by WinForm grid
        /// </summary>
        [JsonProperty("Seq")]
        [DatabaseField]
        [DomainKeyField(1)]
        public int Sequence
        {
            get { return sequence; }
            set
            {
                if (sequence == value)
                {
                    return;
                }

                sequence = value;
                // Sequence feeds the key, so DomainKey is notified together with Sequence itself.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Sequence);
            }
        }

        [JsonProperty("CAS")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.CasNumber))]
        public string CasNumber
        {
            get { return casNumber; }
            set
            {
                // Only an identical value counts as unchanged: it is not stored and raises no
                // notification.
                if (string.Equals(casNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                casNumber = value;
                NotifyOfPropertyChange(() => CasNumber);
            }
        }

        [JsonProperty("Conc")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Concentration))]
        public double? Concentration
        {
            get { return concentration; }
            set
            {
                // Equals on the boxed doubles treats null as equal to null, so setting 0.5 over
                // 0.5 raises nothing.
                if (Equals(concentration, value))
                {
                    return;
                }

                concentration = value;
                NotifyOfPropertyChange(() => Concentration);
            }
        }

        /// <summary>
        /// Has no DatabaseField attribute and is ignored by JSON, so it is not part of the stored
        /// data.
        /// </summary>
        [JsonIgnore]
        public bool ToggleValidation
        {
            get { return toggleValidation; }
            set
            {
                if (toggleValidation == value)
                {
                    return;
                }

                toggleValidation = value;
                NotifyOfPropertyChange(() => ToggleValidation);
            }
        }
    }
}
