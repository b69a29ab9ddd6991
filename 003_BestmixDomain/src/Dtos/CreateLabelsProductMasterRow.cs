/*
 * Holds one selectable product master row, with its selection state, its product master id and
 * whether recipe label settings are in use. Each setter returns early on an unchanged value and
 * otherwise raises a property change. ProductMaster is looked up from ProductMasterId on every
 * read rather than stored.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Linq;

namespace Bestmix.Domain.Dtos
{
    public class CreateLabelsProductMasterRow : OverwritableObjectWithListObjects
    {
        private bool _select;
        private int _productMasterId;
        private bool _hasRecipeLabelSettings;

        public CreateLabelsProductMasterRow(int productMasterId, RecipeLabelSettingsValueCollection recipeLabelSettingsValues)
        {
            // Rows start selected.
            Select = true;
            ProductMasterId = productMasterId;
            // True only when the collection exists and at least one value has Use set; null or
            // empty gives false.
            HasRecipeLabelSettings = recipeLabelSettingsValues != null && recipeLabelSettingsValues.Any(x => x.Use);
        }

        public bool Select
        {
            get { return _select; }
            set
            {
                if (_select == value){ return; }

                _select = value;
                NotifyOfPropertyChange(nameof(Select));
            }
        }

        public int ProductMasterId
        {
            get { return _productMasterId; }
            set
            {
                if (_productMasterId == value){ return; }

                _productMasterId = value;
                // ProductMaster is computed from this id, so its change is raised too and
                // listeners re-read it.
                NotifyOfPropertyChange(nameof(ProductMaster));
                NotifyOfPropertyChange(nameof(ProductMasterId));
            }
        }

        /// <summary>
        /// Left out of JSON because it is only a lookup by ProductMasterId.
        /// </summary>
        [JsonIgnore]
        public ListProductMaster ProductMaster { get { return GetListObject<ListProductMaster>(ProductMasterId, true); } }

        public bool HasRecipeLabelSettings
        {
            get { return _hasRecipeLabelSettings; }
            set
            {
                if (_hasRecipeLabelSettings == value) { return; }

                _hasRecipeLabelSettings = value;
                NotifyOfPropertyChange(nameof(HasRecipeLabelSettings));
            }
        }
    }
}
