/*
 * Represents one foreign-key reference: the id of a referenced domain object and what happens to
 * the reference when that object is deleted. The domain key is derived from the id. The delete
 * action can be read or set as the enum or as its integer, and each view raises change notices for
 * the other.
 */
namespace Norrorel.Framework.Blobs
{
    using Newtonsoft.Json;

    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;

    public class ForeignKeyReference : BlobValue
    {
        private int _domainObjectId;
        private NorrorelForeignKeyDeleteAction _deleteAction;

        public ForeignKeyReference()
        {

        }

        /// <summary>
        /// A reference defaults to Blocking unless the caller picks another action.
        /// </summary>
        public ForeignKeyReference(int domainObjectId, NorrorelForeignKeyDeleteAction deleteAction = NorrorelForeignKeyDeleteAction.Blocking)
        {
            this.DomainObjectId = domainObjectId;
            this.DeleteAction = deleteAction;
        }

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.DomainObjectId);

        [JsonProperty("I")]
        [ProtectedField]
        [Attributes.DomainPropertyAttributes.DomainKeyField(sequence: 1)]
        [DatabaseField]
        public int DomainObjectId
        {
            get => this._domainObjectId;

            set
            {
                if (this._domainObjectId == value)
                {
                    return;
                }

                this._domainObjectId = value;
                // DomainKey is derived from the id, so its listeners are notified as well.
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.DomainObjectId));
            }
        }

        public NorrorelForeignKeyDeleteAction DeleteAction
        {
            get => this._deleteAction;

            set
            {
                if (this._deleteAction == value)
                {
                    return;
                }

                this._deleteAction = value;
                this.NotifyOfPropertyChange(nameof(this.DeleteActionAsInt));
                this.NotifyOfPropertyChange(nameof(this.DeleteAction));
            }
        }

        /// <summary>
        /// This integer form is what the "A" JSON name and the database field carry. Merges compare
        /// it numerically and keep the larger action.
        /// </summary>
        [JsonProperty("A")]
        [DatabaseField]
        public int DeleteActionAsInt
        {
            get => (int)this.DeleteAction;

            set
            {
                if (this.DeleteActionAsInt == value)
                {
                    return;
                }

                // The int is cast without a range check, so a value outside the enum's named
                // members is stored as it is.
                this.DeleteAction = (NorrorelForeignKeyDeleteAction)value;
                this.NotifyOfPropertyChange(nameof(this.DeleteActionAsInt));
            }
        }
    }
}
