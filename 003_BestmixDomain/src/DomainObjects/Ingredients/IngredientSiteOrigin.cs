#nullable enable

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Ingredients
{
    /// <summary>
    /// Origin held per site; its security key follows SiteId alone, so access is granted per site.
    /// </summary>
    public class IngredientSiteOrigin : IngredientOrigin
    {
        #region Functions

        /// <summary>
        /// Always the site type, without checking CustomerId.
        /// </summary>
        public override NorrorelDomainType GetMappedDomainType()
        {
            return BestmixDomainType.IngredientSiteOrigin;
        }

        #endregion

        #region Properties

        #region SiteId

        private int _siteId; //field for SiteId

        [ProtectedField] //editable?
        [DomainKeyField(2)] //is domainkey ?
        [RequiredField] //is required ?
        [DatabaseField] //load from / save to DB
        [AlwaysAvailableField] //show this field always in GridView/FilterView, also when a query does not contain this field, for example DeriveParameter-queries
        [FieldToken("Field_Site")] //resourcetoken for localization
        public override int SiteId
        {
            get { return _siteId; }

            set
            {
                if (_siteId == value)
                {
                    return;
                }

                // Stored in this class's own field, so the base setter does not run and DomainKey
                // and Site are raised here.
                _siteId = value;
                // SecurityKey is derived from SiteId, so listeners must refresh it whenever the id
                // changes.
                NotifyOfPropertyChange("SecurityKey"); //fields SecurityKey are defined to change when the field SiteId has changed
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("SiteId"); //visually notify
            }
        }

        /// <summary>
        /// This key is used to persist security when the domain object is no longer available
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(SiteId);

        #endregion

        #endregion
    }
}
