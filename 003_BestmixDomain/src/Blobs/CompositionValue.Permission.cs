using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// The row states FormulaHelper.RemoveFormulaMaterialsWithoutPermission reads: whether a row holds a material,
    /// whether it is fixed, whether it is the filler material or a fixed row whose value came from the filler-material
    /// options, and its premix type.
    /// </summary>
    public sealed partial class CompositionValue
    {
        private bool _isFixed;
        private bool _isFillerMaterial;
        private bool _fixedValueFromFillerMaterialOptions;
        private string _premixTypeName;

        /// <summary>
        /// A row holds a material when it names a material type.
        /// </summary>
        [JsonIgnore]
        public bool IsMaterial => !string.IsNullOrEmpty(MaterialTypeName);

        [JsonProperty("IsFixed")]
        public bool IsFixed
        {
            get => _isFixed;
            set
            {
                if (_isFixed == value) return;
                _isFixed = value;
                NotifyOfPropertyChange(nameof(IsFixed));
            }
        }

        [JsonProperty("IsFillerMaterial")]
        public bool IsFillerMaterial
        {
            get => _isFillerMaterial;
            set
            {
                if (_isFillerMaterial == value) return;
                _isFillerMaterial = value;
                NotifyOfPropertyChange(nameof(IsFillerMaterial));
            }
        }

        /// <summary>
        /// Set when the row's fixed value was taken from the filler-material options.
        /// </summary>
        [JsonProperty("FixedValueFromFillerMaterialOptions")]
        public bool FixedValueFromFillerMaterialOptions
        {
            get => _fixedValueFromFillerMaterialOptions;
            set
            {
                if (_fixedValueFromFillerMaterialOptions == value) return;
                _fixedValueFromFillerMaterialOptions = value;
                NotifyOfPropertyChange(nameof(FixedValueFromFillerMaterialOptions));
            }
        }

        public bool HasFixedValueFromFillerMaterialOptions() => FixedValueFromFillerMaterialOptions;

        [JsonProperty("PremixTypeName")]
        public string PremixTypeName
        {
            get => _premixTypeName;
            set
            {
                if (_premixTypeName == value) return;
                _premixTypeName = value;
                NotifyOfPropertyChange(nameof(PremixTypeName));
            }
        }
    }
}
