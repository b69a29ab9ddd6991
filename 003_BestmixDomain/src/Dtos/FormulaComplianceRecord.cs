using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos {

    /// <summary>
    /// Compliance result of one formula against one framework; the fields with JSON names travel in
    /// the blob, while the blocked flag and description only live on the instance.
    /// </summary>
    public class FormulaComplianceRecord : BlobObject {
        private int cus;
        private string cut;
        private bool cuu;
        private string cuv;
        private System.Collections.Generic.List<ComplianceMessageData> cuw;
        private System.Collections.Generic.List<ComplianceSettingMessageData> cux;

        [DatabaseField]
        [JsonProperty("CFID")]
        public int ComplianceFrameworkId {
            get => cus;
            set {
                if (cus == value)
                    return;

                // The framework list object is derived from this id, so its change is raised too
                // and bindings re-read it.
                cus = value;
                NotifyOfPropertyChange("ComplianceFramework");
                NotifyOfPropertyChange("ComplianceFrameworkId");
            }
        }

        /// <summary>
        /// Resolved on each read from the id and kept out of JSON, so only the id is stored.
        /// </summary>
        [JsonIgnore]
        public Bestmix.Domain.ListObjects.ListComplianceFramework ComplianceFramework =>
            GetListObject<Bestmix.Domain.ListObjects.ListComplianceFramework>(this.ComplianceFrameworkId, true);

        [DatabaseField]
        [JsonProperty("CLN")]
        public string ComplianceLevelName {
            get => cut;
            set {
                if (string.Equals(cut, value))
                    return;

                cut = value;
                NotifyOfPropertyChange("ComplianceLevelName");
            }
        }

        /// <summary>
        /// Has no database or JSON attribute, so a stored record comes back with false here.
        /// </summary>
        public bool ComplianceFrameworkIsBlocked {
            get => cuu;
            set {
                if (cuu == value)
                    return;

                cuu = value;
                NotifyOfPropertyChange("ComplianceFrameworkIsBlocked");
            }
        }

        public string ComplianceFrameworkDescription {
            get => cuv;
            set {
                if (string.Equals(cuv, value))
                    return;

                cuv = value;
                NotifyOfPropertyChange("ComplianceFrameworkDescription");
            }
        }

        [DatabaseField]
        [JsonProperty("NCC")]
        public System.Collections.Generic.List<ComplianceMessageData> NonCompliantClauses {
            get => cuw;
            set {
                // Compares list references, not contents: changing items in place raises no
                // notification, only assigning another list does.
                if (object.Equals(this.cuw, value))
                    return;

                cuw = value;
                NotifyOfPropertyChange("NonCompliantClauses");
            }
        }

        [DatabaseField]
        [JsonProperty("NCS")]
        public System.Collections.Generic.List<ComplianceSettingMessageData> NonCompliantSettings {
            get => cux;
            set {
                if (object.Equals(cux, value))
                    return;

                cux = value;
                NotifyOfPropertyChange("NonCompliantSettings");
            }
        }
    }
}
