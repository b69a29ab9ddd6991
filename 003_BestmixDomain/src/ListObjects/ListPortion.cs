/*
 * A list entry for a portion, keyed by its code and secured by the folder it belongs to. It holds
 * an optional unit id, and resolves the unit and that unit's type name from the id each time they
 * are read.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public class ListPortion : ListObjectWithCodeDescFolder<Portion>
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private int? _unitId;
        public int? UnitId
        {
            get { return _unitId; }
            set
            {
                // An assignment of the same value returns here and raises no notifications.
                if (_unitId == value)
                    return;

                _unitId = value;
                // Unit and UnitTypeName are both computed from UnitId, so they must be announced
                // along with it, or bound views keep the old unit.
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(UnitTypeName));
                NotifyOfPropertyChange(nameof(UnitId));
            }
        }


        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        [JsonIgnore]
        public string UnitTypeName => Unit?.UnitType.Name;
    }
}
