/*
 * Stores the per-parameter display settings of a table smart tag in a report: which parameter,
 * whether the parameter and its column header are shown, its order and its column width.
 * ParameterId alone is the domain key, and Parameter is a list object looked up from that id on
 * each read. Each setter stores and notifies only when the value actually changes. Clone builds a
 * separate instance with the same five values, and the ICloneable form hands back that same typed
 * copy.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Reporting
{
    public class TableParameterSmartTagSetting : BlobValue, ICloneable
    {
        private int _parameterId;
        private bool _showParameter;
        private int _order;
        private bool _showColumnHeader;
        private int _columnWidth;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key has one part, so two settings for the same parameter share a key
                // whatever their order, width or flags.
                return OverwritableObject.CreateDomainKey((object)this.ParameterId);
            }
        }

        [DomainKeyField(1)]
        [FieldToken("Field_Parameter")]
        [JsonProperty("Id")]
        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        public int ParameterId
        {
            get
            {
                return this._parameterId;
            }
            set
            {
                if (this._parameterId != value)
                {
                    this._parameterId = value;
                    // DomainKey and Parameter both derive from the id, so their notices go out
                    // with the id's own.
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("Parameter");
                    this.NotifyOfPropertyChange("ParameterId");
                }
            }
        }

        [JsonIgnore]
        public ListParameter Parameter
        {
            get
            {
                return this.GetListObject<ListParameter>(new int?(this.ParameterId), true);
            }
        }

        /// <summary>
        /// Serialized under these short JSON names, so changing a name changes which JSON member
        /// this property reads and writes.
        /// </summary>
        [JsonProperty("ShowParam")]
        [DatabaseField]
        public bool ShowParameter
        {
            get
            {
                return this._showParameter;
            }
            set
            {
                if (this._showParameter != value)
                {
                    this._showParameter = value;
                    this.NotifyOfPropertyChange("ShowParameter");
                }
            }
        }

        [JsonProperty("Order")]
        [DatabaseField]
        public int Order
        {
            get
            {
                return this._order;
            }
            set
            {
                if (this._order != value)
                {
                    this._order = value;
                    this.NotifyOfPropertyChange("Order");
                }
            }
        }

        [JsonProperty("ShowColHdr")]
        [DatabaseField]
        public bool ShowColumnHeader
        {
            get
            {
                return this._showColumnHeader;
            }
            set
            {
                if (this._showColumnHeader != value)
                {
                    this._showColumnHeader = value;
                    this.NotifyOfPropertyChange("ShowColumnHeader");
                }
            }
        }

        [JsonProperty("ColWidth")]
        [DatabaseField]
        public int ColumnWidth
        {
            get
            {
                return this._columnWidth;
            }
            set
            {
                if (this._columnWidth != value)
                {
                    this._columnWidth = value;
                    this.NotifyOfPropertyChange("ColumnWidth");
                }
            }
        }

        public TableParameterSmartTagSetting Clone()
        {
            // All five values are ints and bools, copied through the new object's setters, so
            // notices fire only where a value differs from its default of false or 0.
            return new TableParameterSmartTagSetting()
            {
                ParameterId = this.ParameterId,
                ShowParameter = this.ShowParameter,
                ShowColumnHeader = this.ShowColumnHeader,
                Order = this.Order,
                ColumnWidth = this.ColumnWidth
            };
        }

        object ICloneable.Clone()
        {
            // The explicit interface form returns the typed copy as object, so callers going
            // through ICloneable get the same result.
            return this.Clone();
        }
    }
}
