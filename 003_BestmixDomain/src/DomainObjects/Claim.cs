/*
 * Claim is a domain object keyed by its code and secured by its folder. It stores a multi-language
 * fixed text. FolderId is overridden only to attach field attributes, while the value itself stays
 * in the base class.
 */
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	public class Claim : DomainObjectWithCodeDescFolder
	{
        #region fields

        MultiLanguageText mFixedText;

        #endregion

        #region constructors

        public Claim()
        {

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
            // Passes straight through to the base property; this override exists only to carry the
            // attributes above.
            get { return base.FolderId; }
            set { base.FolderId = value; }
        }

        [DatabaseField]
        [RefMapIgnore]
        [AlwaysAvailableField]
        public MultiLanguageText FixedText
        {
            get
            {
                return mFixedText;
            }
            set
            {
                // Assigning the same value skips the notification.
                if (mFixedText == value)
                    return;

                mFixedText = value;
                NotifyOfPropertyChange("FixedText");
            }
        }

        #endregion
    }
}
