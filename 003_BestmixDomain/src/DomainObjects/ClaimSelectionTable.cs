/*
 * ClaimSelectionTable is a domain object keyed by its code and secured by its folder, and it owns
 * a stored collection of claim selection values through the IHasClaimSelections contract. FolderId
 * is overridden only to attach field attributes. The value collection is created empty in the
 * constructor, so a new table starts with a collection to add to. Assigning a different collection
 * raises a change notification, while assigning the one already held does nothing.
 */
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	public class ClaimSelectionTable : DomainObjectWithCodeDescFolder, IHasClaimSelections
    {
        #region fields

        ClaimSelectionValueCollection mClaimSelectionValues;

        #endregion

        #region constructors

        public ClaimSelectionTable()
        {
            // Created through the setter, so a new table holds an empty collection rather than
            // null.
            ClaimSelectionValues = new ClaimSelectionValueCollection();
        }

        #endregion

        #region properties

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

        [DatabaseField]
        [FieldToken("Field_Folder")]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [ProtectedField]
        [AlwaysAvailableField]
        [Browsable(false)]
        public override int FolderId
        {
            // Passes straight through to the base property; this override only adds the attributes
            // above.
            get { return base.FolderId; }
            set { base.FolderId = value; }
        }

        [DatabaseField]
        [RefMapId(199)]
        public ClaimSelectionValueCollection ClaimSelectionValues
        {
            get { return mClaimSelectionValues; }
            set
            {
                // Reassigning the same collection returns early without a notification.
                if (Equals(mClaimSelectionValues, value))
                    return;

                mClaimSelectionValues = value;
                NotifyOfPropertyChange("ClaimSelectionValues");
            }
        }


        #endregion
    }
}
