/*
 * Holds one compliance-check outcome for a formula: the framework's id and level name, whether
 * that framework is blocked, its description, and the lists of failing clauses and settings. It
 * derives from BlobObject. The id, the level name and both lists carry [DatabaseField] and short
 * JSON names, while the blocked flag and the description carry neither attribute. Each setter
 * compares with the stored value first and notifies only on a real change.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos {

    public class FormulaComplianceRecord : BlobObject {
        private int _complianceFrameworkId;
        private string _complianceLevelName;
        private bool _complianceFrameworkIsBlocked;
        private string _complianceFrameworkDescription;
        private System.Collections.Generic.List<ComplianceMessageData> _nonCompliantClauses;
        private System.Collections.Generic.List<ComplianceSettingMessageData> _nonCompliantSettings;

        [DatabaseField]
        [JsonProperty("CFID")]
        public int ComplianceFrameworkId {
            get => _complianceFrameworkId;
            // Changing the id also notifies ComplianceFramework, because that property is looked
            // up from this id on every read rather than stored.
            set {
                if (_complianceFrameworkId == value)
                    return;

                _complianceFrameworkId = value;
                NotifyOfPropertyChange("ComplianceFramework");
                NotifyOfPropertyChange("ComplianceFrameworkId");
            }
        }

        /// <summary>
        /// Resolved on each get from ComplianceFrameworkId through GetListObject, and excluded from
        /// JSON so only the id is serialized.
        /// </summary>
        [JsonIgnore]
        public Bestmix.Domain.ListObjects.ListComplianceFramework ComplianceFramework =>
            GetListObject<Bestmix.Domain.ListObjects.ListComplianceFramework>(this.ComplianceFrameworkId, true);

        [DatabaseField]
        [JsonProperty("CLN")]
        public string ComplianceLevelName {
            get => _complianceLevelName;
            set {
                // string.Equals here is ordinal and treats two nulls as equal, so setting null
                // over null raises nothing.
                if (string.Equals(_complianceLevelName, value))
                    return;

                _complianceLevelName = value;
                NotifyOfPropertyChange("ComplianceLevelName");
            }
        }

        public bool ComplianceFrameworkIsBlocked {
            get => _complianceFrameworkIsBlocked;
            set {
                if (_complianceFrameworkIsBlocked == value)
                    return;

                _complianceFrameworkIsBlocked = value;
                NotifyOfPropertyChange("ComplianceFrameworkIsBlocked");
            }
        }

        public string ComplianceFrameworkDescription {
            get => _complianceFrameworkDescription;
            set {
                if (string.Equals(_complianceFrameworkDescription, value))
                    return;

                _complianceFrameworkDescription = value;
                NotifyOfPropertyChange("ComplianceFrameworkDescription");
            }
        }

        [DatabaseField]
        [JsonProperty("NCC")]
        public System.Collections.Generic.List<ComplianceMessageData> NonCompliantClauses {
            get => _nonCompliantClauses;
            set {
                // object.Equals on a List compares references: assigning a new list with identical
                // contents still notifies, while adding to or removing from the current list in
                // place raises no notification here.
                if (object.Equals(this._nonCompliantClauses, value))
                    return;

                _nonCompliantClauses = value;
                NotifyOfPropertyChange("NonCompliantClauses");
            }
        }

        [DatabaseField]
        [JsonProperty("NCS")]
        public System.Collections.Generic.List<ComplianceSettingMessageData> NonCompliantSettings {
            get => _nonCompliantSettings;
            set {
                if (object.Equals(_nonCompliantSettings, value))
                    return;

                _nonCompliantSettings = value;
                NotifyOfPropertyChange("NonCompliantSettings");
            }
        }
    }
}
