/*
 * Settings blob wrapping one collection of product master detail setting values; after
 * construction the collection is never null, because both constructors create an empty one first.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ProductMasterDetailSettings : BlobObject
    {
        #region POLA PRYWATNE

        private ProductMasterDetailsSettingValueCollection _settingValues;

        #endregion

        #region KONSTRUKTORY

        public ProductMasterDetailSettings()
        {
            SettingValues = new ProductMasterDetailsSettingValueCollection();
        }

        public ProductMasterDetailSettings(IEnumerable<ProductMasterDetailsSettingValue> settingValues) : this()
        {
            // Runs after this() has created the empty collection, so the given values are appended
            // to it.
            SettingValues.AddRange(settingValues);
        }

        #endregion

        #region WŁASNOŚCI PUBLICZNE

        [DatabaseField]
        [JsonProperty("SV")]
        public ProductMasterDetailsSettingValueCollection SettingValues
        {
            get => _settingValues;
            set
            {
                // object.Equals returns early for the same instance or for two nulls; otherwise
                // the collection's own Equals decides.
                if (object.Equals(_settingValues, value)) return;

                _settingValues = value;
                this.NotifyOfPropertyChange("SettingValues");
            }
        }



        #endregion
    }
}
