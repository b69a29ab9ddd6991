/*
 * A list-level projection of a session, identified only by its Key string, which also serves as
 * its display value and the basis of its domain key.
 */
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.System;
using Newtonsoft.Json;

namespace Norrorel.Framework.ListObjects
{
    public class ListSession : ListObject<DomainObjects.System.Session>
    {
        private string key;

        public string Key
        {
            get { return key; }
            set
            {
                // The check is ordinal and case-sensitive, and an equal value raises no
                // notifications.
                if (string.Equals(key, value, StringComparison.Ordinal))
                {
                    return;
                }
                key = value;
                // DisplayValue and DomainKey are both derived from Key, so they are notified along
                // with it.
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Key");
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            get { return Key; }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Key); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return Constants.SECURITYKEYNONE; }
        }
    }
}
