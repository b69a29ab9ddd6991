/*
 * Layout settings blob for production order screens: tab settings, column settings for three
 * separate grids (material composition, lot composition and analyses) and form property settings.
 * All five are database fields serialized under short JSON keys. A freshly constructed instance
 * starts with an empty collection in each of them rather than null.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ProductionOrderTemplateSettings : BlobObject
    {
        #region POLA PRYWATNE

        private TabSettingCollection _tabSettings;
        /// <summary>
        /// CompositionMaterialGridSettings is read and written under "CIGS", so the JSON key does
        /// not follow the property's initials; renaming the key would leave existing JSON for this
        /// property unread.
        /// </summary>
        private GridColumnSettingCollection _compositionMaterialGridSettings;
        private GridColumnSettingCollection _compositionLotGridSettings;
        private GridColumnSettingCollection _analysisGridSettings;
        private FormPropertySettingCollection _formPropertyScreenSettings;

        #endregion

        #region WLASNOSCI PUBLICZNE

        /// <summary>
        /// Ustawienia tab ow
        /// </summary>
        [DatabaseField]
        [JsonProperty("TBS")]
        public TabSettingCollection TabSettings
        {
            get => _tabSettings;
            set
            {
                // The early return avoids a notification when the same collection instance, or
                // null over null, is assigned again; for different instances the outcome depends
                // on the collection's Equals.
                if (Equals(_tabSettings, value)) return;
                _tabSettings = value;
                NotifyOfPropertyChange("TabSettings");
            }
        }
        /// <summary>
        /// Ustawienia grida skladu z materialami
        /// </summary>
        [DatabaseField]
        [JsonProperty("CIGS")]
        public GridColumnSettingCollection CompositionMaterialGridSettings
        {
            get => _compositionMaterialGridSettings;
            set
            {
                if (Equals(_compositionMaterialGridSettings, value)) return;
                _compositionMaterialGridSettings = value;
                NotifyOfPropertyChange("CompositionMaterialGridSettings");
            }
        }
        /// <summary>
        /// Ustawienia grida skladu dozowania z kompozycja
        /// </summary>
        [DatabaseField]
        [JsonProperty("CLGS")]
        public GridColumnSettingCollection CompositionLotGridSettings
        {
            get => _compositionLotGridSettings;
            set
            {
                if (Equals(_compositionLotGridSettings, value)) return;
                _compositionLotGridSettings = value;
                // Property names are passed as string literals rather than nameof, so renaming a
                // property means editing its literal too.
                NotifyOfPropertyChange("CompositionLotGridSettings");
            }
        }
        /// <summary>
        /// Ustawienia grida analiz
        /// </summary>
        [DatabaseField]
        [JsonProperty("AGS")]
        public GridColumnSettingCollection AnalysisGridSettings
        {
            get => _analysisGridSettings;
            set
            {
                if (Equals(_analysisGridSettings, value)) return;
                _analysisGridSettings = value;
                NotifyOfPropertyChange("AnalysisGridSettings");
            }
        }
        /// <summary>
        /// Ustawienia POW
        /// </summary>
        [DatabaseField]
        [JsonProperty("ISS")]
        public FormPropertySettingCollection FormPropertyScreenSettings
        {
            // The getter returns the stored instance itself, so callers that edit it change these
            // settings directly.
            get => _formPropertyScreenSettings;
            set
            {
                if (Equals(_formPropertyScreenSettings, value)) return;
                _formPropertyScreenSettings = value;
                NotifyOfPropertyChange("FormPropertyScreenSettings");
            }
        }
        #endregion

        #region KONSTRUKTORY
        /// <summary>
        /// Each assignment replaces a null field with a new collection, so constructing the object
        /// raises five change notifications, one per property.
        /// </summary>
        public ProductionOrderTemplateSettings()
        {
            TabSettings = new TabSettingCollection();
            CompositionMaterialGridSettings = new GridColumnSettingCollection();
            CompositionLotGridSettings = new GridColumnSettingCollection();
            AnalysisGridSettings = new GridColumnSettingCollection();
            FormPropertyScreenSettings = new FormPropertySettingCollection();
        }
        #endregion
    }
}
