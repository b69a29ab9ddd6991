/*
 * Holds the per-parameter selection flags: whether a parameter is input by the user, whether it is
 * required, and where it is shown (result, report, overview, detail and report detail views, and
 * the new intermediate screen). Each flag is stored under a short JSON key and marked as a
 * database field, and its setter raises a change notification. The setters of InputByUser,
 * Required and ShowInResult also notify the two computed read-only flags that are built from them,
 * so bound views re-check them. The collection class wraps these values and can overlay one
 * collection onto another by ParameterId.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class ParameterSelectionValue : ParameterValue
    {

        public ParameterSelectionValue() { }

        public ParameterSelectionValue(int parameterId)
        {
            this.ParameterId = parameterId;
        }

        private bool _inputByUser;
        /// <summary>
        /// The short JSON keys here and below are the names used in serialized data, so renaming a
        /// key stops existing stored JSON from binding to the property.
        /// </summary>
        [JsonProperty("Input")]
        [DatabaseField]
        public bool InputByUser
        {
            get => this._inputByUser;
            // Unlike the table-id setters, this setter has no equality check, so it raises
            // notifications even when the value is unchanged; both computed flags read
            // InputByUser, which is why they are notified here.
            set
            {
                this._inputByUser = value;

                this.NotifyOfPropertyChange("IsRequiredReadOnly");
                this.NotifyOfPropertyChange("IsShowOnNewScreenReadOnly");
                this.NotifyOfPropertyChange("InputByUser");
            }
        }

        private bool _required;
        [JsonProperty("Req")]
        [DatabaseField]
        public bool Required
        {
            get => this._required;
            // Required feeds only IsShowOnNewScreenReadOnly, so only that computed flag is
            // notified besides itself.
            set
            {
                this._required = value;
                this.NotifyOfPropertyChange("IsShowOnNewScreenReadOnly");
                this.NotifyOfPropertyChange("Required");
            }
        }

        private bool _showInResult;
        [JsonProperty("InResult")]
        [DatabaseField]
        public bool ShowInResult
        {
            get => this._showInResult;
            // ShowInResult is also an input to IsShowOnNewScreenReadOnly, which is why that flag
            // is notified from here.
            set
            {
                this._showInResult = value;
                this.NotifyOfPropertyChange("IsShowOnNewScreenReadOnly");
                this.NotifyOfPropertyChange("ShowInResult");
            }
        }

        private bool _showInReport;
        [JsonProperty("InReport")]
        [DatabaseField]
        public bool ShowInReport
        {
            get => this._showInReport;
            set
            {
                this._showInReport = value;
                this.NotifyOfPropertyChange("ShowInReport");
            }
        }

        private bool _isLabelParameter;
        [JsonProperty("Lbl")]
        [DatabaseField]
        public bool IsLabelParameter
        {
            get => this._isLabelParameter;
            set
            {
                this._isLabelParameter = value;
                this.NotifyOfPropertyChange("IsLabelParameter");
            }
        }

        private bool _showOnNewIntermediateScreen;
        [JsonProperty("Sons")]
        [DatabaseField]
        public bool ShowOnNewIntermediateScreen
        {
            get => this._showOnNewIntermediateScreen;
            set
            {
                this._showOnNewIntermediateScreen = value;
                this.NotifyOfPropertyChange("ShowOnNewIntermediateScreen");
            }
        }

        private bool _showInOverview;
        [JsonProperty("InOv")]
        [DatabaseField]
        public bool ShowInOverview
        {
            get => this._showInOverview;
            set
            {
                this._showInOverview = value;
                this.NotifyOfPropertyChange("ShowInOverview");
            }
        }

        private bool _showInDetail;
        [JsonProperty("InDetail")]
        [DatabaseField]
        public bool ShowInDetail
        {
            get => this._showInDetail;
            set
            {
                this._showInDetail = value;
                this.NotifyOfPropertyChange("ShowInDetail");
            }
        }

        private bool _showInReportDetail;
        [JsonProperty("RepDet")]
        [DatabaseField]
        public bool ShowInReportDetail
        {
            get => this._showInReportDetail;
            set
            {
                this._showInReportDetail = value;
                this.NotifyOfPropertyChange("ShowInReportDetail");
            }
        }

        private bool _showInReportInputDetail;
        [JsonProperty("RepInpDet")]
        [DatabaseField]
        public bool ShowInReportInputDetail
        {
            get => this._showInReportInputDetail;
            set
            {
                this._showInReportInputDetail = value;
                this.NotifyOfPropertyChange("ShowInReportInputDetail");
            }
        }

        private bool _showInReportResultDetail;
        [JsonProperty("RepResDet")]
        [DatabaseField]
        public bool ShowInReportResultDetail
        {
            get => this._showInReportResultDetail;
            set
            {
                this._showInReportResultDetail = value;
                this.NotifyOfPropertyChange("ShowInReportResultDetail");
            }
        }

        /// <summary>
        /// Locks the Required option for Bool parameters, for parameters not input by the user, and
        /// for table parameters; for example a numeric, user-input, non-table parameter gives
        /// false, so Required stays editable.
        /// </summary>
        [JsonIgnore]
        public bool IsRequiredReadOnly => this.DataTypeName == NorrorelDataType.Bool.Name || !this.InputByUser || this.IsTableParameter;

        /// <summary>
        /// For example, InputByUser true with Required and ShowInResult false gives false; setting
        /// Required to true then makes the flag true, and setting InputByUser to false does so too.
        /// </summary>
        [JsonIgnore]
        public bool IsShowOnNewScreenReadOnly => !this.InputByUser || this.ShowInResult || this.Required;

        public override string ToString() => this.Parameter.DisplayValue;
    }

    public class ParameterSelectionValueCollection : BlobValueCollection<ParameterSelectionValue>
    {
        public ParameterSelectionValueCollection() { }

        /// <summary>
        /// Starts empty through the base constructor and then appends every item of content in its
        /// original order.
        /// </summary>
        public ParameterSelectionValueCollection(System.Collections.Generic.IEnumerable<ParameterSelectionValue> content) 
            : base()
        {
            this.AddRange(content);
        }

        /// <summary>
        /// Result keeps this collection's order and count, and each item is replaced by the item in
        /// other with the same ParameterId. Items found only in other are dropped. ToDictionary
        /// throws if other holds the same ParameterId twice. Example: this [1,2,3] and other [2,5]
        /// gives [this 1, other 2, this 3].
        /// </summary>
        public ParameterSelectionValueCollection PrioritizeFrom(ParameterSelectionValueCollection other)
        {
            var prioritizedItems = other.ToDictionary(x => x.ParameterId, x => x);
            return new ParameterSelectionValueCollection(this.Select(x => prioritizedItems.GetValueForKey(x.ParameterId) ?? x));
        }


    }
}
