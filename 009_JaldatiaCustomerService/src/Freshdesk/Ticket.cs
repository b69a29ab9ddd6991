/*
 * Defines the body of the JSON ticket request: Ticket's properties map to Freshdesk field names
 * through JsonProperty, and CustomFields nests product and area under custom_fields.
 */
using Newtonsoft.Json;

namespace Jaldatia.CustomerService.Freshdesk
{
    internal class Ticket
    {
        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("email")]
        public string email { get; set; }

        [JsonProperty("subject")]
        public string subject { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("custom_fields")]
        public CustomFields custom_fields { get; set; }

        /// <summary>
        /// Declared as an int, so it is always written, including -1.
        /// </summary>
        [JsonProperty("product_id")]
        public int product_id { get; set; }

        [JsonProperty("priority")]
        public int priority { get; set; }
    }

    internal class CustomFields
    {
        /// <summary>
        /// Takes area first and product second, which is the order the caller passes them in.
        /// </summary>
        public CustomFields(string _area, string product)
        {
            area = _area;
            cf_product = product;
        }
        [JsonProperty("area")]
        public string area { get; set; }

        [JsonProperty("cf_product")]
        public string cf_product { get; set; }
    }
}
