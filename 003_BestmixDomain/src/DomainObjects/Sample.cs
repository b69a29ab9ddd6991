/*
 * Models a sample: a coded, foldered record tied to a customer, with an optional advisor,
 * ingredient and lab, an analysis collection, lab dates, a status, and reference-nutrient and
 * density values. Every setter returns early when the value is unchanged. Otherwise it stores the
 * field and raises change notifications for the property and for the derived properties that read
 * it. Lookup properties resolve their ids through GetListObject on each read, and enum-like
 * properties store a name string that is resolved by GetByName. The permission version is derived
 * from CustomerId alone.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class Sample : DomainObjectWithCodeDescFolder, IHasAnalysisAndCanChangeBase, IHasReferenceNutrient, IHasDensity, IDependsOnWorkingDataSet, IHasCustomer, Norrorel.Framework.DomainObjectInterfaces.IHasPermissionVersion
    {
        private int? _advisorId;
        private int _customerId;
        private int? _ingredientId;
        /// <summary>
        /// Seeded with an empty collection by the constructor, so a new sample starts with a
        /// non-null Analysis.
        /// </summary>
        private AnalysisValueCollection _analysisValue;
        /// <summary>
        /// Holds the name of a BestmixAnalysisBase rather than the object; AnalysisBase turns it
        /// back into an object on each read.
        /// </summary>
        private string _analysisBase;
        private double? _dryMatterValue;
        private int? _labId;
        private string _labReference;
        private DateTime? _samplingDate;
        private string _remark;
        /// <summary>
        /// Holds the status name; Status resolves it on each read.
        /// </summary>
        private string _status;
        private DateTime? _reportDate;
        private DateTime? _labArrivalDate;
        private DateTime? _lastImportDate;
        private int? _referenceNutrientId;
        private double? _referenceNutrientValue;
        private double? _visualReferenceNutrientValue;
        private double? _density;
        private double? _visualDensity;
        private string _customerIdentifier;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, CustomerId);

        /// <summary>
        /// Fixed values that satisfy the analysis and reference-nutrient interfaces: a sample is
        /// always per base, with no analysis base value and no reference nutrient base.
        /// </summary>
        [JsonIgnore]
        public bool PerBaseForAnalysisUnit => true;

        [JsonIgnore]
        public double? AnalysisBaseValue => null;

        [JsonIgnore]
        public double? ReferenceNutrientBase => null;

        [DomainKeyField(1)]
        [RequiredField]
        [MaxLength(50)]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Code")]
        public override string Code
        {
            get => base.Code;
            set
            {
                // The comparison ignores case, so an edit from "ab" to "AB" returns here: the old
                // casing is kept and nothing is raised.
                if(string.Equals(Code, value, StringComparison.OrdinalIgnoreCase))
                    return;

                base.Code = value;
                NotifyOfPropertyChange("DomainKey");
            }
        }

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Advisor")]
        public int? AdvisorId
        {
            get => _advisorId;
            set
            {
                if( _advisorId == value )
                    return;

                _advisorId = value;
                // Advisor is computed from AdvisorId, so it is notified as well so that bound
                // lookups refresh.
                NotifyOfPropertyChange("Advisor");
                NotifyOfPropertyChange("AdvisorId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Advisor")]
        [OverviewField(12.0, "Code")]
        public ListUser Advisor => GetListObject<ListUser>(AdvisorId);

        /// <summary>
        /// A CustomerId of -1 maps to the General permission version (see
        /// CustomerPermissionVersionName), which matches the -1 and "General" pair in the
        /// attributes.
        /// </summary>
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Customer")]
        [ExcludeForPermissionVersion("General")]
        [AuthorizeValueForVersionExclude(-1, "General")]
        public int CustomerId
        {
            get => _customerId;
            set
            {
                if(_customerId == value)
                    return;

                _customerId = value;
                // One customer change invalidates the security key, the customer lookup and the
                // three permission-version properties that are computed from CustomerId.
                NotifyOfPropertyChange("SecurityKey");
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("CustomerPermissionVersionName");
                NotifyOfPropertyChange("CustomerPermissionVersion");
                NotifyOfPropertyChange("PermissionVersionName");
                NotifyOfPropertyChange("CustomerId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Customer")]
        [LookupEditField(10.0, "DescriptionOrNoDescription")]
        [OverviewField(11.0, "DescriptionOrNoDescription")]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Ingredient")]
        public int? IngredientId
        {
            get => _ingredientId;
            set
            {
                if(_ingredientId == value)
                    return;

                _ingredientId = value;
                NotifyOfPropertyChange("Ingredient");
                NotifyOfPropertyChange("IngredientId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_TemplateIngredient")]
        [OverviewField(10.0, "DescriptionOrNoDescription")]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId, true);

        [DatabaseField]
        [RefMapId(7)]
        public AnalysisValueCollection Analysis
        {
            get => _analysisValue;
            set
            {
                // The static object.Equals uses reference equality unless AnalysisValueCollection
                // overrides Equals, so assigning a new collection instance normally counts as a
                // change.
                if (Equals(_analysisValue, value))
                    return;

                _analysisValue = value;
                NotifyOfPropertyChange("Analysis");
            }
        }

        [ProtectedField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_AnalysisBase")]
        [EnumNameField(nameof(AnalysisBase))]
        public string AnalysisBaseName
        {
            get => _analysisBase;
            set
            {
                // Case-insensitive like the other string setters: replacing "dry" with "DRY" keeps
                // the stored casing and raises nothing.
                if (string.Equals(_analysisBase, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _analysisBase = value;
                NotifyOfPropertyChange("AnalysisBase");
                NotifyOfPropertyChange("AnalysisBaseName");
            }
        }

        public void SetAnalysisBase(BestmixAnalysisBase analysisBase)
        {
            // Stores only the name; a null argument clears AnalysisBaseName to null.
            AnalysisBaseName = analysisBase?.Name;
        }

        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.GetByName(AnalysisBaseName);

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_ValueOnDryMatter")]
        public double? DryMatterValue
        {
            get => _dryMatterValue;
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a number as unequal,
                // so a change from null to 0.0 is still raised.
                if(Nullable.Equals(_dryMatterValue, value))
                    return;

                _dryMatterValue = value;
                NotifyOfPropertyChange("DryMatterValue");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Lab")]
        public int? LabId
        {
            get => _labId;
            set
            {
                if(_labId == value)
                    return;

                _labId = value;
                // LabDescription reads through Lab, so both derived properties are notified along
                // with LabId.
                NotifyOfPropertyChange("Lab");
                NotifyOfPropertyChange("LabDescription");
                NotifyOfPropertyChange("LabId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Lab")]
        public ListLab Lab => GetListObject<ListLab>(LabId, true);

        [JsonIgnore]
        [FieldToken("Field_Lab")]
        [OverviewField(13.0)]
        public string LabDescription => Lab?.DescriptionOrNoDescription;

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_LabReference")]
        [OverviewField(14.0)]
        public string LabReference
        {
            get => _labReference;
            set
            {
                // A change that only alters casing, such as "r12" to "R12", is ignored.
                if (string.Equals(_labReference, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _labReference = value;
                NotifyOfPropertyChange("LabReference");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_SamplingDate")]
        [OverviewField(15.0)]
        [DateTimeDisplay(false)]
        public DateTime? SamplingDate
        {
            get => _samplingDate;
            set
            {
                // Nullable DateTime equality compares ticks and ignores Kind, so a value that
                // differs only in Kind is treated as unchanged.
                if(_samplingDate == value)
                    return;

                _samplingDate = value;
                NotifyOfPropertyChange("SamplingDate");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Memo")]
        public string Remark
        {
            get => _remark;
            set
            {
                // Case-insensitive, so an edit to the remark that only changes capitalisation is
                // not stored.
                if (string.Equals(_remark, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _remark = value;
                NotifyOfPropertyChange("Remark");
            }
        }

        public NorrorelWorkingDatasetKey[] GetWorkingDataSetKeys()
        {
            // The sample depends on the unit-system working dataset only; a new single-element
            // array is built on each call.
            return new NorrorelWorkingDatasetKey[] { BestmixWorkingDatasetKey.UnitSystemId };
        }

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_SampleStatus")]
        [EnumNameField("Status")]
        public string StatusName
        {
            get => _status;
            set
            {
                // Same case-insensitive guard as AnalysisBaseName; Status follows the stored name.
                if (string.Equals(_status, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _status = value;
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("StatusName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_SampleStatus")]
        [OverviewField(16.0)]
        public BestmixSampleStatus Status => BestmixSampleStatus.GetByName(StatusName);

        [DatabaseField]
        [AlwaysAvailableField]
        public DateTime? ReportDate
        {
            get => _reportDate;
            set
            {
                // The report, lab arrival and last import dates share the same guard, so each is
                // raised only on a real change of ticks.
                if (_reportDate == value)
                    return;

                _reportDate = value;
                NotifyOfPropertyChange("ReportDate");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        public DateTime? LabArrivalDate
        {
            get => _labArrivalDate;
            set
            {
                if (_labArrivalDate == value)
                    return;

                _labArrivalDate = value;
                NotifyOfPropertyChange("LabArrivalDate");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        public DateTime? LastImportDate
        {
            get => _lastImportDate;
            set
            {
                if (_lastImportDate == value)
                    return;

                _lastImportDate = value;
                NotifyOfPropertyChange("LastImportDate");
            }
        }

        /// <summary>
        /// The reference nutrient of ReferenceNutrientId (IHasReferenceNutrient), looked up on read.
        /// </summary>
        [JsonIgnore]
        public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

        /// <summary>
        /// Marked JsonIgnore and lacks DatabaseField, so this value is neither serialized nor
        /// flagged for storage like the other ids.
        /// </summary>
        [JsonIgnore]
        public int? ReferenceNutrientId
        {
            get => _referenceNutrientId;
            set
            {
                if(_referenceNutrientId == value) 
                    return;

                _referenceNutrientId = value;
                NotifyOfPropertyChange("ReferenceNutrientId");
            }
        }

        /// <summary>
        /// Same null-aware guard as DryMatterValue; also excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceNutrientValue
        {
            get => _referenceNutrientValue;
            set
            {
                if (Nullable.Equals(_referenceNutrientValue, value))
                    return;

                _referenceNutrientValue = value;
                NotifyOfPropertyChange("ReferenceNutrientValue");
            }
        }

        /// <summary>
        /// Kept as a separate value from ReferenceNutrientValue with its own notification; excluded
        /// from JSON.
        /// </summary>
        [JsonIgnore]
        public double? VisualReferenceNutrientValue
        {
            get => _visualReferenceNutrientValue;
            set
            {
                if (Nullable.Equals(_visualReferenceNutrientValue, value))
                    return;

                _visualReferenceNutrientValue = value;
                NotifyOfPropertyChange("VisualReferenceNutrientValue");
            }
        }

        /// <summary>
        /// Carries no field attributes, unlike the persisted properties above.
        /// </summary>
        public double? Density
        {
            get => _density;
            set
            {
                if (Nullable.Equals(_density, value))
                    return;

                _density = value;
                NotifyOfPropertyChange("Density");
            }
        }

        /// <summary>
        /// A separate value from Density with its own notification.
        /// </summary>
        public double? VisualDensity
        {
            get => _visualDensity;
            set
            {
                if (Nullable.Equals(_visualDensity, value))
                    return;

                _visualDensity = value;
                NotifyOfPropertyChange("VisualDensity");
            }
        }

        [DatabaseField]
        public string CustomerIdentifier
        {
            get => _customerIdentifier;
            set
            {
                // Case-insensitive guard, so a case-only change to the identifier is dropped.
                if (string.Equals(_customerIdentifier, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _customerIdentifier = value;
                NotifyOfPropertyChange("CustomerIdentifier");
            }
        }

        [JsonIgnore]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        [AlwaysAvailableField]
        public string CustomerPermissionVersionName
        {
            get
            {
                // The nested conditional gives three cases: CustomerId 0 gives null, -1 gives
                // General.Name, and any other id (for example 42) gives Customer.Name.
                return CustomerId != 0 ? CustomerId != -1 ? HasCustomerPermissionVersion.Customer.Name : HasCustomerPermissionVersion.General.Name : null;
            }
        }

        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion?.Name;

        public Sample()
        {
            // Assigned through the setter, so the Analysis notification fires once during
            // construction.
            Analysis = new AnalysisValueCollection();
        }
    }
}
