/*
 * All versions for one code, site and customer. A HashSet collapses duplicate numbers, and the
 * constructor stores the given set without copying it.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaProductVersions
    {
        public FormulaProductVersions()
        {
        }

        public FormulaProductVersions(string code, int siteId, int customerId, HashSet<int> versions)
        {
            this.Code = code;
            this.SiteId = siteId;
            this.CustomerId = customerId;
            this.Versions = versions;
        }

        public string Code { get; set; }
        public int SiteId { get; set; }
        public int CustomerId { get; set; }
        public HashSet<int> Versions { get; set; }
    }
}
