/*
 * A coded, foldered measure that refers to a unit by id and exposes the unit lookup for display;
 * it is identified by its code and secured by its folder.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public class Measure : DomainObjectWithCodeDescFolder, IHasUnit
    {
        #region Properties

        /// <summary>
        /// Identity is the code alone, so two measures with the same code share a DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(FolderId);

        private int unitId;

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [AlwaysAvailableField]
        public int UnitId
        {
            get => unitId;
            set
            {
                if (unitId == value)
                {
                    return;
                }

                unitId = value;
                // Unit is looked up from UnitId, so it is notified whenever the id changes.
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(UnitId));
            }
        }

        /// <summary>
        /// 単位マスタ情報
        /// </summary>
        [OverviewField(10, nameof(DescriptionOrNoDescription))]
        [JsonIgnore] // 低速化対策.
        public ListUnit Unit => GetListObject<ListUnit>(UnitId);

        #endregion
    }
}
