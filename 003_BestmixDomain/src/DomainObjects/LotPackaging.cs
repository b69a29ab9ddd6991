/*
 * Describes a packaging entry keyed by code and secured by folder, with a required nullable size,
 * a separate visual size and a required unit. The unit id resolves to a list object, and two
 * formatted unit strings are derived from it. Each setter returns early on an equal value, then
 * stores it and notifies itself along with any property computed from it.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjects
{
    public class LotPackaging : DomainObjectWithCodeDescFolder, IHasUnit
    {
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(
            (this.Code)
            );

        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(
            (this.FolderId)
            );

        [RequiredField]
        [FieldToken("Field_Size")]
        [DatabaseField]
        [AlwaysAvailableField]
        public double? Size
        {
            get => this._size;
            set
            {
                //unchanged
                if (Nullable.Equals(this._size, value)) return;

                // Nullable.Equals counts two nulls as equal and compares values when both are set.
                // So 2.5 to 2.5 is skipped, while null to 0 notifies.
                this._size = value;
                this.NotifyOfPropertyChange("Size");
            }
        }

        /// <summary>
        /// Unlike Size, this property carries no field attributes, so it is neither marked required
        /// nor marked as a database field.
        /// </summary>
        public double? VisualSize
        {
            get => this._visualSize;
            set
            {
                //unchanged
                if (Nullable.Equals(this._visualSize, value)) return;

                this._visualSize = value;
                this.NotifyOfPropertyChange("VisualSize");
            }
        }

        private double? _size;
        private double? _visualSize;

        [ProtectedField]
        [RequiredField]
        [AlwaysAvailableField]
        [FieldToken("Field_Unit")]
        [DatabaseField]
        public int UnitId
        {
            get => this._unitId;
            set
            {
                // unchanged
                if (this._unitId == value) return;

                // Unit and both unit description strings are computed from this id, so they are
                // notified before UnitId itself.
                this._unitId = value;
                this.NotifyOfPropertyChange("Unit");
                this.NotifyOfPropertyChange("UnitDescription");
                this.NotifyOfPropertyChange("UnitDescriptionOrNoDescription");
                this.NotifyOfPropertyChange("UnitId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Unit")]
        [OverviewField(10,"DescriptionOrNoDescription")]
        [LookupEditField(10, "DescriptionOrNoDescription")]
        public ListUnit Unit => this.GetListObject<ListUnit>(this.UnitId);
        
        /// <summary>
        /// Wraps the unit's description text in parentheses, for example "kg" becomes "(kg)".
        /// </summary>
        [JsonIgnore]
        public string UnitDescription => "(" + this.Unit.DescriptionText + ")";

        /// <summary>
        /// Falls back to an empty string when the unit's DescriptionOrNoDescription is null.
        /// </summary>
        [JsonIgnore]
        public string UnitDescriptionOrNoDescription => this.Unit.DescriptionOrNoDescription ?? "";
        private int _unitId;
    }
}
