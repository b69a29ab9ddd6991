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
    /// Origin held per customer; its security key follows CustomerId alone, so access is granted
    /// per customer rather than per ingredient.
    /// </summary>
    public class IngredientCustomerOrigin : IngredientOrigin
    {
        #region Functions

        /// <summary>
        /// Always the customer type, regardless of SiteId, unlike the base which infers the type
        /// from which id is -1.
        /// </summary>
        public override NorrorelDomainType GetMappedDomainType()
        {
            return BestmixDomainType.IngredientCustomerOrigin;
        }

        #endregion

        #region Properties

        #region CustomerId

        private int _customerId; //field for CustomerId

        [ProtectedField] //editable?
        [DomainKeyField(3)] //is domainkey ?
        [RequiredField] //is required ?
        [DatabaseField] //load from / save to DB
        [AlwaysAvailableField] //show this field always in GridView/FilterView, also when a query does not contain this field, for example DeriveParameter-queries
        [FieldToken("Field_Customer")] //resourcetoken for localization
        public override int CustomerId
        {
            get { return _customerId; }

            set
            {
                // Equal values return early, so no change notifications fire for a no-op
                // assignment.
                if (_customerId == value)
                {
                    return;
                }

                _customerId = value;
                // SecurityKey is derived from CustomerId, so listeners must refresh it whenever
                // the id changes.
                NotifyOfPropertyChange("SecurityKey"); //fields SecurityKey are defined to change when the field CustomerId has changed
                // This override raises DomainKey and Customer itself, as the base setter does,
                // because it stores the value in its own field.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("CustomerId"); //visually notify
            }
        }

        /// <summary>
        /// This key is used to persist security when the domain object is no longer available
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(CustomerId);

        #endregion

        #endregion
    }
}
