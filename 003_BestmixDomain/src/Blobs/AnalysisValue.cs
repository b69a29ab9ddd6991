/*
 * Holds one nutrient's analysis values as an observable blob. It stores a persisted value, plain
 * and display values for several bases, and reference, previous-solution and supply variants of
 * them. The rarer variants live in two private holders. Supply is allocated only when a non-null
 * value first arrives. InnerAnalysisValues is read and replaced through InnerClassHelper.
 * SupplyFromEquation, PersistedValue, SupplyValueAbsolute and CalculatedValue share
 * _persistedValue and the supply holder's CalculatedValue, and the equation flag decides which of
 * those two holds the visible value. Setters return early on an unchanged value and otherwise
 * raise notifications for themselves and for derived members, all routed through a
 * NotificationHelper that BeginUpdate and EndUpdate can bracket.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs {
    /// <summary>
    /// Implements ISecurityItem and ICanBeBlockedBySecurity only by forwarding to the Nutrient list
    /// object, so the value has no security state of its own. Its own state is the nutrient id, the
    /// persisted and calculated values, the per-basis values and display objects, and the two
    /// holders declared below.
    /// </summary>
    public class AnalysisValue : BlobValue, ISecurityItem, ICanBeBlockedBySecurity {
        public AnalysisValue() {
        }

        /// <summary>
        /// The only domain key field, so DomainKey and every nutrient-derived member depend on it;
        /// JSON writes it as "NutId". The other attributes mark it as protected, stored and
        /// required for the framework that reads them.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [RequiredField]
        [FieldToken("Field_Nutrient")]
        [JsonProperty("NutId")]
        public int NutrientId {
            get => _nutrientId;
            set {
                if (_nutrientId == value)
                    return;

                _nutrientId = value;

                // A new id changes the key, so DomainKey is announced first. Each name that
                // follows is computed from NutrientId, either through the Nutrient lookup or
                // through NutrientDisplayFormatter, and bound views and reports must re-read it.
                NotifyOfPropertyChange("DomainKey");

                NotifyOfPropertyChange("Nutrient");
                NotifyOfPropertyChange("NutrientCode");
                NotifyOfPropertyChange("NutrientDescription");
                NotifyOfPropertyChange("NutrientExtendedDescription");
                NotifyOfPropertyChange("AnalysisMethodId");
                NotifyOfPropertyChange("AnalysisMethod");
                NotifyOfPropertyChange("AnalysisMethodDescription");

                // These members forward to Nutrient, so switching to another nutrient can change
                // the access rights reported for this value.
                NotifyOfPropertyChange("BlockedBySecurity");
                NotifyOfPropertyChange("Permission");
                NotifyOfPropertyChange("HasReadPermission");
                NotifyOfPropertyChange("HasUpdatePermission");
                NotifyOfPropertyChange("HasDeletePermission");

                // NutrientDisplayFormatter passes NutrientId to GetFormatter, and UnitDescription
                // and the formatted report strings read from that formatter, so they all change
                // with the id.
                NotifyOfPropertyChange("NutrientDisplayFormatter");
                NotifyOfPropertyChange("UnitDescription");

                NotifyOfPropertyChange("ReportValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportValueOptionFormatted");
                NotifyOfPropertyChange("ReportValueOnProductFormatted");
                NotifyOfPropertyChange("ReportValueIngoingOnProductFormatted");

                NotifyOfPropertyChange("NutrientId");
            }
        }

        /// <summary>
        /// Computed from NutrientId alone through the base class's CreateDomainKey on every read.
        /// That is why it is kept out of JSON and announced by the NutrientId setter instead of
        /// having its own field.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(NutrientId);

        /// <summary>
        /// Looked up through GetListObject with the current NutrientId on every read rather than
        /// held in a field, so it always follows the id. Shown in reports under the name Nutrient.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Nutrient", ReportPropertyAttribute.ShowReportProperty.Both)]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);

        #region Supply

        /// <summary>
        /// Sparse holder for supply data: the current supply per basis, its reference and
        /// previous-solution copies, their display objects, the equation flag and the pre-equation
        /// value. It is allocated only by CreateSupplyDataWhenNeeded, so an instance without supply
        /// data keeps _supplyData null, and the supply getters below read through ?. and return
        /// null.
        /// </summary>
        private class Supply {
            /// <summary>
            /// Seeded from _persistedValue when the holder is created. It then keeps the value that
            /// PersistedValue had outside equation mode, which SupplyValueAbsolute puts back when
            /// an equation supply is cleared.
            /// </summary>
            public double? CalculatedValue { get; set; }

            /// <summary>
            /// Backing flag for SupplyFromEquation. A false flag and a missing holder both read as
            /// null through the outer property.
            /// </summary>
            public bool SupplyFromEquation { get; set; }

            public AnalysisDisplayValue DisplaySupplyValueOnProduct { get; set; }

            public double? SupplyValueOnProduct { get; set; }

            public AnalysisDisplayValue DisplaySupplyValueAbsolute { get; set; }

            public double? SupplyValueOnDryMatter { get; set; }

            public AnalysisDisplayValue DisplaySupplyValueOnDryMatter { get; set; }

            public double? SupplyValueOnReferenceNutrient { get; set; }

            public double? SupplyValueOnVolume { get; set; }

            public AnalysisDisplayValue DisplaySupplyValueOnReferenceNutrient { get; set; }

            public AnalysisDisplayValue DisplaySupplyValueOnVolume { get; set; }

            public double? SupplyValueInConcentrate { get; set; }

            public AnalysisDisplayValue DisplaySupplyValueInConcentrate { get; set; }

            public double? ReferenceSupplyValueOnProduct { get; set; }

            public AnalysisDisplayValue ReferenceDisplaySupplyValueOnProduct { get; set; }

            public double? ReferenceSupplyValueAbsolute { get; set; }

            public AnalysisDisplayValue ReferenceDisplaySupplyValueAbsolute { get; set; }

            public double? ReferenceSupplyValueOnDryMatter { get; set; }

            public AnalysisDisplayValue ReferenceDisplaySupplyValueOnDryMatter { get; set; }

            public double? ReferenceSupplyValueOnReferenceNutrient { get; set; }

            public double? ReferenceSupplyValueOnVolume { get; set; }

            public AnalysisDisplayValue ReferenceDisplaySupplyValueOnReferenceNutrient { get; set; }

            public AnalysisDisplayValue ReferenceDisplaySupplyValueOnVolume { get; set; }

            public double? ReferenceSupplyValueInConcentrate { get; set; }

            public AnalysisDisplayValue ReferenceDisplaySupplyValueInConcentrate { get; set; }

            public double? PreviousSolutionSupplyValueOnProduct { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnProduct { get; set; }

            public double? PreviousSolutionSupplyValueAbsolute { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueAbsolute { get; set; }

            public double? PreviousSolutionSupplyValueOnDryMatter { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnDryMatter { get; set; }

            public double? PreviousSolutionSupplyValueOnReferenceNutrient { get; set; }

            public double? PreviousSolutionSupplyValueOnVolume { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnReferenceNutrient { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnVolume { get; set; }

            public double? PreviousSolutionSupplyValueInConcentrate { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueInConcentrate { get; set; }
        }

        /// <summary>
        /// Allocates the holder on first need and seeds CalculatedValue with the current persisted
        /// value, so that value survives once SupplyValueAbsolute starts overwriting
        /// _persistedValue. A second call does nothing, so every write path may call it before
        /// writing.
        /// </summary>
        private void CreateSupplyDataWhenNeeded() {
            if (_supplyData == null)
                _supplyData = new Supply {CalculatedValue = _persistedValue}
                    ;
        }

        /// <summary>
        /// Overload for nullable structs such as double? and bool?. A null write with no holder is
        /// skipped, so clearing never allocates. In every other case the holder is ensured first,
        /// because setProp dereferences _supplyData and must run after that.
        /// </summary>
        private void SetSupplyValue<T>(Action setProp, T? value) where T : struct {
            if (value == null && _supplyData == null) return;

            CreateSupplyDataWhenNeeded();
            setProp();
        }

        /// <summary>
        /// Same rule for reference types such as AnalysisDisplayValue; the method itself never
        /// creates a T. A null with an existing holder still runs setProp and stores the null.
        /// </summary>
        private void SetSupplyValue<T>(Action setProp, T value) where T : class, new() {
            if (value == null && _supplyData == null) return;

            CreateSupplyDataWhenNeeded();
            setProp();
        }

        /// <summary>
        /// Backs the ...Value number setters of the supply display properties. A null number with
        /// no display object does nothing. Otherwise a missing object is created and stored through
        /// setAnalysisDisplayValue, which runs the owning property's setter, allocates the holder
        /// and raises its notifications before the number is written.
        /// </summary>
        private void SetDisplaySupplyValue(AnalysisDisplayValue analysisDisplayValue,
            Action<AnalysisDisplayValue> setAnalysisDisplayValue, double? value) {
            if (!value.HasValue && analysisDisplayValue == null) return;

            // The assignment inside the call also updates the local, so the next statement writes
            // into the object that was just stored, not into null.
            if (analysisDisplayValue == null) setAnalysisDisplayValue(analysisDisplayValue = new AnalysisDisplayValue());

            // A null number with an existing object keeps the object and only clears its Value.
            // Example: writing 4.5 with no object creates one, stores it and sets Value to 4.5;
            // writing null afterwards leaves that object in place with Value null.
            analysisDisplayValue.Value = value;
        }

        /// <summary>
        /// Optional owner callback, run after PersistedValue and SupplyValueAbsolute change, so an
        /// owner can react without subscribing to property notifications. Not serialized.
        /// </summary>
        [JsonIgnore]
        public Action NotifyAnalysisValueChange {
            get => _notifyAnalysisValueChange;
            set {
                // Delegate equality compares the target and the method list, so assigning an
                // equivalent delegate counts as no change and raises nothing.
                if (Equals(_notifyAnalysisValueChange, value))
                    return;

                _notifyAnalysisValueChange = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Stored and serialized as "SupplyEq", but it reads only as true or null. It is true only
        /// when a holder exists with its flag set.
        /// </summary>
        [DatabaseField]
        [JsonProperty("SupplyEq")]
        public bool? SupplyFromEquation {
            get => _supplyData?.SupplyFromEquation == true ? true : (bool?) null;
            set {
                if (Equals(SupplyFromEquation, value))
                    return;

                // false is turned into null before SetSupplyValue, so switching the flag off never
                // allocates a holder. If a holder exists, the lambda still runs and
                // GetValueOrDefault stores false. Example: no holder and value false, nothing is
                // stored and the getter keeps returning null.
                SetSupplyValue(() => _supplyData.SupplyFromEquation = value.GetValueOrDefault(),
                    value == false ? null : value);
                // The flag decides what SupplyValueAbsolute returns, and SupplyValueOnProduct
                // falls back to that, so both are announced together with the flag.
                NotifyOfPropertyChange(nameof(SupplyValueAbsolute));
                NotifyOfPropertyChange(nameof(SupplyValueOnProduct));
                NotifyOfPropertyChange(nameof(SupplyFromEquation));
            }
        }

        /// <summary>
        /// The stored value of the analysis, serialized as "Val". Its field _persistedValue is
        /// shared with SupplyValueAbsolute and, when no supply holder exists, with CalculatedValue.
        /// </summary>
        [DatabaseField]
        [JsonProperty("Val")]
        public double? PersistedValue {
            get => _persistedValue;
            set {
                if (Equals(_persistedValue, value))
                    return;

                // While a holder exists outside equation mode, CalculatedValue follows every
                // write. It therefore still holds the last plain value if equation mode starts
                // later.
                if (_supplyData?.SupplyFromEquation == false) _supplyData.CalculatedValue = value;

                // In equation mode _persistedValue holds the equation supply, and a write is kept
                // out unless nothing is stored yet. Outside equation mode every write is stored.
                // Example: in equation mode with 15 stored, writing 12 leaves 15 and raises none
                // of these notifications.
                if (SupplyFromEquation != true || _persistedValue == null) {
                    _persistedValue = value;
                    NotifyOfPropertyChange(nameof(SupplyValueAbsolute));
                    NotifyOfPropertyChange(nameof(SupplyValueOnProduct));
                    NotifyOfPropertyChange(nameof(CalculatedValue));
                    NotifyOfPropertyChange();
                }

                // Runs for every changed write, including one that equation mode kept out of
                // _persistedValue.
                NotifyAnalysisValueChange?.Invoke();
            }
        }

        /// <summary>
        /// A stored value, "SupplyAbs", with its own field. It takes no part in the equation logic
        /// that SupplyValueAbsolute builds on _persistedValue.
        /// </summary>
        [DatabaseField]
        [JsonProperty("SupplyAbs")]
        public double? SupplyAbs {
            get => _supplyAbs;
            set {
                if (Equals(_supplyAbs, value))
                    return;

                _supplyAbs = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The absolute supply, visible only in equation mode: the getter returns _persistedValue
        /// when SupplyFromEquation is true and null otherwise. Writing a number turns equation mode
        /// on; writing null turns it off and puts back the pre-equation value.
        /// </summary>
        public double? SupplyValueAbsolute {
            get => SupplyFromEquation == true ? _persistedValue : null;
            set {
                // The getter is null outside equation mode, so a null write gets past this check
                // only while equation mode is on. The holder therefore exists whenever the else
                // branch below reads _supplyData.CalculatedValue.
                if (Equals(SupplyValueAbsolute, value))
                    return;

                // Goes through the SupplyFromEquation setter, which allocates the holder when
                // switching on. The new holder copies the current _persistedValue into
                // CalculatedValue, so this call must come before _persistedValue is overwritten.
                SupplyFromEquation = value.HasValue;

                // Example: with 12 persisted, writing 15 creates the holder with CalculatedValue
                // 12 and stores 15; writing null later clears the flag and restores 12. The field
                // is written directly, so PersistedValue's setter, with its mirroring into
                // CalculatedValue, does not run.
                if (SupplyFromEquation == true)
                    _persistedValue = value;
                else
                    _persistedValue = _supplyData.CalculatedValue;

                // Runs the owner callback, then announces SupplyValueOnProduct, which falls back
                // to this value.
                NotifyAnalysisValueChange?.Invoke();
                NotifyOfPropertyChange(nameof(SupplyValueOnProduct));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// First of the paired supply display properties: an AnalysisDisplayValue kept in the
        /// holder and written through SetSupplyValue, so assigning null without a holder allocates
        /// nothing. Its ...Value sibling exposes only the number and is announced with it.
        /// Serialized as "DSupplyOnProd".
        /// </summary>
        [JsonProperty("DSupplyOnProd")]
        public AnalysisDisplayValue DisplaySupplyValueOnProduct {
            get => _supplyData?.DisplaySupplyValueOnProduct;
            set {
                if (Equals(DisplaySupplyValueOnProduct, value))
                    return;

                // The null check inside SetSupplyValue sees the new object, so the holder is
                // created only for a real object.
                SetSupplyValue(() => _supplyData.DisplaySupplyValueOnProduct = value, value);
                NotifyOfPropertyChange(nameof(DisplaySupplyValueOnProductValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The number inside DisplaySupplyValueOnProduct. It is null when either the holder or the
        /// display object is missing. Kept out of JSON, since the object itself is serialized.
        /// </summary>
        [JsonIgnore]
        public double? DisplaySupplyValueOnProductValue {
            get => DisplaySupplyValueOnProduct?.Value;
            set {
                if (Equals(DisplaySupplyValueOnProductValue, value))
                    return;

                // The lambda sends a newly created display object through the object property's
                // setter, so the holder is allocated and both names are announced before the
                // number is placed in it.
                SetDisplaySupplyValue(DisplaySupplyValueOnProduct, a => DisplaySupplyValueOnProduct = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Supply on product basis, stored in the holder and serialized as "SupplyProd".
        /// </summary>
        [DatabaseField]
        [JsonProperty("SupplyProd")]
        public double? SupplyValueOnProduct {
            // Falls back to SupplyValueAbsolute when no own value is stored, so in equation mode
            // it shows the absolute supply until a separate one is set. Example: in equation mode
            // with 15 and no own value it reads 15; after storing 14 it reads 14.
            get => _supplyData?.SupplyValueOnProduct ?? SupplyValueAbsolute;
            set {
                // The comparison uses the fallback, so writing the number that SupplyValueAbsolute
                // currently shows stores nothing, and the property keeps following the absolute
                // supply.
                if (Equals(SupplyValueOnProduct, value))
                    return;

                SetSupplyValue(() => _supplyData.SupplyValueOnProduct = value, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Display object for the absolute supply. It follows the DisplaySupplyValueOnProduct
        /// pattern and is paired with DisplaySupplyValueAbsoluteValue.
        /// </summary>
        [JsonProperty("DSupplyAbs")]
        public AnalysisDisplayValue DisplaySupplyValueAbsolute {
            get => _supplyData?.DisplaySupplyValueAbsolute;
            set {
                if (Equals(DisplaySupplyValueAbsolute, value))
                    return;

                SetSupplyValue(() => _supplyData.DisplaySupplyValueAbsolute = value, value);
                NotifyOfPropertyChange(nameof(DisplaySupplyValueAbsoluteValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Number view of the absolute supply display object; a write creates the object only for a
        /// non-null number.
        /// </summary>
        [JsonIgnore]
        public double? DisplaySupplyValueAbsoluteValue {
            get => DisplaySupplyValueAbsolute?.Value;
            set {
                if (Equals(DisplaySupplyValueAbsoluteValue, value))
                    return;

                // A missing object is stored through DisplaySupplyValueAbsolute's setter, so that
                // property is announced as well as this one.
                SetDisplaySupplyValue(DisplaySupplyValueAbsolute, a => DisplaySupplyValueAbsolute = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Supply on dry matter. Unlike the product value it has no fallback, so it reads null
        /// whenever the holder or the value is missing.
        /// </summary>
        [DatabaseField]
        [JsonProperty("SupplyOnDM")]
        public double? SupplyValueOnDryMatter {
            get => _supplyData?.SupplyValueOnDryMatter;
            set {
                if (Equals(SupplyValueOnDryMatter, value))
                    return;

                SetSupplyValue(() => _supplyData.SupplyValueOnDryMatter = value, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Display object for the dry-matter supply, kept in the holder and announced together with
        /// its ...Value sibling.
        /// </summary>
        [JsonProperty("DSupplyOnDM")]
        public AnalysisDisplayValue DisplaySupplyValueOnDryMatter {
            get => _supplyData?.DisplaySupplyValueOnDryMatter;
            set {
                if (Equals(DisplaySupplyValueOnDryMatter, value))
                    return;

                SetSupplyValue(() => _supplyData.DisplaySupplyValueOnDryMatter = value, value);
                NotifyOfPropertyChange(nameof(DisplaySupplyValueOnDryMatterValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Number view of the dry-matter supply display object. Writing null to a missing object
        /// does nothing.
        /// </summary>
        [JsonIgnore]
        public double? DisplaySupplyValueOnDryMatterValue {
            get => DisplaySupplyValueOnDryMatter?.Value;
            set {
                if (Equals(DisplaySupplyValueOnDryMatterValue, value))
                    return;

                SetDisplaySupplyValue(DisplaySupplyValueOnDryMatter, a => DisplaySupplyValueOnDryMatter = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Supply on reference nutrient, a plain holder field. SetSupplyValue drops a null write
        /// when no holder exists.
        /// </summary>
        [DatabaseField]
        [JsonProperty("SupplyOnRef")]
        public double? SupplyValueOnReferenceNutrient {
            get => _supplyData?.SupplyValueOnReferenceNutrient;
            set {
                if (Equals(SupplyValueOnReferenceNutrient, value))
                    return;

                SetSupplyValue(() => _supplyData.SupplyValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Supply on volume, a plain holder field with the same null rule.
        /// </summary>
        [DatabaseField]
        [JsonProperty("SupplyOnVol")]
        public double? SupplyValueOnVolume {
            get => _supplyData?.SupplyValueOnVolume;
            set {
                if (Equals(SupplyValueOnVolume, value))
                    return;

                SetSupplyValue(() => _supplyData.SupplyValueOnVolume = value, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Display object for the reference-nutrient supply;
        /// DisplaySupplyValueOnReferenceNutrientValue is announced with it.
        /// </summary>
        [JsonProperty("DSupplyOnRef")]
        public AnalysisDisplayValue DisplaySupplyValueOnReferenceNutrient {
            get => _supplyData?.DisplaySupplyValueOnReferenceNutrient;
            set {
                if (Equals(DisplaySupplyValueOnReferenceNutrient, value))
                    return;

                SetSupplyValue(() => _supplyData.DisplaySupplyValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange(nameof(DisplaySupplyValueOnReferenceNutrientValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Display object for the volume supply; DisplaySupplyValueOnVolumeValue is announced with
        /// it.
        /// </summary>
        [JsonProperty("DSupplyOnVol")]
        public AnalysisDisplayValue DisplaySupplyValueOnVolume {
            get => _supplyData?.DisplaySupplyValueOnVolume;
            set {
                if (Equals(DisplaySupplyValueOnVolume, value))
                    return;

                SetSupplyValue(() => _supplyData.DisplaySupplyValueOnVolume = value, value);
                NotifyOfPropertyChange(nameof(DisplaySupplyValueOnVolumeValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Number view of the reference-nutrient supply display object, created through
        /// SetDisplaySupplyValue on the first non-null write.
        /// </summary>
        [JsonIgnore]
        public double? DisplaySupplyValueOnReferenceNutrientValue {
            get => DisplaySupplyValueOnReferenceNutrient?.Value;
            set {
                if (Equals(DisplaySupplyValueOnReferenceNutrientValue, value))
                    return;

                SetDisplaySupplyValue(DisplaySupplyValueOnReferenceNutrient, a => DisplaySupplyValueOnReferenceNutrient = a,
                    value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Number view of the volume supply display object, same creation rule.
        /// </summary>
        [JsonIgnore]
        public double? DisplaySupplyValueOnVolumeValue {
            get => DisplaySupplyValueOnVolume?.Value;
            set {
                if (Equals(DisplaySupplyValueOnVolumeValue, value))
                    return;

                SetDisplaySupplyValue(DisplaySupplyValueOnVolume, a => DisplaySupplyValueOnVolume = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Supply in concentrate, a plain holder field serialized as "SupplyInCon".
        /// </summary>
        [DatabaseField]
        [JsonProperty("SupplyInCon")]
        public double? SupplyValueInConcentrate {
            get => _supplyData?.SupplyValueInConcentrate;
            set {
                if (Equals(SupplyValueInConcentrate, value))
                    return;

                SetSupplyValue(() => _supplyData.SupplyValueInConcentrate = value, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Display object for the concentrate supply, paired with
        /// DisplaySupplyValueInConcentrateValue.
        /// </summary>
        [JsonProperty("DSupplyInCon")]
        public AnalysisDisplayValue DisplaySupplyValueInConcentrate {
            get => _supplyData?.DisplaySupplyValueInConcentrate;
            set {
                if (Equals(DisplaySupplyValueInConcentrate, value))
                    return;

                SetSupplyValue(() => _supplyData.DisplaySupplyValueInConcentrate = value, value);
                NotifyOfPropertyChange(nameof(DisplaySupplyValueInConcentrateValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Number view of the concentrate supply display object.
        /// </summary>
        [JsonIgnore]
        public double? DisplaySupplyValueInConcentrateValue {
            get => DisplaySupplyValueInConcentrate?.Value;
            set {
                if (Equals(DisplaySupplyValueInConcentrateValue, value))
                    return;

                SetDisplaySupplyValue(DisplaySupplyValueInConcentrate, a => DisplaySupplyValueInConcentrate = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The Reference... supply members repeat the current-supply pattern one to one, with their
        /// own holder fields and JSON names prefixed "Ref". No code in this class copies values
        /// between the current and reference sets. Unlike SupplyValueOnProduct, this one has no
        /// fallback.
        /// </summary>
        [DatabaseField]
        [JsonProperty("RefSupplyOnProd")]
        public double? ReferenceSupplyValueOnProduct {
            get => _supplyData?.ReferenceSupplyValueOnProduct;
            set {
                if (Equals(ReferenceSupplyValueOnProduct, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceSupplyValueOnProduct = value, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Reference display object on product, stored in the holder and announced with its number
        /// view.
        /// </summary>
        [JsonProperty("RefDSupplyOnProd")]
        public AnalysisDisplayValue ReferenceDisplaySupplyValueOnProduct {
            get => _supplyData?.ReferenceDisplaySupplyValueOnProduct;
            set {
                if (Equals(ReferenceDisplaySupplyValueOnProduct, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceDisplaySupplyValueOnProduct = value, value);
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueOnProductValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Number view of the reference product display object; a null write to a missing object
        /// changes nothing.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceDisplaySupplyValueOnProductValue {
            get => ReferenceDisplaySupplyValueOnProduct?.Value;
            set {
                if (Equals(ReferenceDisplaySupplyValueOnProductValue, value))
                    return;

                SetDisplaySupplyValue(ReferenceDisplaySupplyValueOnProduct,
                    a => ReferenceDisplaySupplyValueOnProduct = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Reference absolute supply. It is a plain holder field and is independent of the equation
        /// flag, unlike SupplyValueAbsolute.
        /// </summary>
        [DatabaseField]
        [JsonProperty("RefSupplyAbs")]
        public double? ReferenceSupplyValueAbsolute {
            get => _supplyData?.ReferenceSupplyValueAbsolute;
            set {
                if (Equals(ReferenceSupplyValueAbsolute, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceSupplyValueAbsolute = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDSupplyAbs")]
        public AnalysisDisplayValue ReferenceDisplaySupplyValueAbsolute {
            get => _supplyData?.ReferenceDisplaySupplyValueAbsolute;
            set {
                if (Equals(ReferenceDisplaySupplyValueAbsolute, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceDisplaySupplyValueAbsolute = value, value);
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueAbsoluteValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? ReferenceDisplaySupplyValueAbsoluteValue {
            get => ReferenceDisplaySupplyValueAbsolute?.Value;
            set {
                if (Equals(ReferenceDisplaySupplyValueAbsoluteValue, value))
                    return;

                SetDisplaySupplyValue(ReferenceDisplaySupplyValueAbsolute, a => ReferenceDisplaySupplyValueAbsolute = a,
                    value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Reference supply on dry matter, plain holder field.
        /// </summary>
        [DatabaseField]
        [JsonProperty("RefSupplyOnDM")]
        public double? ReferenceSupplyValueOnDryMatter {
            get => _supplyData?.ReferenceSupplyValueOnDryMatter;
            set {
                if (Equals(ReferenceSupplyValueOnDryMatter, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceSupplyValueOnDryMatter = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDSupplyOnDM")]
        public AnalysisDisplayValue ReferenceDisplaySupplyValueOnDryMatter {
            get => _supplyData?.ReferenceDisplaySupplyValueOnDryMatter;
            set {
                if (Equals(ReferenceDisplaySupplyValueOnDryMatter, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceDisplaySupplyValueOnDryMatter = value, value);
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueOnDryMatterValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? ReferenceDisplaySupplyValueOnDryMatterValue {
            get => ReferenceDisplaySupplyValueOnDryMatter?.Value;
            set {
                if (Equals(ReferenceDisplaySupplyValueOnDryMatterValue, value))
                    return;

                SetDisplaySupplyValue(ReferenceDisplaySupplyValueOnDryMatter,
                    a => ReferenceDisplaySupplyValueOnDryMatter = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Reference supply on reference nutrient; like each plain supply setter, it leaves the
        /// holder unallocated for null.
        /// </summary>
        [DatabaseField]
        [JsonProperty("RefSupplyOnRef")]
        public double? ReferenceSupplyValueOnReferenceNutrient {
            get => _supplyData?.ReferenceSupplyValueOnReferenceNutrient;
            set {
                if (Equals(ReferenceSupplyValueOnReferenceNutrient, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceSupplyValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("RefSupplyOnVol")]
        public double? ReferenceSupplyValueOnVolume {
            get => _supplyData?.ReferenceSupplyValueOnVolume;
            set {
                if (Equals(ReferenceSupplyValueOnVolume, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceSupplyValueOnVolume = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDSupplyOnRef")]
        public AnalysisDisplayValue ReferenceDisplaySupplyValueOnReferenceNutrient {
            get => _supplyData?.ReferenceDisplaySupplyValueOnReferenceNutrient;
            set {
                if (Equals(ReferenceDisplaySupplyValueOnReferenceNutrient, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceDisplaySupplyValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueOnReferenceNutrientValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDSupplyOnVol")]
        public AnalysisDisplayValue ReferenceDisplaySupplyValueOnVolume {
            get => _supplyData?.ReferenceDisplaySupplyValueOnVolume;
            set {
                if (Equals(ReferenceDisplaySupplyValueOnVolume, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceDisplaySupplyValueOnVolume = value, value);
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueOnVolumeValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? ReferenceDisplaySupplyValueOnReferenceNutrientValue {
            get => ReferenceDisplaySupplyValueOnReferenceNutrient?.Value;
            set {
                if (Equals(ReferenceDisplaySupplyValueOnReferenceNutrientValue, value))
                    return;

                SetDisplaySupplyValue(ReferenceDisplaySupplyValueOnReferenceNutrient,
                    a => ReferenceDisplaySupplyValueOnReferenceNutrient = a, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? ReferenceDisplaySupplyValueOnVolumeValue {
            get => ReferenceDisplaySupplyValueOnVolume?.Value;
            set {
                if (Equals(ReferenceDisplaySupplyValueOnVolumeValue, value))
                    return;

                SetDisplaySupplyValue(ReferenceDisplaySupplyValueOnVolume, a => ReferenceDisplaySupplyValueOnVolume = a,
                    value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Reference supply in concentrate, plain holder field.
        /// </summary>
        [DatabaseField]
        [JsonProperty("RefSupplyInCon")]
        public double? ReferenceSupplyValueInConcentrate {
            get => _supplyData?.ReferenceSupplyValueInConcentrate;
            set {
                if (Equals(ReferenceSupplyValueInConcentrate, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceSupplyValueInConcentrate = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDSupplyInCon")]
        public AnalysisDisplayValue ReferenceDisplaySupplyValueInConcentrate {
            get => _supplyData?.ReferenceDisplaySupplyValueInConcentrate;
            set {
                if (Equals(ReferenceDisplaySupplyValueInConcentrate, value))
                    return;

                SetSupplyValue(() => _supplyData.ReferenceDisplaySupplyValueInConcentrate = value, value);
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueInConcentrateValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? ReferenceDisplaySupplyValueInConcentrateValue {
            get => ReferenceDisplaySupplyValueInConcentrate?.Value;
            set {
                if (Equals(ReferenceDisplaySupplyValueInConcentrateValue, value))
                    return;

                SetDisplaySupplyValue(ReferenceDisplaySupplyValueInConcentrate,
                    a => ReferenceDisplaySupplyValueInConcentrate = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The PreviousSolution... supply members repeat the same pattern with JSON names prefixed
        /// "PrevSol". They share the one holder with the current and reference sets, so any
        /// non-null write here also allocates the holder and seeds its CalculatedValue.
        /// </summary>
        [DatabaseField]
        [JsonProperty("PrevSolSupplyOnProd")]
        public double? PreviousSolutionSupplyValueOnProduct {
            get => _supplyData?.PreviousSolutionSupplyValueOnProduct;
            set {
                if (Equals(PreviousSolutionSupplyValueOnProduct, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionSupplyValueOnProduct = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDSupplyOnProd")]
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnProduct {
            get => _supplyData?.PreviousSolutionDisplaySupplyValueOnProduct;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueOnProduct, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionDisplaySupplyValueOnProduct = value, value);
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueOnProductValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Number view of the previous-solution product display object.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionDisplaySupplyValueOnProductValue {
            get => PreviousSolutionDisplaySupplyValueOnProduct?.Value;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueOnProductValue, value))
                    return;

                SetDisplaySupplyValue(PreviousSolutionDisplaySupplyValueOnProduct,
                    a => PreviousSolutionDisplaySupplyValueOnProduct = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Previous-solution absolute supply, a plain holder field that the equation flag does not
        /// touch.
        /// </summary>
        [DatabaseField]
        [JsonProperty("PrevSolSupplyAbs")]
        public double? PreviousSolutionSupplyValueAbsolute {
            get => _supplyData?.PreviousSolutionSupplyValueAbsolute;
            set {
                if (Equals(PreviousSolutionSupplyValueAbsolute, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionSupplyValueAbsolute = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDSupplyAbs")]
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueAbsolute {
            get => _supplyData?.PreviousSolutionDisplaySupplyValueAbsolute;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueAbsolute, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionDisplaySupplyValueAbsolute = value, value);
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueAbsoluteValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? PreviousSolutionDisplaySupplyValueAbsoluteValue {
            get => PreviousSolutionDisplaySupplyValueAbsolute?.Value;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueAbsoluteValue, value))
                    return;

                SetDisplaySupplyValue(PreviousSolutionDisplaySupplyValueAbsolute,
                    a => PreviousSolutionDisplaySupplyValueAbsolute = a, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("PrevSolSupplyOnDM")]
        public double? PreviousSolutionSupplyValueOnDryMatter {
            get => _supplyData?.PreviousSolutionSupplyValueOnDryMatter;
            set {
                if (Equals(PreviousSolutionSupplyValueOnDryMatter, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionSupplyValueOnDryMatter = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDSupplyOnDM")]
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnDryMatter {
            get => _supplyData?.PreviousSolutionDisplaySupplyValueOnDryMatter;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueOnDryMatter, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionDisplaySupplyValueOnDryMatter = value, value);
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueOnDryMatterValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? PreviousSolutionDisplaySupplyValueOnDryMatterValue {
            get => PreviousSolutionDisplaySupplyValueOnDryMatter?.Value;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueOnDryMatterValue, value))
                    return;

                SetDisplaySupplyValue(PreviousSolutionDisplaySupplyValueOnDryMatter,
                    a => PreviousSolutionDisplaySupplyValueOnDryMatter = a, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("PrevSolSupplyOnRef")]
        public double? PreviousSolutionSupplyValueOnReferenceNutrient {
            get => _supplyData?.PreviousSolutionSupplyValueOnReferenceNutrient;
            set {
                if (Equals(PreviousSolutionSupplyValueOnReferenceNutrient, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionSupplyValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("PrevSolSupplyOnVol")]
        public double? PreviousSolutionSupplyValueOnVolume {
            get => _supplyData?.PreviousSolutionSupplyValueOnVolume;
            set {
                if (Equals(PreviousSolutionSupplyValueOnVolume, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionSupplyValueOnVolume = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDSupplyOnRef")]
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnReferenceNutrient {
            get => _supplyData?.PreviousSolutionDisplaySupplyValueOnReferenceNutrient;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueOnReferenceNutrient, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionDisplaySupplyValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueOnReferenceNutrientValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDSupplyOnVol")]
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnVolume {
            get => _supplyData?.PreviousSolutionDisplaySupplyValueOnVolume;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueOnVolume, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionDisplaySupplyValueOnVolume = value, value);
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueOnVolumeValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? PreviousSolutionDisplaySupplyValueOnReferenceNutrientValue {
            get => PreviousSolutionDisplaySupplyValueOnReferenceNutrient?.Value;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueOnReferenceNutrientValue, value))
                    return;

                SetDisplaySupplyValue(PreviousSolutionDisplaySupplyValueOnReferenceNutrient,
                    a => PreviousSolutionDisplaySupplyValueOnReferenceNutrient = a, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? PreviousSolutionDisplaySupplyValueOnVolumeValue {
            get => PreviousSolutionDisplaySupplyValueOnVolume?.Value;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueOnVolumeValue, value))
                    return;

                SetDisplaySupplyValue(PreviousSolutionDisplaySupplyValueOnVolume,
                    a => PreviousSolutionDisplaySupplyValueOnVolume = a, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Previous-solution supply in concentrate, the last plain field of the supply holder.
        /// </summary>
        [DatabaseField]
        [JsonProperty("PrevSolSupplyInCon")]
        public double? PreviousSolutionSupplyValueInConcentrate {
            get => _supplyData?.PreviousSolutionSupplyValueInConcentrate;
            set {
                if (Equals(PreviousSolutionSupplyValueInConcentrate, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionSupplyValueInConcentrate = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDSupplyInCon")]
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueInConcentrate {
            get => _supplyData?.PreviousSolutionDisplaySupplyValueInConcentrate;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueInConcentrate, value))
                    return;

                SetSupplyValue(() => _supplyData.PreviousSolutionDisplaySupplyValueInConcentrate = value, value);
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueInConcentrateValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public double? PreviousSolutionDisplaySupplyValueInConcentrateValue {
            get => PreviousSolutionDisplaySupplyValueInConcentrate?.Value;
            set {
                if (Equals(PreviousSolutionDisplaySupplyValueInConcentrateValue, value))
                    return;

                SetDisplaySupplyValue(PreviousSolutionDisplaySupplyValueInConcentrate,
                    a => PreviousSolutionDisplaySupplyValueInConcentrate = a, value);
                NotifyOfPropertyChange();
            }
        }

        #endregion

        /// <summary>
        /// Has two possible stores. Without a supply holder it is _persistedValue itself; with one
        /// it is the holder's own copy. Example: no holder and 12 persisted, it reads 12, and
        /// writing 13 changes PersistedValue as well. Once a holder exists, writes leave
        /// _persistedValue alone.
        /// </summary>
        [JsonProperty("Calc")]
        public double? CalculatedValue {
            get => _supplyData == null ? _persistedValue : _supplyData.CalculatedValue;
            set {
                if (Equals(CalculatedValue, value))
                    return;

                // The two checks are complementary, so exactly one store is written.
                if (_supplyData != null) _supplyData.CalculatedValue = value;

                if (_supplyData == null) _persistedValue = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Serialized read-only flag. No setter in this class checks it before writing.
        /// </summary>
        public bool IsReadOnly {
            get => _isReadOnly;
            set {
                if (_isReadOnly == value)
                    return;

                _isReadOnly = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// A second read-only flag, kept apart from IsReadOnly and excluded from JSON, so it is not
        /// kept across serialization.
        /// </summary>
        [JsonIgnore]
        public bool IsReadOnlyFE {
            get => _isReadOnlyFE;
            set {
                if (_isReadOnlyFE == value)
                    return;

                _isReadOnlyFE = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Not serialized, and not read by IsNutrientComingFromOverLay, which checks the overlay
        /// mode of the display objects instead.
        /// </summary>
        [JsonIgnore]
        public AnalysisOverlayMode OverlayMode {
            get => _overlayMode;
            set {
                if (_overlayMode == value)
                    return;

                _overlayMode = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool IsNutrientComingFromOverLay {
            // True when either the product or the dry-matter display object is in overlay mode;
            // other bases are ignored. The setters of those two objects announce it.
            get {
                return DisplayValueOnProduct?.OverlayMode == AnalysisOverlayMode.Overlay ||
                       DisplayValueOnDryMatter?.OverlayMode == AnalysisOverlayMode.Overlay;
            }
        }

        /// <summary>
        /// Byte-backed code that IsCalculatedValue and IsInfluencedByEnzyme also test bitwise. In
        /// bits: Yes 1 is 01, SumRatio 2 is 10, InfluencedByEnzyme 3 is 11, Absolute 4 is 100,
        /// Manually 5 is 101 and Original 6 is 110, so named values share bits. Undefined equals No
        /// and cannot be told apart from it.
        /// </summary>
        public enum eCalculated : byte {
            No = 0,
            SumRatio = 2,
            InfluencedByEnzyme = 3,
            // Names the business layer uses for these members (aliases of the members above) and its further kinds.
            Yes = 1,
            Absolute = 4,
            Manually = 5,
            Original = 6,
            Undefined = No,
        }

        /// <summary>
        /// Changing the code can flip both derived flags, so they are announced before the code
        /// itself. The flag setters write through this property, so all these notifications come
        /// from one place.
        /// </summary>
        public eCalculated Calculated {
            get => _calculated;
            set {
                if (_calculated == value)
                    return;

                _calculated = value;
                NotifyOfPropertyChange(nameof(IsCalculatedValue));
                NotifyOfPropertyChange(nameof(IsInfluencedByEnzyme));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool IsCalculatedValue {
            // Tests bit 2. Example: SumRatio 2, InfluencedByEnzyme 3 and Original 6 read true; Yes
            // 1, Absolute 4 and Manually 5 read false.
            get => (Calculated & eCalculated.SumRatio) == eCalculated.SumRatio;
            set {
                if (IsCalculatedValue == value)
                    return;

                // Sets or clears bit 2 alone. Example: from Yes 1, setting gives 3,
                // InfluencedByEnzyme, so IsInfluencedByEnzyme turns true as well; from 3, clearing
                // gives 1; from Original 6, clearing gives 4, Absolute.
                if (value)
                    Calculated |= eCalculated.SumRatio;
                else
                    Calculated &= ~eCalculated.SumRatio;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool IsInfluencedByEnzyme {
            // Needs both bits 1 and 2, so among the named members only InfluencedByEnzyme 3 reads
            // true. Example: Original 6 masked with 3 gives 2 and reads false. Setting from No 0
            // gives 3; setting from Manually 5 gives 7, which is no named member.
            get => (Calculated & eCalculated.InfluencedByEnzyme) == eCalculated.InfluencedByEnzyme;
            set {
                if (IsInfluencedByEnzyme == value)
                    return;

                // Sets or clears the InfluencedByEnzyme bit pattern through Calculated, so its
                // setter raises the dependent notifications. The pattern holds the SumRatio bit,
                // so clearing it takes away only the other bit and the value stays calculated.
                if (value)
                    Calculated |= eCalculated.InfluencedByEnzyme;
                else
                    Calculated &= ~(eCalculated.InfluencedByEnzyme & ~eCalculated.SumRatio);

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Plain per-basis values serialized under short names. Unlike the supply, reference and
        /// previous-solution values, they are not marked DatabaseField, and each setter announces
        /// only itself.
        /// </summary>
        [JsonProperty("ValOnDM")]
        public double? ValueOnDryMatter {
            get => _valueOnDryMatter;
            set {
                if (Equals(_valueOnDryMatter, value))
                    return;

                _valueOnDryMatter = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("ValOnRef")]
        public double? ValueOnReferenceNutrient {
            get => _valueOnReferenceNutrient;
            set {
                if (Equals(_valueOnReferenceNutrient, value))
                    return;

                _valueOnReferenceNutrient = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("ValOnVol")]
        public double? ValueOnVolume {
            get => _valueOnVolume;
            set {
                if (Equals(_valueOnVolume, value))
                    return;

                _valueOnVolume = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("ValOnProd")]
        public double? ValueOnProduct {
            get => _valueOnProduct;
            set {
                if (Equals(_valueOnProduct, value))
                    return;

                _valueOnProduct = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Plain absolute value, separate from both PersistedValue and the equation-driven
        /// SupplyValueAbsolute.
        /// </summary>
        [JsonProperty("ValAbs")]
        public double? ValueAbsolute {
            get => _valueAbsolute;
            set {
                if (Equals(_valueAbsolute, value))
                    return;

                _valueAbsolute = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("ValOnCon")]
        public double? ValueInConcentrate {
            get => _valueInConcentrate;
            set {
                if (Equals(_valueInConcentrate, value))
                    return;

                _valueInConcentrate = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Display object on dry matter, read through NorrorelLazy.Use with its field and a
        /// factory. Only this basis passes true to the AnalysisDisplayValue constructor.
        /// ParticipatesInHasChanges marks this one and the product, concentrate and ingoing ones.
        /// </summary>
        [ParticipatesInHasChanges]
        [JsonProperty("DisplayValOnDM")]
        public AnalysisDisplayValue DisplayValueOnDryMatter {
            get => NorrorelLazy.Use(ref _displayValueOnDryMatter, () => new AnalysisDisplayValue(true));
            set {
                if (Equals(_displayValueOnDryMatter, value))
                    return;

                _displayValueOnDryMatter = value;
                // IsNutrientComingFromOverLay, the dry-matter equation view and the dry-matter and
                // option report members all read this object, so replacing it makes them stale.
                NotifyOfPropertyChange("IsNutrientComingFromOverLay");
                NotifyOfPropertyChange("DisplayValueOnDryMatterEquation");

                NotifyOfPropertyChange("ReportValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportValueOptionFormatted");
                NotifyOfPropertyChange("ReportValueOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportValueOptionUnformatted");

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Reference-nutrient display object; only DisplayValueOnReferenceNutrientEquation depends
        /// on it here.
        /// </summary>
        [JsonProperty("DisplayValOnRef")]
        public AnalysisDisplayValue DisplayValueOnReferenceNutrient {
            get => NorrorelLazy.Use(ref _displayValueOnReferenceNutrient, () => new AnalysisDisplayValue(false));
            set {
                if (Equals(_displayValueOnReferenceNutrient, value))
                    return;

                _displayValueOnReferenceNutrient = value;
                NotifyOfPropertyChange(nameof(DisplayValueOnReferenceNutrientEquation));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Volume display object; only DisplayValueOnVolumeEquation depends on it.
        /// </summary>
        [JsonProperty("DisplayValOnVol")]
        public AnalysisDisplayValue DisplayValueOnVolume {
            get => NorrorelLazy.Use(ref _displayValueOnVolume, () => new AnalysisDisplayValue(false));
            set {
                if (Equals(_displayValueOnVolume, value))
                    return;

                _displayValueOnVolume = value;
                NotifyOfPropertyChange(nameof(DisplayValueOnVolumeEquation));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Product display object, read by IsNutrientComingFromOverLay,
        /// DisplayValueOnProductEquation, the product and option report members, and ToString.
        /// </summary>
        [ParticipatesInHasChanges]
        [JsonProperty("DisplayValOnProd")]
        public AnalysisDisplayValue DisplayValueOnProduct {
            get => NorrorelLazy.Use(ref _displayValueOnProduct, () => new AnalysisDisplayValue(false));
            set {
                if (Equals(_displayValueOnProduct, value))
                    return;

                _displayValueOnProduct = value;
                NotifyOfPropertyChange("IsNutrientComingFromOverLay");
                NotifyOfPropertyChange("DisplayValueOnProductEquation");

                NotifyOfPropertyChange("ReportValueOnProductFormatted");
                NotifyOfPropertyChange("ReportValueOptionFormatted");
                NotifyOfPropertyChange("ReportValueOnProductUnformatted");
                NotifyOfPropertyChange("ReportValueOptionUnformatted");

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Concentrate display object. No member here is computed from it, so only its own name is
        /// announced.
        /// </summary>
        [ParticipatesInHasChanges]
        [JsonProperty("DisplayValOnCon")]
        public AnalysisDisplayValue DisplayValueInConcentrate {
            get => NorrorelLazy.Use(ref _displayValueInConcentrate, () => new AnalysisDisplayValue(false));
            set {
                if (Equals(_displayValueInConcentrate, value))
                    return;

                _displayValueInConcentrate = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Absolute display object; DisplayValueAbsoluteEquation falls back to its Value.
        /// </summary>
        [JsonProperty("DisplayValAbs")]
        public AnalysisDisplayValue DisplayValueAbsolute {
            get => NorrorelLazy.Use(ref _displayValueAbsolute, () => new AnalysisDisplayValue(false));
            set {
                if (Equals(_displayValueAbsolute, value))
                    return;

                _displayValueAbsolute = value;
                NotifyOfPropertyChange(nameof(DisplayValueAbsoluteEquation));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Ingoing-on-product display object. Only the report members read it, and it has no
        /// equation override.
        /// </summary>
        [ParticipatesInHasChanges]
        [JsonProperty("DisplayValIngOnProd")]
        public AnalysisDisplayValue DisplayValueIngoingOnProduct {
            get => NorrorelLazy.Use(ref _displayValueIngoingOnProduct, () => new AnalysisDisplayValue(false));
            set {
                if (Equals(_displayValueIngoingOnProduct, value))
                    return;

                _displayValueIngoingOnProduct = value;

                NotifyOfPropertyChange("ReportValueIngoingOnProductFormatted");
                NotifyOfPropertyChange("ReportValueOptionFormatted");
                NotifyOfPropertyChange("ReportValueIngoingOnProductUnformatted");
                NotifyOfPropertyChange("ReportValueOptionUnformatted");

                NotifyOfPropertyChange();
            }
        }

        #region Inner analysis value

        /// <summary>
        /// Second sparse holder: reference and previous-solution values and display objects per
        /// basis, the NotifyChange callback, equation overrides for five display bases, and two
        /// names. All access goes through InnerClassHelper, and writes pass the field by ref so the
        /// helper can replace it.
        /// </summary>
        private class InnerAnalysisValues {
            public double? ReferenceValueOnDryMatter { get; set; }

            public double? ReferenceValueOnReferenceNutrient { get; set; }

            public double? ReferenceValueOnVolume { get; set; }

            public double? ReferenceValueOnProduct { get; set; }

            public double? ReferenceValueInConcentrate { get; set; }

            public double? ReferenceValueAbsolute { get; set; }

            public AnalysisDisplayValue ReferenceDisplayValueOnDryMatter { get; set; }

            public AnalysisDisplayValue ReferenceDisplayValueOnReferenceNutrient { get; set; }

            public AnalysisDisplayValue ReferenceDisplayValueOnVolume { get; set; }

            public AnalysisDisplayValue ReferenceDisplayValueOnProduct { get; set; }

            public AnalysisDisplayValue ReferenceDisplayValueInConcentrate { get; set; }

            public AnalysisDisplayValue ReferenceDisplayValueAbsolute { get; set; }

            public double? PreviousSolutionValueOnDryMatter { get; set; }

            public double? PreviousSolutionValueOnReferenceNutrient { get; set; }

            public double? PreviousSolutionValueOnVolume { get; set; }

            public double? PreviousSolutionValueOnProduct { get; set; }

            public double? PreviousSolutionValueInConcentrate { get; set; }

            public double? PreviousSolutionValueAbsolute { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplayValueOnDryMatter { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplayValueOnReferenceNutrient { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplayValueOnVolume { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplayValueOnProduct { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplayValueInConcentrate { get; set; }

            public AnalysisDisplayValue PreviousSolutionDisplayValueAbsolute { get; set; }

            /// <summary>
            /// Callback slot behind the public NotifyChange property.
            /// </summary>
            public Action<int, BestmixFormulaNutrientValueType> NotifyChange { get; set; }

            /// <summary>
            /// Equation overrides read by the ...Equation members. They exist for absolute,
            /// product, dry matter, reference nutrient and volume, but not for concentrate or
            /// ingoing.
            /// </summary>
            public double? DisplayValueAbsoluteSupplyEquation { get; set; }

            public double? DisplayValueOnProductSupplyEquation { get; set; }

            public double? DisplayValueOnDryMatterSupplyEquation { get; set; }

            public double? DisplayValueOnReferenceNutrientSupplyEquation { get; set; }

            public double? DisplayValueOnVolumeSupplyEquation { get; set; }

            /// <summary>
            /// Backing for ReportAnalysisBaseName, which selects both the formatter and the
            /// reported option.
            /// </summary>
            public string ReportAnalysisBaseName { get; set; }

            public string AnalysisOriginName { get; set; }
        }

        #region Reference nutrient value

        /// <summary>
        /// Every property in the inner regions follows this shape. LazyGet receives the possibly
        /// null holder and a selector. LazySet receives the holder field by ref, an assignment and
        /// the new value. The change check compares against the current getter result.
        /// </summary>
        [DatabaseField]
        [JsonProperty("RefOnDM")]
        public double? ReferenceValueOnDryMatter {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceValueOnDryMatter);
            set {
                if (Equals(ReferenceValueOnDryMatter, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceValueOnDryMatter = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("RefOnRef")]
        public double? ReferenceValueOnReferenceNutrient {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceValueOnReferenceNutrient);
            set {
                if (Equals(ReferenceValueOnReferenceNutrient, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("RefOnVol")]
        public double? ReferenceValueOnVolume {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceValueOnVolume);
            set {
                if (Equals(ReferenceValueOnVolume, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceValueOnVolume = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("RefOnProd")]
        public double? ReferenceValueOnProduct {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceValueOnProduct);
            set {
                if (Equals(ReferenceValueOnProduct, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceValueOnProduct = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("RefInConc")]
        public double? ReferenceValueInConcentrate {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceValueInConcentrate);
            set {
                if (Equals(ReferenceValueInConcentrate, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceValueInConcentrate = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("RefAbs")]
        public double? ReferenceValueAbsolute {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceValueAbsolute);
            set {
                if (Equals(ReferenceValueAbsolute, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceValueAbsolute = value, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Reference display objects are kept in the inner holder, unlike the DisplayValue...
        /// objects, which have their own fields. They have no ...Value number wrappers and are not
        /// marked DatabaseField.
        /// </summary>
        [JsonProperty("RefDisplayValOnDM")]
        public AnalysisDisplayValue ReferenceDisplayValueOnDryMatter {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceDisplayValueOnDryMatter);
            set {
                if (Equals(ReferenceDisplayValueOnDryMatter, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceDisplayValueOnDryMatter = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDisplayValOnRef")]
        public AnalysisDisplayValue ReferenceDisplayValueOnReferenceNutrient {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceDisplayValueOnReferenceNutrient);
            set {
                if (Equals(ReferenceDisplayValueOnReferenceNutrient, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceDisplayValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDisplayValOnVol")]
        public AnalysisDisplayValue ReferenceDisplayValueOnVolume {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceDisplayValueOnVolume);
            set {
                if (Equals(ReferenceDisplayValueOnVolume, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceDisplayValueOnVolume = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDisplayValOnProd")]
        public AnalysisDisplayValue ReferenceDisplayValueOnProduct {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceDisplayValueOnProduct);
            set {
                if (Equals(ReferenceDisplayValueOnProduct, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceDisplayValueOnProduct = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDisplayValOnCon")]
        public AnalysisDisplayValue ReferenceDisplayValueInConcentrate {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceDisplayValueInConcentrate);
            set {
                if (Equals(ReferenceDisplayValueInConcentrate, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceDisplayValueInConcentrate = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("RefDisplayValAbs")]
        public AnalysisDisplayValue ReferenceDisplayValueAbsolute {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReferenceDisplayValueAbsolute);
            set {
                if (Equals(ReferenceDisplayValueAbsolute, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReferenceDisplayValueAbsolute = value, value);
                NotifyOfPropertyChange();
            }
        }
        #endregion

        #region PreviousSolution

        /// <summary>
        /// Previous-solution values per basis, stored in the inner holder and persisted with
        /// "PrevSol" JSON names.
        /// </summary>
        [DatabaseField]
        [JsonProperty("PrevSolOnDM")]
        public double? PreviousSolutionValueOnDryMatter {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionValueOnDryMatter);
            set {
                if (Equals(PreviousSolutionValueOnDryMatter, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionValueOnDryMatter = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("PrevSolOnRef")]
        public double? PreviousSolutionValueOnReferenceNutrient {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionValueOnReferenceNutrient);
            set {
                if (Equals(PreviousSolutionValueOnReferenceNutrient, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("PrevSolOnVol")]
        public double? PreviousSolutionValueOnVolume {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionValueOnVolume);
            set {
                if (Equals(PreviousSolutionValueOnVolume, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionValueOnVolume = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("PrevSolOnProd")]
        public double? PreviousSolutionValueOnProduct {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionValueOnProduct);
            set {
                if (Equals(PreviousSolutionValueOnProduct, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionValueOnProduct = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("PrevSolInConc")]
        public double? PreviousSolutionValueInConcentrate {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionValueInConcentrate);
            set {
                if (Equals(PreviousSolutionValueInConcentrate, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionValueInConcentrate = value, value);
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty("PrevSolAbs")]
        public double? PreviousSolutionValueAbsolute {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionValueAbsolute);
            set {
                if (Equals(PreviousSolutionValueAbsolute, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionValueAbsolute = value, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Previous-solution display objects, inner-holder fields with the same access pattern and
        /// no number wrappers.
        /// </summary>
        [JsonProperty("PrevSolDisplayValOnDM")]
        public AnalysisDisplayValue PreviousSolutionDisplayValueOnDryMatter {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionDisplayValueOnDryMatter);
            set {
                if (Equals(PreviousSolutionDisplayValueOnDryMatter, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionDisplayValueOnDryMatter = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDisplayValOnRef")]
        public AnalysisDisplayValue PreviousSolutionDisplayValueOnReferenceNutrient {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionDisplayValueOnReferenceNutrient);
            set {
                if (Equals(PreviousSolutionDisplayValueOnReferenceNutrient, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionDisplayValueOnReferenceNutrient = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDisplayValOnVol")]
        public AnalysisDisplayValue PreviousSolutionDisplayValueOnVolume {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionDisplayValueOnVolume);
            set {
                if (Equals(PreviousSolutionDisplayValueOnVolume, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionDisplayValueOnVolume = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDisplayValOnProd")]
        public AnalysisDisplayValue PreviousSolutionDisplayValueOnProduct {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionDisplayValueOnProduct);
            set {
                if (Equals(PreviousSolutionDisplayValueOnProduct, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionDisplayValueOnProduct = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDisplayValOnCon")]
        public AnalysisDisplayValue PreviousSolutionDisplayValueInConcentrate {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionDisplayValueInConcentrate);
            set {
                if (Equals(PreviousSolutionDisplayValueInConcentrate, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionDisplayValueInConcentrate = value, value);
                NotifyOfPropertyChange();
            }
        }

        [JsonProperty("PrevSolDisplayValAbs")]
        public AnalysisDisplayValue PreviousSolutionDisplayValueAbsolute {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.PreviousSolutionDisplayValueAbsolute);
            set {
                if (Equals(PreviousSolutionDisplayValueAbsolute, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.PreviousSolutionDisplayValueAbsolute = value, value);
                NotifyOfPropertyChange();
            }
        }
        #endregion

        /// <summary>
        /// Callback taking an int and a BestmixFormulaNutrientValueType. It is stored in the inner
        /// holder and kept out of JSON, so it must be assigned again after deserialization.
        /// </summary>
        [JsonIgnore]
        public Action<int, BestmixFormulaNutrientValueType> NotifyChange {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.NotifyChange);
            set {
                if (Equals(NotifyChange, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.NotifyChange = value, value);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Override for the absolute display value. Writing it announces
        /// DisplayValueAbsoluteEquation, which prefers it.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueAbsoluteSupplyEquation {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.DisplayValueAbsoluteSupplyEquation);
            set {
                if (Equals(DisplayValueAbsoluteSupplyEquation, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.DisplayValueAbsoluteSupplyEquation = value, value);
                NotifyOfPropertyChange("DisplayValueAbsoluteEquation");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Prefers the override and falls back to the display object's Value. Example: an override
        /// of 3.2 with a display value of 3.0 reads 3.2; clearing the override reads 3.0.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueAbsoluteEquation => DisplayValueAbsoluteSupplyEquation ?? DisplayValueAbsolute.Value;

        /// <summary>
        /// Product override; both this setter and the DisplayValueOnProduct setter announce
        /// DisplayValueOnProductEquation.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueOnProductSupplyEquation {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.DisplayValueOnProductSupplyEquation);
            set {
                if (Equals(DisplayValueOnProductSupplyEquation, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.DisplayValueOnProductSupplyEquation = value, value);
                NotifyOfPropertyChange("DisplayValueOnProductEquation");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Same preference order for the product basis.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueOnProductEquation => DisplayValueOnProductSupplyEquation ?? DisplayValueOnProduct.Value;

        /// <summary>
        /// Dry-matter override, announced with DisplayValueOnDryMatterEquation.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueOnDryMatterSupplyEquation {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.DisplayValueOnDryMatterSupplyEquation);
            set {
                if (Equals(DisplayValueOnDryMatterSupplyEquation, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.DisplayValueOnDryMatterSupplyEquation = value, value);
                NotifyOfPropertyChange("DisplayValueOnDryMatterEquation");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Same preference order for dry matter.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueOnDryMatterEquation =>
            DisplayValueOnDryMatterSupplyEquation ?? DisplayValueOnDryMatter.Value;

        /// <summary>
        /// Reference-nutrient override; the name announced here matches the equation member below.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueOnReferenceNutrientSupplyEquation {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.DisplayValueOnReferenceNutrientSupplyEquation);
            set {
                if (Equals(DisplayValueOnReferenceNutrientSupplyEquation, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.DisplayValueOnReferenceNutrientSupplyEquation = value, value);
                NotifyOfPropertyChange("DisplayValueOnReferenceNutrientEquation");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Volume override, announced with DisplayValueOnVolumeEquation.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueOnVolumeSupplyEquation {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.DisplayValueOnVolumeSupplyEquation);
            set {
                if (Equals(DisplayValueOnVolumeSupplyEquation, value))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.DisplayValueOnVolumeSupplyEquation = value, value);
                NotifyOfPropertyChange("DisplayValueOnVolumeEquation");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Same preference order for the reference nutrient.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueOnReferenceNutrientEquation =>
            DisplayValueOnReferenceNutrientSupplyEquation ?? DisplayValueOnReferenceNutrient.Value;

        /// <summary>
        /// Same preference order for volume.
        /// </summary>
        [JsonIgnore]
        public double? DisplayValueOnVolumeEquation =>
            DisplayValueOnVolumeSupplyEquation ?? DisplayValueOnVolume.Value;
        #endregion

        /// <summary>
        /// Nullable id that NutrientDisplayFormatter uses to look up the unit system. A change
        /// therefore announces the formatter, the unit description and the formatted report
        /// strings. The unformatted ones do not use the formatter.
        /// </summary>
        [JsonProperty("USId")]
        public int? UnitSystemId {
            get => _unitSystemId;
            set {
                if (Equals(_unitSystemId, value))
                    return;

                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(UnitDescription));

                NotifyOfPropertyChange("ReportValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportValueOptionFormatted");
                NotifyOfPropertyChange("ReportValueOnProductFormatted");
                NotifyOfPropertyChange("ReportValueIngoingOnProductFormatted");

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Report analysis base name. It selects the formatter together with NutrientId and
        /// UnitSystemId, and ReportOptionHelper uses it to choose which basis the option members
        /// report.
        /// </summary>
        [JsonProperty("RepAnaBase")]
        public string ReportAnalysisBaseName {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.ReportAnalysisBaseName);
            set {
                // The comparison is ordinal and case-sensitive, so a name differing only in case
                // counts as a change.
                if (string.Equals(ReportAnalysisBaseName, value, StringComparison.Ordinal))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.ReportAnalysisBaseName = value, value);
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(UnitDescription));

                NotifyOfPropertyChange("ReportValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportValueOptionFormatted");
                NotifyOfPropertyChange("ReportValueOnProductFormatted");
                NotifyOfPropertyChange("ReportValueIngoingOnProductFormatted");
                // Unlike UnitSystemId, this name changes ReportValueOptionUnformatted, because
                // that member passes ReportAnalysisBaseName to the helper to choose a basis.
                NotifyOfPropertyChange("ReportValueOptionUnformatted");

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Null when the nutrient lookup yields nothing, as are the two descriptions below.
        /// </summary>
        [JsonIgnore]
        public string NutrientCode => Nutrient?.Code;

        [JsonIgnore]
        public IMultiLanguageTextRead NutrientDescription => Nutrient?.Description;

        [JsonIgnore]
        public IMultiLanguageTextRead NutrientExtendedDescription => Nutrient?.ExtendedDescription;

        /// <summary>
        /// Description of the formatter's weight base unit; any missing link in that chain gives
        /// null.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead UnitDescription => NutrientDisplayFormatter?.WeightBaseUnit?.Description;

        /// <summary>
        /// Used to show value on dry matter formatted in report and if chart component is used.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.AnalyseOnly)]
        public string ReportValueOnDryMatterFormatted =>
            DisplayValueOnDryMatter?.Value
                .FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Used to show value on dry matter unformatted in report and if chart component is used.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.AnalyseOnly)]
        public double? ReportValueOnDryMatterUnformatted => DisplayValueOnDryMatter?.Value;

        /// <summary>
        /// Used to show value on product formatted in report and if chart component is used.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.AnalyseOnly)]
        public string ReportValueOnProductFormatted =>
            DisplayValueOnProduct?.Value
                .FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Used to show value on product unformatted in report and if chart component is used.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.AnalyseOnly)]
        public double? ReportValueOnProductUnformatted => DisplayValueOnProduct?.Value;

        /// <summary>
        /// The ?. covers only a missing display object. A null Value still reaches
        /// FormatWithNumberOfDecimals, and the number of decimals is the formatter's report
        /// setting, which is null when there is no formatter.
        /// </summary>
        [JsonIgnore]
        public string ReportValueIngoingOnProductFormatted =>
            DisplayValueIngoingOnProduct?.Value
                .FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Raw number of the ingoing display object, used by ReportValueOptionUnformatted for the
        /// ingoing option.
        /// </summary>
        [JsonIgnore]
        public double? ReportValueIngoingOnProductUnformatted => DisplayValueIngoingOnProduct?.Value;

        /// <summary>
        /// Looks up the unit system by UnitSystemId and asks it for the formatter of this nutrient
        /// and report base. It is null when the unit-system lookup yields nothing. Shown in reports
        /// as Notation.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Notation", ReportPropertyAttribute.ShowReportProperty.Both)]
        public NutrientDisplayFormatter NutrientDisplayFormatter =>
            GetListObject<ListUnitSystem>(UnitSystemId, true)?
                .GetFormatter(NutrientId, ReportAnalysisBaseName);

        /// <summary>
        /// Used to show value formatted (option) in report and if chart component is used.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.AnalyseOnly)]
        public string ReportValueOptionFormatted =>
            Helpers.ReportOptionHelper.GetReportOptionValue(ReportAnalysisBaseName,
                reportAbsoluteFormatted: ReportValueOnProductFormatted,
                reportOnProductFormatted: ReportValueOnProductFormatted,
                reportOnDryMatterFormatted: ReportValueOnDryMatterFormatted,
                reportOnReferenceNutrientFormatted: ReportValueOnProductFormatted,
                reportOnVolumeFormatted: ReportValueOnProductFormatted,
                reportIngoingOnProductFormatted: ReportValueIngoingOnProductFormatted);

        /// <summary>
        /// Used to show value unformatted (option) in report and if chart component is used.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.AnalyseOnly)]
        public double? ReportValueOptionUnformatted =>
            Helpers.ReportOptionHelper.GetReportOptionValue(ReportAnalysisBaseName,
                reportAbsoluteUnformatted: ReportValueOnProductUnformatted,
                reportOnProductUnformatted: ReportValueOnProductUnformatted,
                reportOnDryMatterUnformatted: ReportValueOnDryMatterUnformatted,
                reportOnReferenceNutrientUnformatted: ReportValueOnProductUnformatted,
                reportOnVolumeUnformatted: ReportValueOnProductUnformatted,
                reportIngoingOnProductUnformatted: ReportValueIngoingOnProductUnformatted);

        /// <summary>
        /// One-line summary of the nutrient id, plain and persisted values, and the product display
        /// object's value and overlay mode.
        /// </summary>
        public override string ToString() {
            return
                $"NutrientId: {NutrientId}, ValueOnProduct: {ValueOnProduct}, DisplayValueOnProduct.Value: {DisplayValueOnProduct.Value}, PersistedValue: {PersistedValue}, DisplayValueOnProduct.OverlayMode: {DisplayValueOnProduct.OverlayMode}";
        }

        /// <summary>
        /// Name of the analysis origin, kept in the inner holder and persisted as "AON";
        /// AnalysisOrigin is resolved from it by name.
        /// </summary>
        [JsonProperty("AON")]
        [DatabaseField]
        public string AnalysisOriginName {
            get => InnerClassHelper.LazyGet(_innerAnalysisValues, x => x.AnalysisOriginName);
            set {
                if (string.Equals(AnalysisOriginName, value, StringComparison.Ordinal))
                    return;

                InnerClassHelper.LazySet(ref _innerAnalysisValues, x => x.AnalysisOriginName = value, value);
                // AnalysisOrigin is computed from this name, so it is announced before the name
                // itself.
                NotifyOfPropertyChange(nameof(AnalysisOrigin));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Get the <see cref="BestmixAnalysisOrigin"/> type for value.
        /// </summary>
        /// <value>The <see cref="BestmixAnalysisOrigin"/> type for value.</value>
        [JsonIgnore]
        public BestmixAnalysisOrigin AnalysisOrigin => BestmixAnalysisOrigin.GetByName(AnalysisOriginName);

        /// <summary>
        /// Gets the analysis method id for nutrient.
        /// </summary>
        /// <value>The analysis method id.</value>
        [JsonIgnore]
        public int? AnalysisMethodId => Nutrient.AnalysisMethodId;

        /// <summary>
        /// Gets the analysis method for nutrient.
        /// </summary>
        /// <value>The analysis method.</value>
        [JsonIgnore]
        [FieldToken("Field_AnalysisMethod")]
        public ListAnalysisMethod AnalysisMethod => GetListObject<ListAnalysisMethod>(AnalysisMethodId, true);

        /// <summary>
        /// Gets the analysis method description for nutrient.
        /// </summary>
        /// <value>The analysis method description.</value>
        [JsonIgnore]
        public string AnalysisMethodDescription =>
            AnalysisMethod?.DescriptionOrNoDescriptionWithoutWhitespaces;

        #region ISecurityItem implementation

        /// <summary>
        /// Returns if access is denied or not.
        /// </summary>
        /// <value><c>true</c> if [blocked by security]; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool BlockedBySecurity {
            // Read from the nutrient on every access; NutrientId announces it because a new
            // nutrient can change it.
            get => Nutrient.BlockedBySecurity;
            set {
                if (BlockedBySecurity == value) return;

                // The setter accepts only the current value. Any other value throws
                // NotSupportedException, so this value cannot be blocked apart from its nutrient.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Used to determine if the user has read, update or delete rights.
        /// </summary>
        [JsonIgnore]
        public EntityPermission Permission {
            // Read from the nutrient like BlockedBySecurity.
            get => Nutrient.Permission;
            set {
                if (Permission == value) return;

                // As with BlockedBySecurity, only the current permission may be assigned; any
                // other throws.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The three Has...Permission members forward to the nutrient on every read and have no
        /// setters.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission => Nutrient.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => Nutrient.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => Nutrient.HasDeletePermission;

        #endregion

        /// <summary>
        /// Created on first use with base.NotifyOfPropertyChange. The base method is bound rather
        /// than the override, because the override forwards to this helper and binding it would
        /// call itself again without end.
        /// </summary>
        private NotificationHelper _notificationHelper => _notificationHelperInstance ??=
            new NotificationHelper(base.NotifyOfPropertyChange);

        /// <summary>
        /// Indicate the begin of bulk update.
        /// </summary>
        public void BeginUpdate() {
            // Opens a bulk update and should be paired with EndUpdate; what happens to
            // notifications in between is decided by NotificationHelper.
            _notificationHelper.BeginUpdate();
        }

        /// <summary>
        /// End the bulk update.
        /// </summary>
        public void EndUpdate() {
            // Closes the bulk update that BeginUpdate opened.
            _notificationHelper.EndUpdate();
        }

        /// <summary>
        /// Notifies of property change.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public override void NotifyOfPropertyChange(string propertyName = null) {
            // Every notification raised in this class, including all setter calls, passes through
            // the helper and reaches the base method only through it.
            _notificationHelper.NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Domain key field; changing it goes through NutrientId so the dependent members are
        /// announced.
        /// </summary>
        private int _nutrientId;
        /// <summary>
        /// Null until the first non-null supply write; a null here makes every supply getter return
        /// null.
        /// </summary>
        private Supply _supplyData;
        private Action _notifyAnalysisValueChange;
        /// <summary>
        /// Shared by PersistedValue, SupplyValueAbsolute and, while no supply holder exists,
        /// CalculatedValue.
        /// </summary>
        private double? _persistedValue;
        private double? _supplyAbs;
        private bool _isReadOnly;
        private bool _isReadOnlyFE;
        private AnalysisOverlayMode _overlayMode;
        /// <summary>
        /// Byte code read bitwise by the two derived flags.
        /// </summary>
        private eCalculated _calculated;
        private double? _valueOnDryMatter;
        private double? _valueOnReferenceNutrient;
        private double? _valueOnVolume;
        private double? _valueOnProduct;
        private double? _valueAbsolute;
        private double? _valueInConcentrate;
        /// <summary>
        /// Display object fields stay null until their lazy getters or setters fill them.
        /// </summary>
        private AnalysisDisplayValue _displayValueOnDryMatter;
        private AnalysisDisplayValue _displayValueOnReferenceNutrient;
        private AnalysisDisplayValue _displayValueOnVolume;
        private AnalysisDisplayValue _displayValueOnProduct;
        private AnalysisDisplayValue _displayValueInConcentrate;
        private AnalysisDisplayValue _displayValueAbsolute;
        private AnalysisDisplayValue _displayValueIngoingOnProduct;
        /// <summary>
        /// Inner holder, replaced only through InnerClassHelper.LazySet.
        /// </summary>
        private InnerAnalysisValues _innerAnalysisValues;
        private int? _unitSystemId;
        /// <summary>
        /// Backing field for the lazily created _notificationHelper.
        /// </summary>
        private NotificationHelper _notificationHelperInstance;
    }
}
