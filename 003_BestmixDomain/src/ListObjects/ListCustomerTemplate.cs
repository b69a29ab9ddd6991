/*
 * Describes a customer template by code, description and folder, taking its domain key from Code
 * and its security key from FolderId, and adds no fields.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// Customer template object
    /// </summary>
    public sealed class ListCustomerTemplate : ListObjectWithCodeDescFolder<CustomerTemplate>
    {
        #region Properties

        /// <summary>
        /// Domain key of customer template
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Depends on FolderId alone, unlike ListCustomer, whose key also takes responsible and
        /// template ids.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #endregion
    }
}
