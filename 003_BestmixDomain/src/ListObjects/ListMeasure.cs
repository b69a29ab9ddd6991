/*
 * A list entry for a Measure that adds a unit reference to the inherited code, description and
 * folder. The domain key is built from Code and the security key from FolderId. Unit and
 * UnitTypeName are resolved from UnitId each time they are read.
 */
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using Norrorel.Framework;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.ListObjects
{
    public class ListMeasure : ListObjectWithCodeDescFolder<Measure>
    {
        int unitId;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        public int UnitId
        {
            get => unitId;
            set
            {
                // Assigning the same id does nothing. Otherwise Unit and UnitTypeName are notified
                // before UnitId, because both are computed from it.
                if (unitId == value) return;
                unitId = value;
                NotifyOfPropertyChange(() => Unit);
                NotifyOfPropertyChange(() => UnitTypeName);
                NotifyOfPropertyChange(() => UnitId);
            }
        }

        [JsonIgnore]
        public ListUnit Unit
        {
            get { return GetListObject<ListUnit>(UnitId); }
        }

        [JsonIgnore]
        public virtual string DescriptionOrCode
        {
            get
            {
                return (string.IsNullOrEmpty(DescriptionText)) ? Code : DescriptionText;
            }
        }

        [JsonIgnore]
        public string UnitTypeName => Unit?.UnitType.Name;
    }
}
