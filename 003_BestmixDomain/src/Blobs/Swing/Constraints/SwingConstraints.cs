/*
 * Groups the three constraint lists of a swing: material, nutrient and external-material
 * constraints, each stored as a database field under a short JSON name. Empty gives an instance
 * whose three lists exist and are empty. ReplaceAll hands another instance's lists to the
 * ReplaceAll extension on this instance's existing lists.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.Constraints
{
    public class SwingConstraints : BlobObject
    {
        /// <summary>
        /// The fields start out null on a plain new instance; only Empty sets all three to lists.
        /// </summary>
        private List<SwingMaterialConstraint> _materialConstraints;
        private List<SwingNutrientConstraint> _nutrientConstraints;
        private List<SwingExternalMaterialConstraint> _externalMaterialConstraints;

        [DatabaseField]
        [JsonProperty("MC")]
        public List<SwingMaterialConstraint> MaterialConstraints
        {
            get
            {
                return this._materialConstraints;
            }
            set
            {
                // object.Equals on lists compares references, so assigning a different list with
                // the same items still counts as a change and is announced.
                if (!object.Equals(this._materialConstraints, value))
                {
                    this._materialConstraints = value;
                    this.NotifyOfPropertyChange("MaterialConstraints");
                }
            }
        }

        [DatabaseField]
        [JsonProperty("NC")]
        public List<SwingNutrientConstraint> NutrientConstraints
        {
            get
            {
                return this._nutrientConstraints;
            }
            set
            {
                if (!object.Equals(this._nutrientConstraints, value))
                {
                    this._nutrientConstraints = value;
                    this.NotifyOfPropertyChange("NutrientConstraints");
                }
            }
        }

        [DatabaseField]
        [JsonProperty("ISC")]
        public List<SwingExternalMaterialConstraint> ExternalMaterialConstraints
        {
            get
            {
                return this._externalMaterialConstraints;
            }
            set
            {
                if (!object.Equals(this._externalMaterialConstraints, value))
                {
                    this._externalMaterialConstraints = value;
                    this.NotifyOfPropertyChange("ExternalMaterialConstraints");
                }
            }
        }

        /// <summary>
        /// Use this rather than the bare constructor when the lists must be non-null, since
        /// ReplaceAll works on all three.
        /// </summary>
        public static SwingConstraints Empty()
        {
            return new SwingConstraints()
            {
                MaterialConstraints = new List<SwingMaterialConstraint>(),
                NutrientConstraints = new List<SwingNutrientConstraint>(),
                ExternalMaterialConstraints = new List<SwingExternalMaterialConstraint>()
            };
        }

        public void ReplaceAll(SwingConstraints swingConstraints)
        {
            // The existing list objects are kept and passed to the extension, so none of this
            // object's setters run and no property notices come from here; a null argument passes
            // null as each source list.
            this.MaterialConstraints.ReplaceAll(swingConstraints?.MaterialConstraints);
            this.NutrientConstraints.ReplaceAll(swingConstraints?.NutrientConstraints);
            this.ExternalMaterialConstraints.ReplaceAll(swingConstraints?.ExternalMaterialConstraints);
        }
    }
}
