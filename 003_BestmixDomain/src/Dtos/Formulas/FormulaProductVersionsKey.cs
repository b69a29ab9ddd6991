/*
 * Value key of code, site and customer. Default struct equality compares all three fields, and a
 * copy is made on every assignment.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public struct FormulaProductVersionsKey
    {
        /// <summary>
        /// The initializers set null and 0, which match default(FormulaProductVersionsKey), so both
        /// ways of making an empty key agree.
        /// </summary>
        public FormulaProductVersionsKey() { }

        public FormulaProductVersionsKey(string code, int siteId, int customerId)
        {
            this.Code = code;
            this.SiteId = siteId;
            this.CustomerId = customerId;
        }

        public string Code { get; set; } = null;
        public int SiteId { get; set; } = 0;
        public int CustomerId { get; set; } = 0;
    }
}
