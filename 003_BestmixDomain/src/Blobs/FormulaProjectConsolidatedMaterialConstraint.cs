/*
 * Models one consolidated material constraint of a formula project, identified by material id,
 * material type name, site and optional dimension, and carrying minimum and maximum limits plus
 * consumption and cost figures with visual counterparts. Setters skip unchanged values and then
 * raise change notifications, including for derived members such as DomainKey, Material, Site and
 * Dimension that are recomputed from the stored ids on every read. Use always reads true, and the
 * limit members LowerLimit, UpperLimit, LimitTypeId and DomainType always read null, so their
 * setters store nothing and only raise notifications.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

    public class FormulaProjectConsolidatedMaterialConstraint : BlobValue, IHasUseMinMaxLowerUpperLimit, IHasSite, IHasDimension, IHasRestrictionSensitivity, IHasConsumption, IHasVisualMinMax, IHasMaterialTypedId
    {
        /// <summary>
        /// Field names the value-setting functions receive for the use flag and the limits.
        /// </summary>
        public const string PropertyUse = nameof(Use);
        public const string PropertyVisualMinimum = nameof(VisualMinimum);
        public const string PropertyVisualMaximum = nameof(VisualMaximum);

        private int id;
        private string materialTypeName;
        private int siteId;
        private int? dimensionId;
        private double? minimum;
        private double? visualMinimum;
        private double? maximum;
        private double? visualMaximum;
        private double? consumption;
        private double? visualConsumption;
        private double? visualPreviousSolutionConsumption;
        private double? costUnit;
        private double? costFrom;
        private double? costTill;
        private double? visualCostUnit;
        private double? visualCostFrom;
        private double? visualCostTill;

        /// <summary>
        /// The dimension joins the key only when present: material 5 of type name X at site 2 keys
        /// on (5, X, 2), and with dimension 7 on (5, X, 2, 7).
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => DimensionId is null
            ? CreateDomainKey(Id, MaterialTypeName, SiteId)
            : CreateDomainKey(Id, MaterialTypeName, SiteId, DimensionId);

        /// <summary>
        /// Used for deserialization; all fields keep their defaults, Id 0 and a null type name,
        /// until set.
        /// </summary>
        [JsonConstructor]
        public FormulaProjectConsolidatedMaterialConstraint()
        {}
        
        /// <summary>
        /// Takes the type name before the id, the reverse of SetMaterial; the collection's Find
        /// calls this to build a probe key.
        /// </summary>
        public FormulaProjectConsolidatedMaterialConstraint(string materialTypeName, int id, int siteId, int? dimensionId)
        {
            SetMaterial(id, materialTypeName);
            SiteId = siteId;
            DimensionId = dimensionId;
        }

        /// <summary>
        /// Each setter raises its own notifications, so when both values change DomainKey,
        /// MaterialTypedId and Material are notified twice.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }
        
        [DomainKeyField(1), ProtectedField, DatabaseField, JsonProperty("Id")]
        public int Id
        {
            get => id;
            set
            {
                if (id == value)
                    return;
                id = value;
                
                // MaterialTypedId and Material are computed from Id, so their listeners must hear
                // of the change; MaterialType depends only on the name and is not notified here.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange();
            }
        }

        [DomainKeyField(2), ProtectedField, DatabaseField, FieldToken("Field_MaterialType"), RequiredField, JsonProperty("MTN")]
        public string MaterialTypeName
        {
            get => materialTypeName;
            set
            {
                if (string.Equals(materialTypeName, value))
                    return;
                materialTypeName = value;

                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);
        
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

        [DomainKeyField(3), ProtectedField, DatabaseField, FieldToken("Field_Site"), RequiredField, JsonProperty("SI")]
        public int SiteId
        {
            get => siteId;
            set
            {
                if (siteId == value)
                    return;
                siteId = value;

                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore, FieldToken("Field_Site")]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        [DomainKeyField(4), ProtectedField, DatabaseField, FieldToken("Field_Dimension"), JsonProperty("Dim")]
        public int? DimensionId
        {
            get => dimensionId;
            set
            {
                if (dimensionId == value)
                    return;
                dimensionId = value;

                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Dimension");
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore, FieldToken("Field_Dimension")]
        public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

        /// <summary>
        ///     This property may not be reset
        /// </summary>
        public bool Use
        {
            // The getter is fixed at true and the setter keeps nothing: assigning true returns
            // early, while assigning false raises notifications for HasValue and Use although Use
            // still reads true.
            get => true;
            set
            {
                if (Use == value)
                    return;

                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange();
            }
        }
        
        /// <summary>
        ///     It is allowed to have no minimum or maximum value
        /// </summary>
        [JsonProperty("Min"), DatabaseField, FieldToken("Field_Min")]
        public double? Minimum
        {
            get => minimum;
            set
            {
                if (minimum == value)
                    return;
                minimum = value;

                // RootMinimum mirrors Minimum and HasValue tests it, so both are notified along
                // with Minimum.
                NotifyOfPropertyChange("RootMinimum");
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Kept apart from Minimum: it carries no database or JSON attribute and changing it
        /// notifies nothing else.
        /// </summary>
        public double? VisualMinimum
        {
            get => visualMinimum;
            set
            {
                if (visualMinimum == value)
                    return;
                visualMinimum = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("Max"), DatabaseField, FieldToken("Field_Max")]
        public double? Maximum
        {
            get => maximum;
            set
            {
                if (maximum == value)
                    return;
                maximum = value;

                // RootMaximum and HasValue depend on Maximum, so they are notified as with
                // Minimum.
                NotifyOfPropertyChange("RootMaximum");
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange();
            }
        }

        public double? VisualMaximum
        {
            get => visualMaximum;
            set
            {
                if (visualMaximum == value)
                    return;
                visualMaximum = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// For storing in overview, not saved
        /// </summary>
        [JsonIgnore]
        public double? RootMinimum
        {
            // Reads Minimum; the setter discards the value and only notifies when it differs from
            // the current Minimum, so Minimum cannot be changed through this property.
            get => Minimum;
            set
            {
                if (RootMinimum == value) return;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// For storing in overview, not saved
        /// </summary>
        [JsonIgnore]
        public double? RootMaximum
        {
            // Reads Maximum and, like RootMinimum, discards assignments, notifying only when the
            // given value differs from Maximum.
            get => Maximum;
            set
            {
                if (RootMaximum == value) return;
                NotifyOfPropertyChange();
            }
        }
        
        [JsonIgnore]
        public bool HasValue => !Use || Minimum.HasValue || Maximum.HasValue;


        /// <summary>
        /// Consumption and the cost and visual values below are plain notifying values with no
        /// database attribute and no dependents.
        /// </summary>
        public double? Consumption
        {
            get => consumption;
            set
            {
                if (consumption == value)
                    return;
                consumption = value;

                NotifyOfPropertyChange();
            }
        }

        public double? VisualConsumption
        {
            get => visualConsumption;
            set
            {
                if (visualConsumption == value)
                    return;
                visualConsumption = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Changing this value notifies only its own listeners; no other member reads it.
        /// </summary>
        public double? VisualPreviousSolutionConsumption
        {
            get => visualPreviousSolutionConsumption;
            set
            {
                if (visualPreviousSolutionConsumption == value)
                    return;
                visualPreviousSolutionConsumption = value;
                NotifyOfPropertyChange();
            }
        }
        
        /// <summary>
        /// Cost values, like the consumption values above them, raise a notification only for
        /// themselves.
        /// </summary>
        public double? CostUnit
        {
            get => costUnit;
            set
            {
                if (costUnit == value)
                    return;
                costUnit = value;
                NotifyOfPropertyChange();
            }
        }
        
        public double? CostFrom
        {
            get => costFrom;
            set
            {
                if (costFrom == value)
                    return;
                costFrom = value;
                NotifyOfPropertyChange();
            }
        }
        
        public double? CostTill
        {
            get => costTill;
            set
            {
                if (costTill == value)
                    return;
                costTill = value;
                NotifyOfPropertyChange();
            }
        }

        public double? VisualCostUnit
        {
            get => visualCostUnit;
            set
            {
                if (visualCostUnit == value)
                    return;
                visualCostUnit = value;

                NotifyOfPropertyChange();
            }
        }

        public double? VisualCostFrom
        {
            get => visualCostFrom;
            set
            {
                if (visualCostFrom == value)
                    return;
                visualCostFrom = value;

                NotifyOfPropertyChange();
            }
        }

        public double? VisualCostTill
        {
            get => visualCostTill;
            set
            {
                if (visualCostTill == value)
                    return;
                visualCostTill = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Always null, so a consumer reading the domain type through the interface gets none here.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => null;

        [JsonIgnore]
        public double? LowerLimit
        {
            // Always null, so assigning null returns early while any other value raises a
            // notification and is then dropped.
            get => null;
            set
            {
                if (LowerLimit == value)
                    return;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? UpperLimit
        {
            // Same as LowerLimit: nothing is stored, and only a non-null assignment raises a
            // notification.
            get => null;
            set
            {
                if (UpperLimit == value)
                    return;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public int? LimitTypeId => null;
    }
