/*
 * A key/value pair identified only by its Key, which forms the domain key; it has no security key.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainObjects.System
{
    public class Session : DomainObject
    {
        private string key;
        private string value;

        [DomainKeyField(1)]
        [DatabaseField]
        public string Key
        {
            get => key;
            set
            {
                // Static string.Equals treats null and null as equal, so clearing an already-null
                // key raises nothing.
                if (string.Equals(key, value))
                {
                    return;
                }

                key = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Key");
            }
        }

        [DatabaseField]
        public string Value
        {
            // Inside the getter there is no parameter, so value here is the field.
            get => value;
            set
            {
                // this.value is the field and value is the setter's incoming argument.
                if (string.Equals(this.value, value))
                {
                    return;
                }

                this.value = value;
                NotifyOfPropertyChange("Value");
            }
        }
        
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(Key);

        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;
    }
}
