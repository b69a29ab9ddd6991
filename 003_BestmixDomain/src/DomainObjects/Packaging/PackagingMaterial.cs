/*
 * Defines a packaging material entity that points at a template, an optional status, a weight unit
 * and an optional measure by integer id, and exposes each of those as a resolved list object
 * fetched through the base GetListObject call. Each setter returns early when the value is
 * unchanged. Otherwise it raises change notifications for the id and for each property computed
 * from it, so listeners see both move together. The security key mixes folder and template id,
 * while the domain key comes from the code alone. Parameter values and packaging property values
 * are held in collections created by the constructor.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Packaging;
using Norrorel.Framework.DomainObjects.System;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects.Packaging
{
    /// <summary>
    /// Only ids are kept in fields, and no resolved list object is cached here, so reading
    /// PackagingMaterialTemplate, Status, WeightUnit or Measure calls GetListObject again each
    /// time.
    /// </summary>
    public class PackagingMaterial : DomainObjectWithCodeDescFolder, IHasTemplate, IHasParametersFromTemplate,
        IHasDomainKey, IHasParameterValues, IHasCustomerCheck
    {
        private int _templateId;
        private int? _statusId;
        private double? _weight;
        private double? _visualWeight;
        private int _weightUnitId;
        private ParameterValueCollection _parameterValues;
        private PackagingPropertyValueCollection _packagingPropertyValues;
        private int? _measureId;

        public PackagingMaterial()
        {
            // Both collections start empty rather than null, so a new material can take values
            // straight away; the setters still accept null if it is assigned later.
            ParameterValues = new ParameterValueCollection();
            PackagingPropertyValues = new PackagingPropertyValueCollection();
        }

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // TemplateId is part of this key, which is why the TemplateId setter also
                // announces a SecurityKey change.
                return OverwritableObject.CreateSecurityKey(FolderId, TemplateId);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // Only Code feeds the domain key, so two materials with the same code produce the
                // same key whatever their folder or template.
                return OverwritableObject.CreateDomainKey(Code);
            }
        }

        [ProtectedField, RequiredField, DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_Template")]
        public int TemplateId
        {
            get
            {
                return this._templateId;
            }
            set
            {
                // Returning early on an unchanged id suppresses all three notifications, so
                // reassigning the same template triggers no refresh.
                if (this._templateId == value)
                    return;
                this._templateId = value;
                // SecurityKey and PackagingMaterialTemplate are both computed from TemplateId, so
                // they are announced as changed alongside it.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(PackagingMaterialTemplate));
                NotifyOfPropertyChange(nameof(TemplateId));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [OverviewField(13, new[] { "DescriptionOrNoDescription" })]
        [FieldToken("Field_Template")]
        public ListPackagingMaterialTemplate PackagingMaterialTemplate
        {
            get
            {
                // Looked up from the current TemplateId on every read, so it follows the id
                // without needing its own field.
                return base.GetListObject<ListPackagingMaterialTemplate>(TemplateId, true);
            }
        }

        [DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_Status")]
        public int? StatusId
        {
            get
            {
                return this._statusId;
            }
            set
            {
                if (this._statusId == value)
                    return;
                this._statusId = value;
                // Status and HasStatus are both computed from StatusId, so each is announced along
                // with the id.
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(HasStatus));
                NotifyOfPropertyChange(nameof(StatusId));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [FieldToken("Field_Status")]
        public ListStatus Status
        {
            get
            {
                return base.GetListObject<ListStatus>(StatusId, true);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasStatus
        {
            get
            {
                // Both a null StatusId and an explicit 0 mean no status, so only a set non-zero
                // id gives true.
                return StatusId.HasValue && StatusId.Value != 0;
            }
        }

        [DatabaseField, RequiredField, AlwaysAvailableField]
        public double? Weight
        {
            get
            {
                return this._weight;
            }
            set
            {
                // With nullable doubles two nulls compare equal and skip the notification, but NaN
                // never equals itself, so assigning NaN again always notifies.
                if (this._weight == value)
                    return;
                this._weight = value;
                NotifyOfPropertyChange(nameof(Weight));
            }
        }

        /// <summary>
        /// Unlike Weight, this property carries no database, required or availability attributes,
        /// and its setter announces only its own name.
        /// </summary>
        public double? VisualWeight
        {
            get
            {
                return this._visualWeight;
            }
            set
            {
                if (this._visualWeight == value)
                    return;
                this._visualWeight = value;
                NotifyOfPropertyChange(nameof(VisualWeight));
            }
        }

        [RequiredField, DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_WeightUnit")]
        public int WeightUnitId
        {
            get
            {
                return this._weightUnitId;
            }
            set
            {
                if (this._weightUnitId == value)
                    return;
                this._weightUnitId = value;
                // WeightUnit is resolved from this id, so it is announced together with
                // WeightUnitId.
                NotifyOfPropertyChange(nameof(WeightUnit));
                NotifyOfPropertyChange(nameof(WeightUnitId));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [FieldToken("Field_WeightUnit")]
        public ListUnit WeightUnit
        {
            get
            {
                return base.GetListObject<ListUnit>(WeightUnitId, true);
            }
        }

        [FieldToken("UiLabel_ParameterValues")]
        [DatabaseField, RefMapId(RefMappingIdentifier.EntityParameters)]
        public ParameterValueCollection ParameterValues
        {
            get
            {
                return this._parameterValues;
            }
            set
            {
                // The static Equals is true for the same reference or two nulls and otherwise
                // defers to the collection's own Equals, so an equal replacement is dropped and
                // the old instance kept.
                if (Equals(this._parameterValues, value))
                    return;
                this._parameterValues = value;
                NotifyOfPropertyChange(nameof(ParameterValues));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool ShowParameterUnitField
        {
            get
            {
                // Fixed at true for every material; no field backs it.
                return true;
            }
        }

        [DatabaseField, RefMapId(RefMappingIdentifier.PackagingPropertyValues)]
        public PackagingPropertyValueCollection PackagingPropertyValues
        {
            get
            {
                return this._packagingPropertyValues;
            }
            set
            {
                if (Equals(this._packagingPropertyValues, value))
                    return;
                this._packagingPropertyValues = value;
                NotifyOfPropertyChange(nameof(PackagingPropertyValues));
            }
        }

        [DatabaseField]
        public int? MeasureId
        {
            get
            {
                return this._measureId;
            }
            set
            {
                if (this._measureId == value)
                    return;
                this._measureId = value;
                // Measure reads MeasureId, so it is announced with the id; a null MeasureId is
                // passed straight to the lookup, as StatusId is.
                NotifyOfPropertyChange(nameof(Measure));
                NotifyOfPropertyChange(nameof(MeasureId));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ListMeasure Measure
        {
            get
            {
                return base.GetListObject<ListMeasure>(MeasureId, true);
            }
        }

        public NorrorelTypedId GetTemplateTypedId()
        {
            // Pairs the template domain type with the TemplateId current at the call, so a later
            // template change needs a fresh call.
            return NorrorelTypedId.Create(BestmixDomainType.PackagingMaterialTemplate, TemplateId);
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasCustomer
        {
            get
            {
                // Always false: a packaging material never reports a customer, whatever its data.
                return false;
            }
        }
    }
}
