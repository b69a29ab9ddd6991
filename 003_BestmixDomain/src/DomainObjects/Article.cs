/*
 * Article is a domain object identified by its code and secured by its folder; it adds a single
 * stored multi-language extended description.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	public sealed class Article : DomainObjectWithCodeDescFolder
	{
        #region fields

        MultiLanguageText mExtendedDescription;

        #endregion

        #region constructors

        public Article()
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
        [RefMapIgnore]
        public MultiLanguageText ExtendedDescription
        {
            get
            {
                return mExtendedDescription;
            }
            set
            {
                // Assigning the same value returns early, so no change notification is raised.
                if (mExtendedDescription == value)
                    return;

                mExtendedDescription = value;
                NotifyOfPropertyChange("ExtendedDescription");
            }
        }

        #endregion
    }
}
