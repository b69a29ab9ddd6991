/*
 * Pairs product masters with formula product versions. The constructor stores both lists as given,
 * and the parameterless form leaves them null.
 */
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaGetProductMastersAndVersionsResult
    {
        public FormulaGetProductMastersAndVersionsResult() { }

        public FormulaGetProductMastersAndVersionsResult(List<ProductMaster> productMasters, List<FormulaProductVersion> productVersions)
        {
            this.ProductMasters = productMasters;
            this.ProductVersions = productVersions;
        }

        public List<ProductMaster> ProductMasters { get; set; }
        public List<FormulaProductVersion> ProductVersions { get; set; }
    }
}
