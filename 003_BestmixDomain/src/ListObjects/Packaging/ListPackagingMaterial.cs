/*
 * Represents a packaging material in list form, keyed by its code alone and secured by folder and
 * material template. The ids for template, status, weight unit and measure resolve related items
 * on each read, and each setter announces the resolved item along with the id. A few members
 * describe the material for generic material handling: its type name from the typed id and a fixed
 * answer that it has no historical price.
 */
namespace Bestmix.Domain.ListObjects.Packaging
{
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects.Packaging;
    using Newtonsoft.Json;

    public class ListPackagingMaterial : ListObjectWithCodeDescFolder<PackagingMaterial>, IMaterial, IHasStatus
    {
        /// <summary>
        /// The template id is required and, with the folder, defines who can access the material.
        /// </summary>
        private int templateId;
        private int? statusId;
        private double? weight;
        private int weightUnitId;
        private int? measureId;
        private int? sequence;
        private bool ignoreStatusPermissions;
        
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(this.FolderId, this.TemplateId);

        public int TemplateId { get => this.templateId;
            set
            {
                // A template change alters the security scope, so SecurityKey is announced first.
                if (this.templateId != value)
                {
                    this.templateId = value;
                    this.NotifyOfPropertyChange(nameof (SecurityKey));
                    this.NotifyOfPropertyChange(nameof (PackagingMaterialTemplate));
                    this.NotifyOfPropertyChange(nameof (TemplateId));
                }
            }
        }
        [JsonIgnore]
        public ListPackagingMaterialTemplate PackagingMaterialTemplate => this.GetListObject<ListPackagingMaterialTemplate>(this.TemplateId);
        public int? StatusId { get => this.statusId;
            set
            {
                // Status is optional; a null id is passed on to the status lookup.
                if (this.statusId != value)
                {
                    this.statusId = value;
                    this.NotifyOfPropertyChange(nameof(Status));
                    this.NotifyOfPropertyChange(nameof(StatusId));
                }
            }
        }
        [JsonIgnore]
        public ListStatus Status => this.GetListObject<ListStatus>(this.StatusId);
        /// <summary>
        /// The weight has no derived properties and is announced alone; its unit is held separately
        /// in WeightUnitId.
        /// </summary>
        public double? Weight { get => this.weight;
            set
            {
                if (this.weight != value)
                {
                    this.weight = value;
                    this.NotifyOfPropertyChange(nameof (Weight));
                }
            }
        }
        public int WeightUnitId { get => this.weightUnitId;
            set
            {
                if (this.weightUnitId != value)
                {
                    this.weightUnitId = value;
                    this.NotifyOfPropertyChange(nameof (WeightUnit));
                    this.NotifyOfPropertyChange(nameof (WeightUnitId));
                }
            }
        }
        [JsonIgnore]
        public ListUnit WeightUnit => this.GetListObject<ListUnit>(this.WeightUnitId);
        public int? MeasureId { get => this.measureId;
            set
            {
                if (this.measureId != value)
                {
                    this.measureId = value;
                    this.NotifyOfPropertyChange(nameof (Measure));
                    this.NotifyOfPropertyChange(nameof (MeasureId));
                }
            }
        }
        [JsonIgnore]
        public ListMeasure Measure => this.GetListObject<ListMeasure>(this.MeasureId);
        [JsonIgnore]
        public int? Sequence { get => this.sequence;
            set
            {
                if (this.sequence != value)
                {
                    this.sequence = value;
                    this.NotifyOfPropertyChange(nameof (Sequence));
                }
            }
        }
        [JsonIgnore]
        public string MaterialTypeName => this.GetTypedId().DomainTypeName;
        [JsonIgnore]
        public bool HasHistoricalPrice => false;
        public bool IgnoreStatusPermissions { get => this.ignoreStatusPermissions; 
            set
            {
                // Plain flag stored only on change and announced by itself.
                if (this.ignoreStatusPermissions != value)
                {
                    this.ignoreStatusPermissions = value;
                    this.NotifyOfPropertyChange(nameof (IgnoreStatusPermissions));
                }
            }
        }
    }
}
