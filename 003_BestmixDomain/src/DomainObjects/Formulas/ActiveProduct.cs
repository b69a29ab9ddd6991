/*
 * Defines a domain object identified by a single integer Key. Its DomainKey is built from Key
 * alone and it has no security key, so changing Key raises change notifications for both DomainKey
 * and Key.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public sealed class ActiveProduct : DomainObject
    {
        #region Properties
        [JsonIgnore] //do not use these properties with ObjectSerialisation
        public override string DomainKey => OverwritableObject.CreateDomainKey(Key);
        
        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        #region Key
        private int _key;

        [DomainKeyField(1)]
        public int Key
        {
            get => _key;

            set
            {
                // Setting the same value returns early, so no notifications are raised.
                if (_key == value)
                {
                    return;
                }

                _key = value;
                // DomainKey is computed from Key, so listeners are told of it as well.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Key");
            }
        }
        #endregion

        #endregion
    }
}
