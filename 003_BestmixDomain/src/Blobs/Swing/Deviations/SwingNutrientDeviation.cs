/*
 * Records a swing deviation for one nutrient, keyed by the nutrient id alone, with the deviation
 * stored as a database field under the short JSON name SD.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs.Swing.Deviations
{
    public class SwingNutrientDeviation : BlobValue, IHasSwingDeviation, IHasDomainKey
    {
        private int _nutrientId;
        private SwingDeviation _swingDeviation;

        [JsonProperty("NId")]
        [DatabaseField]
        [DomainKeyField(1)]
        public int NutrientId
        {
            get
            {
                return this._nutrientId;
            }
            set
            {
                if (this._nutrientId != value)
                {
                    this._nutrientId = value;
                    // The key is just the id, so a change to the id is announced as a DomainKey
                    // change too.
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("NutrientId");
                }
            }
        }

        [JsonProperty("SD")]
        [DatabaseField]
        public SwingDeviation SwingDeviation
        {
            get
            {
                return this._swingDeviation;
            }
            set
            {
                // object.Equals handles a null on either side; beyond that, whether two deviations
                // count as equal depends on SwingDeviation's own Equals.
                if (!object.Equals(this._swingDeviation, value))
                {
                    this._swingDeviation = value;
                    this.NotifyOfPropertyChange("SwingDeviation");
                }
            }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The same one-part key shape as SwingNutrientConstraint, so a nutrient's
                // constraint and its deviation carry equal key strings.
                return OverwritableObject.CreateDomainKey((object)this.NutrientId);
            }
        }
    }
}
