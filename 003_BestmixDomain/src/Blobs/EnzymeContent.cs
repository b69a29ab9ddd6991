/*
 * Wraps a collection of enzyme inclusion rates. The constructor assigns an empty collection, so
 * the property starts non-null. Replacing it with the same instance is ignored, and replacing it
 * with another instance raises a change notification.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class EnzymeContent : BlobObject
    {
        #region FIELDS

        private EnzymeInclusionRateCollection _enzymeInclusionRates;

        #endregion FIELDS

        #region PROPERTIES
        [JsonProperty("EnzymeInclusionRates"), DatabaseField]
        public EnzymeInclusionRateCollection EnzymeInclusionRates
        {
            get { return _enzymeInclusionRates; }
            set
            {
                #region NEW VALUE = PREVIOUS VALUE
                // Only assigning a different collection notifies. Changes made inside the current
                // collection do not pass through here.
                if (Equals(_enzymeInclusionRates, value))
                    return;
                #endregion NEW VALUE = PREVIOUS VALUE

                _enzymeInclusionRates = value;

                NotifyOfPropertyChange(() => EnzymeInclusionRates);
            }

        }

        #endregion PROPERTIES

        public EnzymeContent()
        {
            // Goes through the setter, so constructing the object raises one EnzymeInclusionRates
            // notification.
            EnzymeInclusionRates = new EnzymeInclusionRateCollection();
        }
    }
}
