/*
 * Represents a coded animal type in a folder that also carries a SwingDeviations value stored in
 * the database. Changing the folder notifies SecurityKey, because the security key is built from
 * FolderId. SwingDeviations is replaced as a whole through its setter, which stays silent when the
 * same object is assigned again.
 */
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class AnimalType : DomainObjectWithCodeDescFolder
    {

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            get
            {
                return base.FolderId;
            }
            set
            {
                if (FolderId == value) return;

                base.FolderId = value;
                this.NotifyOfPropertyChange("SecurityKey");
            }
        }

        /// <summary>
        /// Starts as null, and no constructor creates a default, so readers must allow for a
        /// missing value.
        /// </summary>
        private SwingDeviations _swingdeviations;

        [DatabaseField]
        [RefMapIgnore]
        public SwingDeviations SwingDeviations
        {
            get { return _swingdeviations; }
            set
            {
                if (Equals(_swingdeviations, value)) return;

                _swingdeviations = value;

                NotifyOfPropertyChange("SwingDeviations");
            }
        }
    }

}
