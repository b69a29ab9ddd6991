/*
 * Carries the tenant server settings list together with whether the EULA is signed and its URL.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.DomainObjects.Dtos
{
    public class GetTenantsResult
    {
        public List<TenantServerSettings> TenantServerSettingsList { get; set; }

        public bool EulaSigned { get; set; }
        public string EulaUrl { get; set; }
    }
}
