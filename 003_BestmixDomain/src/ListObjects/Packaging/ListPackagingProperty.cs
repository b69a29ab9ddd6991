/*
 * Represents a packaging property in list form, keyed by code, secured by folder, and linked to
 * its unit of measure.
 */
namespace Bestmix.Domain.ListObjects.Packaging
{
    using Norrorel.Framework.Core;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects.Packaging;
    using Newtonsoft.Json;

    public class ListPackagingProperty : ListObjectWithCodeDescFolder<PackagingProperty>, IHasUnit
    {
        private int unitId;
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(this.FolderId);

        public int UnitId { get => this.unitId;
            set
            {
                // Changing the unit id also announces the resolved Unit, which is looked up from
                // the current id on every read.
                if (this.unitId != value)
                {
                    this.unitId = value;
                    this.NotifyOfPropertyChange(nameof (Unit));
                    this.NotifyOfPropertyChange(nameof (UnitId));
                }
            }
        }
        [JsonIgnore]
        public ListUnit Unit => this.GetListObject<ListUnit>(this.UnitId);
    }
}
