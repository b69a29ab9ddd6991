/*
 * Identifies an overlay value by parent entity, customer and site, with an optional new id.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments
{
    public class SiteCustomerOverlayValueArg : CustomFunctionArgument
    {
        /// <summary>
        /// This parameterless constructor is marked for Json.NET, so deserialization fills the
        /// properties through their setters.
        /// </summary>
        [JsonConstructor]
        public SiteCustomerOverlayValueArg()
        {
        }

        public SiteCustomerOverlayValueArg(int parentEntityId, int customerId, int siteId, int newId)
        {
            ParentEntityId = parentEntityId;
            CustomerId = customerId;
            SiteId = siteId;
            NewId = newId;
        }

        /// <summary>
        /// NewId stays at its default of 0.
        /// </summary>
        public SiteCustomerOverlayValueArg(int parentEntityId, int customerId, int siteId)
        {
            ParentEntityId = parentEntityId;
            CustomerId = customerId;
            SiteId = siteId;
        }

        public int ParentEntityId { get; set; }
        public int CustomerId { get; set; }
        public int SiteId { get; set; }
        public int NewId { get; set; }
    }
}
