/*
 * Adds a stored parameters blob to a code, description and folder domain object. Its identity key
 * is built from its code and its security key from its folder id, and a parameters object is
 * created on construction.
 */
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class LookupTable : DomainObjectWithCodeDescFolder
    {
        private Blobs.LookupTableParameters _parameters;

        /// <summary>
        /// Assigning through the setter replaces the null backing field, so a new table starts with
        /// an empty parameters object and raises one change notification.
        /// </summary>
        public LookupTable() => this.Parameters = new Blobs.LookupTableParameters()
        {
        };

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(
        (this.Code)
        );

        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(
            (this.FolderId)
            );

        [DatabaseField]
        [RefMapId(132)]
        public Blobs.LookupTableParameters Parameters
        {
            get => this._parameters;

            set
            {
                // unchanged
                if (Equals(this._parameters, value)) return;

                // The static Equals treats two nulls as equal, so assigning null twice raises
                // nothing; any other change notifies Parameters only.
                this._parameters = value;
                this.NotifyOfPropertyChange("Parameters");
            }
        }
    }
}
