/*
 * Holds one allergen's data inside a blob: whether it is present, its status, cross-contamination,
 * and several concentration and percentage figures, all keyed by AllergenId. Enum-like values are
 * stored only as name strings and turned back into enum objects on every read through
 * NorrorelEnum.GetByName, so the string is the real state and the typed property just wraps it.
 * Each setter returns early when the value is equal; otherwise it calls NotifyOfPropertyChange for
 * itself and for every computed property that reads it. Security, permissions and descriptions are
 * not stored here; they are read through the Allergen list object looked up by AllergenId, so
 * changing the id notifies all of them.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.AllergenControl;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Meets ISecurityItem and ICanBeBlockedBySecurity by handing every security member on to
    /// Allergen instead of keeping its own security state.
    /// </summary>
    public class AllergenValue : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
    {
        /// <summary>
        /// Backing fields for the stored properties, for the Display* values, and for the
        /// ...FromEquation flags; every computed property below reads these fields or the looked-up
        /// Allergen.
        /// </summary>
        private int _allergenId;
        private string _presentName;
        private string _statusName;
        private string _calculatedStatusNameFromEquation;
        private double? _percentage;
        private double? _displayPercentage;
        private double? _particulatePercentage;
        private double? _displayParticulatePercentage;
        private double? _value;
        private bool? _valueFromEquation;
        private double? _displayConcentrationValue;
        private string _crossContaminationName;
        private double? _maxCcValue;
        private bool? _maxCcValueFromEquation;
        private double? _displayMaxCcValue;
        private double? _particulateValue;
        private double? _displayParticulateValue;
        private double? _particulateValueInGram;
        private double? _displayParticulateValueInGram;
        private string _declarationStatusName;
        private AllergenControlAllergenValue _allergenControlAllergenValue;

        /// <summary>
        /// Domain key field 1, written to JSON as "Id"; DomainKey is built from this id alone, so
        /// two values with the same AllergenId share a key.
        /// </summary>
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public int AllergenId
        {
            get { return _allergenId; }
            set
            {
                // Assigning the id it already has returns here, so no notification is raised.
                if (_allergenId == value)
                    return;
                _allergenId = value;

                // Every name below is computed from the Allergen looked up by this id; leaving one
                // out would leave listeners holding the previous allergen's value for it.
                NotifyOfPropertyChange("Allergen");
                NotifyOfPropertyChange("IsConcentrationValueReadOnly");
                NotifyOfPropertyChange("IsCcValueReadOnly");
                NotifyOfPropertyChange("BlockedBySecurity");
                NotifyOfPropertyChange("Permission");
                NotifyOfPropertyChange("HasReadPermission");
                NotifyOfPropertyChange("HasUpdatePermission");
                NotifyOfPropertyChange("HasDeletePermission");
                NotifyOfPropertyChange("AllergenCode");
                NotifyOfPropertyChange("AllergenDescription");
                NotifyOfPropertyChange("AllergenExtendedDescription");
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("AllergenId");
            }
        }


        /// <summary>
        /// The lookup runs through GetListObject on every read and nothing is cached here, so the
        /// result always follows the current AllergenId.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Allergen", ReportPropertyAttribute.ShowReportProperty.LookUp)]
        public ListAllergen Allergen => GetListObject<ListAllergen>(AllergenId, true);

        /// <summary>
        /// The key depends only on AllergenId, which is why the AllergenId setter notifies
        /// DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(AllergenId);

        /// <summary>
        /// Stored name of the AllergenPresent value under JSON key "P"; Present has no field of its
        /// own and converts this name on each read.
        /// </summary>
        [JsonProperty("P")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public string PresentName
        {
            get
            {
                return _presentName;
            }
            set
            {
                // The static string.Equals compares ordinally and counts two nulls as equal, so
                // assigning null over null does nothing.
                if (string.Equals(_presentName, value))
                    return;
                _presentName = value;

                NotifyOfPropertyChange("Present");
                NotifyOfPropertyChange("IsPresent");
                NotifyOfPropertyChange("IsNotPresent");
                NotifyOfPropertyChange("IsConcentrationValueReadOnly");
                NotifyOfPropertyChange("IsAbsent");
                NotifyOfPropertyChange("IsUnknown");
                NotifyOfPropertyChange("PresentIsNotUnknown");
                NotifyOfPropertyChange("PresentName");
            }
        }

        /// <summary>
        /// Typed view over PresentName; assigning null stores a null name through value?.Name.
        /// </summary>
        [JsonIgnore]
        public AllergenPresent Present
        {
            get { return NorrorelEnum.GetByName<AllergenPresent>(PresentName); }
            set
            {
                // Compares against the currently resolved enum, not the raw name, so assigning the
                // value already in effect returns before anything is written.
                if (Equals(Present, value))
                    return;
                PresentName = value?.Name;

                NotifyOfPropertyChange("IsPresent");
                NotifyOfPropertyChange("IsNotPresent");
                NotifyOfPropertyChange("IsConcentrationValueReadOnly");
                NotifyOfPropertyChange("IsAbsent");
                NotifyOfPropertyChange("IsUnknown");
                NotifyOfPropertyChange("PresentIsNotUnknown");
                NotifyOfPropertyChange("Present");
            }
        }

        /// <summary>
        /// Stored status name under JSON key "S"; StatusName and CalculatedStatusNameFromEquation
        /// together feed the two DisplayCalculatedStatus properties.
        /// </summary>
        [JsonProperty("S")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public string StatusName
        {
            get
            {
                return _statusName;
            }
            set
            {
                if (string.Equals(_statusName, value))
                    return;
                _statusName = value;

                // The display properties fall back to this name when no equation result is stored,
                // so they must be refreshed as well.
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("DisplayCalculatedStatus");
                NotifyOfPropertyChange("HasStatus");
                NotifyOfPropertyChange("DisplayCalculatedStatusName");
                NotifyOfPropertyChange("StatusName");
            }
        }

        [JsonIgnore]
        public BestmixAllergenStatus Status
        {
            // Converted from StatusName on every read; HasStatus relies on this returning null
            // when no status is stored.
            get { return NorrorelEnum.GetByName<BestmixAllergenStatus>(StatusName); }
            set
            {
                if (Equals(Status, value))
                    return;
                StatusName = value?.Name;

                NotifyOfPropertyChange("DisplayCalculatedStatus");
                NotifyOfPropertyChange("HasStatus");
                NotifyOfPropertyChange("Status");
            }
        }

        /// <summary>
        /// Status worked out by an equation, JSON key "CSE"; whenever it is not null it overrides
        /// StatusName in both display properties.
        /// </summary>
        [JsonProperty("CSE")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public string CalculatedStatusNameFromEquation
        {
            get
            {
                return _calculatedStatusNameFromEquation;
            }
            set
            {
                if (string.Equals(_calculatedStatusNameFromEquation, value))
                    return;
                _calculatedStatusNameFromEquation = value;

                // Both DisplayCalculatedStatus and DisplayCalculatedStatusName read this name
                // first, so they change whenever it does.
                NotifyOfPropertyChange("CalculatedStatusFromEquation");
                NotifyOfPropertyChange("DisplayCalculatedStatus");
                NotifyOfPropertyChange("DisplayCalculatedStatusName");
                NotifyOfPropertyChange("CalculatedStatusNameFromEquation");
            }
        }

        [JsonIgnore]
        public BestmixAllergenStatus CalculatedStatusFromEquation
        {
            // Converted from CalculatedStatusNameFromEquation; when it resolves to null,
            // DisplayCalculatedStatus uses Status instead.
            get { return NorrorelEnum.GetByName<BestmixAllergenStatus>(CalculatedStatusNameFromEquation); }
            set
            {
                if (Equals(CalculatedStatusFromEquation, value))
                    return;
                CalculatedStatusNameFromEquation = value?.Name;

                NotifyOfPropertyChange("DisplayCalculatedStatus");
                NotifyOfPropertyChange("CalculatedStatusFromEquation");
            }
        }

        /// <summary>
        /// First Calculated from equation value. Otherwise from status field.
        /// </summary>
        [JsonIgnore]
        public string DisplayCalculatedStatusName => CalculatedStatusNameFromEquation ?? StatusName;

        /// <summary>
        /// First Calculated from equation value. Otherwise from status field.
        /// </summary>
        [JsonIgnore]
        public BestmixAllergenStatus DisplayCalculatedStatus => CalculatedStatusFromEquation ?? Status;

        /// <summary>
        /// Stored under JSON key "Prc"; no other property in this class reads it, so it notifies
        /// only itself.
        /// </summary>
        [JsonProperty("Prc")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public double? Percentage
        {
            get
            {
                return _percentage;
            }
            set
            {
                // object.Equals on the boxed nullable counts null and null as equal and, through
                // Double.Equals, NaN and NaN as equal, so repeating either assignment raises
                // nothing.
                if (Equals(_percentage, value))
                    return;
                _percentage = value;

                NotifyOfPropertyChange("Percentage");
            }
        }

        /// <summary>
        /// Separate from Percentage: nothing in this class copies one into the other, so each must
        /// be set on its own.
        /// </summary>
        public double? DisplayPercentage
        {
            get
            {
                return _displayPercentage;
            }
            set
            {
                if (Equals(_displayPercentage, value))
                    return;
                _displayPercentage = value;

                NotifyOfPropertyChange("DisplayPercentage");
            }
        }

        /// <summary>
        /// Stored under JSON key "PPrc"; it is separate from ParticulateValue and does not feed
        /// TotalCcValue.
        /// </summary>
        [JsonProperty("PPrc")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public double? ParticulatePercentage
        {
            get
            {
                return _particulatePercentage;
            }
            set
            {
                if (Equals(_particulatePercentage, value))
                    return;
                _particulatePercentage = value;

                NotifyOfPropertyChange("ParticulatePercentage");
            }
        }

        /// <summary>
        /// Not set from ParticulatePercentage anywhere in this class.
        /// </summary>
        public double? DisplayParticulatePercentage
        {
            get
            {
                return _displayParticulatePercentage;
            }
            set
            {
                if (Equals(_displayParticulatePercentage, value))
                    return;
                _displayParticulatePercentage = value;

                NotifyOfPropertyChange("DisplayParticulatePercentage");
            }
        }

        /// <summary>
        /// data can be changed by user
        /// </summary>
        [JsonProperty("V")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public double? Value
        {
            // Stored concentration under JSON key "V"; changing it does not touch
            // ValueFromEquation.
            get
            {
                return _value;
            }
            set
            {
                if (Equals(_value, value))
                    return;
                _value = value;

                NotifyOfPropertyChange("Value");
            }
        }

        /// <summary>
        /// Nullable flag that sits beside Value; this setter never changes Value, so keeping the
        /// two consistent is left to the caller.
        /// </summary>
        public bool? ValueFromEquation
        {
            get
            {
                return _valueFromEquation;
            }
            set
            {
                if (Equals(_valueFromEquation, value))
                    return;
                _valueFromEquation = value;

                NotifyOfPropertyChange("ValueFromEquation");
            }
        }

        /// <summary>
        /// Separate from Value and not computed from it here.
        /// </summary>
        public double? DisplayConcentrationValue
        {
            get
            {
                return _displayConcentrationValue;
            }
            set
            {
                if (Equals(_displayConcentrationValue, value))
                    return;
                _displayConcentrationValue = value;

                NotifyOfPropertyChange("DisplayConcentrationValue");
            }
        }

        /// <summary>
        /// Stored under JSON key "CCN" and read by CrossContamination, IsCrossContamination,
        /// CrossContaminationIsNotUnknown and IsCcValueReadOnly, so all of them are notified.
        /// </summary>
        [JsonProperty("CCN")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public string CrossContaminationName
        {
            get
            {
                return _crossContaminationName;
            }
            set
            {
                if (string.Equals(_crossContaminationName, value))
                    return;
                _crossContaminationName = value;

                NotifyOfPropertyChange("CrossContamination");
                NotifyOfPropertyChange("IsCrossContamination");
                NotifyOfPropertyChange("CrossContaminationIsNotUnknown");
                NotifyOfPropertyChange("IsCcValueReadOnly");
                NotifyOfPropertyChange("CrossContaminationName");
            }
        }
        [JsonIgnore]
        public AllergenCrossContamination CrossContamination
        {
            // Converted from CrossContaminationName on every read; assigning null clears the
            // stored name.
            get { return NorrorelEnum.GetByName<AllergenCrossContamination>(CrossContaminationName); }
            set
            {
                if (Equals(CrossContamination, value))
                    return;
                CrossContaminationName = value?.Name;

                NotifyOfPropertyChange("IsCrossContamination");
                NotifyOfPropertyChange("CrossContaminationIsNotUnknown");
                NotifyOfPropertyChange("IsCcValueReadOnly");
                NotifyOfPropertyChange("CrossContamination");
            }
        }

        /// <summary>
        /// Stored under JSON key "MCcV"; it is one of the two addends of TotalCcValue, so that
        /// total is notified too.
        /// </summary>
        [JsonProperty("MCcV")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public double? MaxCcValue
        {
            get
            {
                return _maxCcValue;
            }
            set
            {
                if (Equals(_maxCcValue, value))
                    return;
                _maxCcValue = value;

                NotifyOfPropertyChange("TotalCcValue");
                NotifyOfPropertyChange("MaxCcValue");
            }
        }

        /// <summary>
        /// Stored apart from MaxCcValue; this setter changes neither MaxCcValue nor TotalCcValue.
        /// </summary>
        public bool? MaxCcValueFromEquation
        {
            get
            {
                return _maxCcValueFromEquation;
            }
            set
            {
                if (Equals(_maxCcValueFromEquation, value))
                    return;
                _maxCcValueFromEquation = value;

                NotifyOfPropertyChange("MaxCcValueFromEquation");
            }
        }

        /// <summary>
        /// data can be changed by user
        /// </summary>
        public double? DisplayMaxCcValue
        {
            // One of the two addends of DisplayTotalCcValue, which is why that total is notified.
            get
            {
                return _displayMaxCcValue;
            }
            set
            {
                if (Equals(_displayMaxCcValue, value))
                    return;
                _displayMaxCcValue = value;

                NotifyOfPropertyChange("DisplayTotalCcValue");
                NotifyOfPropertyChange("DisplayMaxCcValue");
            }
        }

        /// <summary>
        /// Stored under JSON key "PV"; it is the second addend of TotalCcValue.
        /// </summary>
        [JsonProperty("PV")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public double? ParticulateValue
        {
            get
            {
                return _particulateValue;
            }
            set
            {
                if (Equals(_particulateValue, value))
                    return;
                _particulateValue = value;

                NotifyOfPropertyChange("TotalCcValue");
                NotifyOfPropertyChange("ParticulateValue");
            }
        }

        /// <summary>
        /// data can be changed by user
        /// </summary>
        public double? DisplayParticulateValue
        {
            // The second addend of DisplayTotalCcValue.
            get
            {
                return _displayParticulateValue;
            }
            set
            {
                if (Equals(_displayParticulateValue, value))
                    return;
                _displayParticulateValue = value;

                NotifyOfPropertyChange("DisplayTotalCcValue");
                NotifyOfPropertyChange("DisplayParticulateValue");
            }
        }

        /// <summary>
        /// Keep for reference, what was displayed when assigned and not equation calculated
        /// </summary>
        [JsonProperty("PVG")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public double? ParticulateValueInGram
        {
            // Stored under JSON key "PVG"; unlike ParticulateValue it feeds no total and notifies
            // only itself.
            get
            {
                return _particulateValueInGram;
            }
            set
            {
                if (Equals(_particulateValueInGram, value))
                    return;
                _particulateValueInGram = value;

                NotifyOfPropertyChange("ParticulateValueInGram");
            }
        }

        /// <summary>
        /// data can be changed by user
        /// </summary>
        public double? DisplayParticulateValueInGram
        {
            // Separate from ParticulateValueInGram; this class never copies one into the other.
            get
            {
                return _displayParticulateValueInGram;
            }
            set
            {
                if (Equals(_displayParticulateValueInGram, value))
                    return;
                _displayParticulateValueInGram = value;

                NotifyOfPropertyChange("DisplayParticulateValueInGram");
            }
        }

        /// <summary>
        /// Returns null only when both parts are null; if just one is missing it counts as zero.
        /// For example, MaxCcValue 2 with ParticulateValue null gives 2, 2 with 0.5 gives 2.5, and
        /// null with null gives null.
        /// </summary>
        [JsonIgnore]
        public double? TotalCcValue
        {
            get
            {
                if (!MaxCcValue.HasValue && !ParticulateValue.HasValue)
                    return null;

                // ReSharper disable PossibleInvalidOperationException
                return MaxCcValue.GetValueOrDefault() + ParticulateValue.GetValueOrDefault();
                // ReSharper restore PossibleInvalidOperationException
            }
        }

        /// <summary>
        /// Same rule as TotalCcValue, applied to the display values: DisplayMaxCcValue 1 with
        /// DisplayParticulateValue null gives 1, and both null gives null.
        /// </summary>
        [JsonIgnore]
        public double? DisplayTotalCcValue
        {
            get
            {
                if (!DisplayMaxCcValue.HasValue && !DisplayParticulateValue.HasValue)
                    return null;

                // ReSharper disable PossibleInvalidOperationException
                return DisplayMaxCcValue.GetValueOrDefault() + DisplayParticulateValue.GetValueOrDefault();
                // ReSharper restore PossibleInvalidOperationException
            }
        }

        [JsonIgnore]
        public bool IsPresent => Present == AllergenPresent.Yes;

        /// <summary>
        /// True for every state other than Yes, Unknown included, so it is wider than IsAbsent.
        /// </summary>
        [JsonIgnore]
        public bool IsNotPresent => !IsPresent;

        [JsonIgnore]
        public bool IsAbsent => Present == AllergenPresent.No;

        [JsonIgnore]
        public bool IsUnknown => Present == AllergenPresent.Unknown;

        /// <summary>
        /// Also true when Present is No or is unset, so it is not the same as IsPresent.
        /// </summary>
        [JsonIgnore]
        public bool PresentIsNotUnknown => Present != AllergenPresent.Unknown;

        [JsonIgnore]
        public bool IsCrossContamination => CrossContamination == AllergenCrossContamination.Yes;

        [JsonIgnore]
        public bool CrossContaminationIsNotUnknown => CrossContamination != AllergenCrossContamination.Unknown;

        /// <summary>
        /// The concentration is editable only when the allergen has ManageValue set and Present is
        /// Yes; if either fails it is read-only, so both the AllergenId and the presence setters
        /// notify it.
        /// </summary>
        [JsonIgnore]
        public bool IsConcentrationValueReadOnly => !Allergen.ManageValue || IsNotPresent;

        /// <summary>
        /// Cross-contamination values are editable only when ManageValue is set and
        /// CrossContamination is Yes; Unknown and No both make them read-only.
        /// </summary>
        [JsonIgnore]
        public bool IsCcValueReadOnly => !Allergen.ManageValue || CrossContamination != AllergenCrossContamination.Yes;

        /// <summary>
        /// Looks only at the stored StatusName; an equation-calculated status on its own does not
        /// make this true.
        /// </summary>
        [JsonIgnore]
        public bool HasStatus => Status != null;

        /// <summary>
        /// Read from the allergen list object, so it changes with AllergenId and not with anything
        /// stored here.
        /// </summary>
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get
            {
                return Allergen.BlockedBySecurity;
            }
            set
            {
                // Assigning the current value does nothing; any other value throws, because this
                // value is owned by Allergen and cannot be set through this object.
                if (BlockedBySecurity == value)
                    return;
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Passed through from Allergen; like BlockedBySecurity, it accepts only its current value
        /// and throws NotSupportedException on any other.
        /// </summary>
        [JsonIgnore]
        public EntityPermission Permission
        {
            get
            {
                return Allergen.Permission;
            }
            set
            {
                if (Permission == value)
                    return;
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The three permission flags are read from Allergen, and the AllergenId setter notifies
        /// them.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission => Allergen.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => Allergen.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => Allergen.HasDeletePermission;

        /// <summary>
        /// Stored under JSON key "DS", apart from StatusName and the equation status; neither
        /// display status property reads it.
        /// </summary>
        [JsonProperty("DS")]
        [Norrorel.Framework.Attributes.DatabaseField()]
        public string DeclarationStatusName
        {
            get
            {
                return _declarationStatusName;
            }
            set
            {
                if (string.Equals(_declarationStatusName, value))
                    return;
                _declarationStatusName = value;

                NotifyOfPropertyChange("DeclarationStatus");
                NotifyOfPropertyChange("DeclarationStatusName");
            }
        }

        [JsonIgnore]
        public BestmixAllergenStatus DeclarationStatus
        {
            // Converted from DeclarationStatusName on every read; assigning null clears the stored
            // name.
            get { return NorrorelEnum.GetByName<BestmixAllergenStatus>(DeclarationStatusName); }
            set
            {
                if (Equals(DeclarationStatus, value))
                    return;
                DeclarationStatusName = value?.Name;

                NotifyOfPropertyChange("DeclarationStatus");
            }
        }

        /// <summary>
        /// The null-conditional reads return null when the Allergen lookup gives null, and the same
        /// holds for the two description properties below.
        /// </summary>
        [JsonIgnore]
        public string AllergenCode => Allergen?.Code;

        [JsonIgnore]
        public IMultiLanguageTextRead AllergenDescription => Allergen?.Description;

        [JsonIgnore]
        public IMultiLanguageTextRead AllergenExtendedDescription => Allergen?.ExtendedDescription;

        /// <summary>
        /// Has no JsonProperty or DatabaseField attribute, and no other property depends on it.
        /// </summary>
        public AllergenControlAllergenValue AllergenControlAllergenValue
        {
            get => _allergenControlAllergenValue;
            set
            {
                // Equality is checked with the object's own Equals, so a different instance that
                // compares as equal is not stored and raises no notification.
                if (Equals(_allergenControlAllergenValue, value))
                    return;
                _allergenControlAllergenValue = value;

                NotifyOfPropertyChange("AllergenControlAllergenValue");
            }
        }
    }
}
