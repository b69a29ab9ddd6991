/*
 * ClaimSet is a domain object keyed by its code and secured by its folder, and it stores one
 * collection of claim values per selected animal type. The collection is created empty in the
 * constructor, and replacing it with a different one raises a change notification.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	public class ClaimSet : DomainObjectWithCodeDescFolder
	{
        #region fields

        ClaimPerSelectedAnimalTypeValueCollection mClaimPerSelectedAnimalTypeValues;

        #endregion

        #region constructors

        public ClaimSet()
        {
            // Set through the property, so a new claim set never starts with a null collection.
            ClaimPerSelectedAnimalTypeValues = new ClaimPerSelectedAnimalTypeValueCollection();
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
        [RefMapId(204)]
        public ClaimPerSelectedAnimalTypeValueCollection ClaimPerSelectedAnimalTypeValues
        {
            get { return mClaimPerSelectedAnimalTypeValues; }
            set
            {
                // Assigning the collection already held returns early without notifying.
                if (Equals(mClaimPerSelectedAnimalTypeValues, value))
                    return;

                mClaimPerSelectedAnimalTypeValues = value;
                NotifyOfPropertyChange("ClaimPerSelectedAnimalTypeValues");
            }
        }


        #endregion
    }
}
