using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs.FormulaTemplate;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Maps the BINFO field of the FORMULATEMPLATE table
    /// </summary>
    public class FormulaTemplateNutritionalInfoSettings : BlobObject
    {
        #region Fields

        private NutrientNutritionalInfoSettingCollection _nutrientInfoSettings;
        private ParameterNutritionalInfoSettingCollection _parameterInfoSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor to initialize the properties
        /// </summary>
        public FormulaTemplateNutritionalInfoSettings()
        {
            // Both collections start out non-null, so a new instance reports IsEmpty as true until
            // items are added.
            NutrientInfoSettings = new NutrientNutritionalInfoSettingCollection();
            ParameterInfoSettings = new ParameterNutritionalInfoSettingCollection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the default nutrient overriding properties defined on formula template level 
        /// </summary>
        [DatabaseField]
        [JsonProperty("NIFS")]
        public NutrientNutritionalInfoSettingCollection NutrientInfoSettings
        {
            get => _nutrientInfoSettings;

            set
            {
                // Equals here is object.Equals, so a new collection instance with the same
                // contents still counts as a change unless the collection type overrides Equals.
                if (Equals(_nutrientInfoSettings, value)) return;
                _nutrientInfoSettings = value;
                // IsEmpty depends on both collections, so it is announced whenever either one is
                // replaced. Changes inside a collection do not pass through this setter.
                NotifyOfPropertyChange(nameof(IsEmpty));
                NotifyOfPropertyChange(nameof(NutrientInfoSettings));
            }
        }

        /// <summary>
        /// Gets or sets the default parameter to use on formula nutritional info screen
        /// </summary>
        [DatabaseField]
        [JsonProperty("PIS")]
        public ParameterNutritionalInfoSettingCollection ParameterInfoSettings
        {
            get => _parameterInfoSettings;

            set
            {
                if (Equals(_parameterInfoSettings, value)) return;
                _parameterInfoSettings = value;
                NotifyOfPropertyChange(nameof(IsEmpty));
                NotifyOfPropertyChange(nameof(ParameterInfoSettings));
            }
        }

        /// <summary>
        /// Gets if the current blob is empty
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty => NutrientInfoSettings.IsNullOrEmpty() && ParameterInfoSettings.IsNullOrEmpty();

        #endregion
    }
}
