/*
 * CoefficientSet is a domain object keyed by its code and secured by its folder. It holds one
 * stored collection of coefficient values, created empty in the constructor. Replacing it with a
 * different collection raises a change notification.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	public sealed class CoefficientSet : DomainObjectWithCodeDescFolder
	{
        #region fields

        CoefficientValueCollection mCoefficientValues;

        #endregion

        #region constructors

        public CoefficientSet()
        {
            // Assigned through the property, so a new set starts with an empty collection.
            CoefficientValues = new CoefficientValueCollection();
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
        [RefMapId(62)]
        public CoefficientValueCollection CoefficientValues
        {
            get { return mCoefficientValues; }
            set
            {
                // Assigning the collection already held returns early without notifying.
                if (Equals(mCoefficientValues, value))
                    return;

                mCoefficientValues = value;
                NotifyOfPropertyChange("CoefficientValues");
            }
        }

        #endregion
    }
}
