/*
 * Blob value holding one nutrient's comparison of an old and a new analysis value, with the
 * absolute and percentage difference, keyed by nutrient id and stored under short JSON names.
 * Nutrient, the display formatter and every security member are computed from list objects looked
 * up by id, so they are not serialized and change whenever NutrientId or UnitSystemId changes; the
 * setters therefore raise notifications for those dependents as well as for themselves.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Equations
{
    public class EquationResultAnalysis : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
    {
        private int _nutrientId;
        private int _unitSystemId;
        private double? _valueOld;
        private double? _valueNew;
        private double? _differenceAbsolute;
        private double? _differencePercent;

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("NutId")]
        [RequiredField]
        public int NutrientId
        {
            get { return _nutrientId; }
            set
            {
                if (_nutrientId == value) return;

                // Besides its own name, a new id invalidates the domain key, the looked-up
                // nutrient, the formatter and every security member, since all of them are derived
                // from NutrientId.
                _nutrientId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => BlockedBySecurity);
                NotifyOfPropertyChange(() => Permission);
                NotifyOfPropertyChange(() => HasReadPermission);
                NotifyOfPropertyChange(() => HasUpdatePermission);
                NotifyOfPropertyChange(() => HasDeletePermission);
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange("NutrientId");
            }
        }

        /// <summary>
        /// Built from NutrientId alone, matching the single DomainKeyField, so two analyses for the
        /// same nutrient share a key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(NutrientId);

        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        [JsonProperty("USId")]
        public int UnitSystemId
        {
            get { return _unitSystemId; }
            set
            {
                if (_unitSystemId == value) return;
                _unitSystemId = value;
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange("UnitSystemId");
            }
        }

        /// <summary>
        /// Depends on both ids: the unit system chosen by UnitSystemId supplies a formatter for
        /// this nutrient, which is why both setters notify this property.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter =>
            GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);

        [JsonProperty("OV")]
        public double? ValueOld
        {
            get { return _valueOld; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a number as different,
                // so clearing an already-empty value raises no event.
                if (Nullable.Equals(_valueOld, value)) return;
                _valueOld = value;
                NotifyOfPropertyChange(() => ValueOld);
            }
        }

        [JsonProperty("NV")]
        public double? ValueNew
        {
            get { return _valueNew; }
            set
            {
                if (Nullable.Equals(_valueNew, value)) return;
                _valueNew = value;
                NotifyOfPropertyChange(() => ValueNew);
            }
        }

        [JsonProperty("DA")]
        public double? DifferenceAbsolute
        {
            get { return _differenceAbsolute; }
            set
            {
                if (Nullable.Equals(_differenceAbsolute, value)) return;
                _differenceAbsolute = value;
                NotifyOfPropertyChange(() => DifferenceAbsolute);
            }
        }

        [JsonProperty("DP")]
        public double? DifferencePercent
        {
            get { return _differencePercent; }
            set
            {
                if (Nullable.Equals(_differencePercent, value)) return;
                _differencePercent = value;
                NotifyOfPropertyChange(() => DifferencePercent);
            }
        }

        #region ISecurityItem

        /// <summary>
        /// Security state is taken from the referenced nutrient. Assigning the current value is a
        /// no-op, and any other value throws NotSupportedException.
        /// </summary>
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get => Nutrient.BlockedBySecurity;
            set
            {
                if (BlockedBySecurity == value) return;
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get => Nutrient.Permission;
            set
            {
                if (Permission == value) return;
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The read-only permission flags also pass through to the nutrient, so they follow
        /// whichever nutrient NutrientId currently points to.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission => Nutrient.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => Nutrient.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => Nutrient.HasDeletePermission;

        #endregion
    }
}
