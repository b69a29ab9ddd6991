/*
 * One version number for a code, site and customer. The parameterless constructor leaves Code null
 * and the numbers at 0.
 */
using System;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaProductVersion
    {
        public FormulaProductVersion()
        {
        }

        public FormulaProductVersion(string code, int siteId, int customerId, int version)
        {
            this.Code = code;
            this.SiteId = siteId;
            this.CustomerId = customerId;
            this.Version = version;
        }

        public string Code { get; set; }
        public int SiteId { get; set; }
        public int CustomerId { get; set; }
        public int Version { get; set; }
    }
}
