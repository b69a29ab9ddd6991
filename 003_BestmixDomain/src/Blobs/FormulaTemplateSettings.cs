/*
 * Holds six settings collections for a formula template: tabs, sub tabs, composition and analysis
 * grid columns, intermediate screen properties and sub-recipe template selections. It is a blob
 * object whose properties are marked as database fields and serialized under short JSON keys. The
 * constructor assigns a fresh empty collection to each property through its setter, so a new
 * instance does not start with a null collection. Each setter compares with object.Equals and,
 * only on a difference, stores the value and raises a change notification for that property alone.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Maps the TSETTING field of the FORMULATEMPLATE table
    /// </summary>
    public class FormulaTemplateSettings : BlobObject
    {
        #region Fields

        /// <summary>
        /// TabSettings and SubTabSettings share one collection type but get separate instances in
        /// the constructor, so editing one's items leaves the other untouched.
        /// </summary>
        private TabSettingCollection _tabSettings;
        private TabSettingCollection _subTabSettings;
        private GridColumnSettingCollection _compositionGridSettings;
        private GridColumnSettingCollection _analysisGridSettings;
        private FormPropertySettingCollection _intermediateScreenSettings;
        private SubRecipeTemplatesSelectionValueCollection _subRecipeTemplates;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor to initialize all properties
        /// </summary>
        public FormulaTemplateSettings()
        {
            // Going through the setters raises a notification for each property during
            // construction, because every field starts null and a new collection is not equal to
            // null.
            TabSettings = new TabSettingCollection();
            SubTabSettings = new TabSettingCollection();
            CompositionGridSettings = new GridColumnSettingCollection();
            AnalysisGridSettings = new GridColumnSettingCollection();
            IntermediateScreenSettings = new FormPropertySettingCollection();
            SubRecipeTemplates = new SubRecipeTemplatesSelectionValueCollection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the default tab properties defined on formula template level 
        /// </summary>
        [DatabaseField]
        [JsonProperty("TBS")]
        public TabSettingCollection TabSettings
        {
            get => _tabSettings;

            set
            {
                // object.Equals returns true for the same reference or two nulls and otherwise
                // defers to the collection's own Equals. Reassigning the same instance raises
                // nothing, and adding or removing items inside a collection raises no notification
                // from this class.
                if (Equals(_tabSettings, value)) return;
                _tabSettings = value;
                NotifyOfPropertyChange(nameof(TabSettings));
            }
        }

        /// <summary>
        /// Gets or sets the default sub tab properties defined on formula template level 
        /// </summary>
        [DatabaseField]
        [JsonProperty("STS")]
        public TabSettingCollection SubTabSettings
        {
            get => _subTabSettings;

            set
            {
                if (Equals(_subTabSettings, value)) return;
                _subTabSettings = value;
                NotifyOfPropertyChange(nameof(SubTabSettings));
            }
        }

        /// <summary>
        /// The composition and analysis grids use the same column settings type but are stored and
        /// serialized separately under CGS and AGS.
        /// </summary>
        [DatabaseField]
        [JsonProperty("CGS")]
        public GridColumnSettingCollection CompositionGridSettings
        {
            get => _compositionGridSettings;

            set
            {
                if (Equals(_compositionGridSettings, value)) return;
                _compositionGridSettings = value;
                NotifyOfPropertyChange(nameof(CompositionGridSettings));
            }
        }

        [DatabaseField]
        [JsonProperty("AGS")]
        public GridColumnSettingCollection AnalysisGridSettings
        {
            get => _analysisGridSettings;

            set
            {
                if (Equals(_analysisGridSettings, value)) return;
                _analysisGridSettings = value;
                NotifyOfPropertyChange(nameof(AnalysisGridSettings));
            }
        }

        [DatabaseField]
        [JsonProperty("ISS")]
        public FormPropertySettingCollection IntermediateScreenSettings
        {
            get => _intermediateScreenSettings;

            set
            {
                if (Equals(_intermediateScreenSettings, value)) return;
                _intermediateScreenSettings = value;
                NotifyOfPropertyChange(nameof(IntermediateScreenSettings));
            }
        }

        /// <summary>
        /// No setter guards against null, so assigning null here is stored and notified; readers
        /// cannot rely on the constructor's empty default afterwards.
        /// </summary>
        [DatabaseField]
        [JsonProperty("SRT")]
        public SubRecipeTemplatesSelectionValueCollection SubRecipeTemplates
        {
            get => _subRecipeTemplates;

            set
            {
                if (Equals(_subRecipeTemplates, value)) return;
                _subRecipeTemplates = value;
                NotifyOfPropertyChange(nameof(SubRecipeTemplates));
            }
        }

        #endregion
    }
}
