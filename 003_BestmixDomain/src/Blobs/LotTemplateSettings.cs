/*
 * Holds the tab, intermediate-screen and analysis grid settings of a lot template, each stored
 * under a short JSON key.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class LotTemplateSettings : BlobObject
    {
        #region Constructor

        public LotTemplateSettings()
        {
            // The collections are assigned through the setters, so each starts as a fresh empty
            // instance rather than null. Because the fields begin as null, each assignment passes
            // the equality check and raises a notification.
            TabSettings = new TabSettingCollection();
            IntermediateScreenSettings = new FormPropertySettingCollection();
            AnalysisSettings = new GridColumnSettingCollection();
        }

        #endregion Constructor
        #region Properties

        private TabSettingCollection _tabSettings;

        [DatabaseField]
        [JsonProperty("TBS")]
        public TabSettingCollection TabSettings
        {
            get => _tabSettings;
            set {
                // Assigning the same collection again is ignored. A different instance replaces
                // the old one whole and is announced. Null can be assigned, and readers then see
                // null.
                if (Equals(_tabSettings, value)) return;
                _tabSettings = value;
                NotifyOfPropertyChange(nameof(TabSettings));
            }
        }

        private FormPropertySettingCollection _intermediateScreenSettings;

        [DatabaseField]
        [JsonProperty("ISS")]
        public FormPropertySettingCollection IntermediateScreenSettings {
            get => _intermediateScreenSettings;
            set {
                if (Equals(_intermediateScreenSettings, value)) return;
                _intermediateScreenSettings = value;
                NotifyOfPropertyChange(nameof(IntermediateScreenSettings));
            }
        }

        private GridColumnSettingCollection _analysisSettings;

        [DatabaseField]
        [JsonProperty("AGS")]
        public GridColumnSettingCollection AnalysisSettings {
            get => _analysisSettings;
            set {
                if (Equals(_analysisSettings, value)) return;
                _analysisSettings = value;
                NotifyOfPropertyChange(nameof(AnalysisSettings));
            }
        }

        #endregion Properties
    }
}
