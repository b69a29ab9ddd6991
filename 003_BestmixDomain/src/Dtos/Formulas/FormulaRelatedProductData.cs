/*
 * Carries one product's data alongside a formula: its composition, its current and historical
 * analysis values, the price shown for each, its version and creation time, and a flag for manual
 * analysis. It has no behavior.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaRelatedProductData
    {
        public List<ProductCompositionValue> ProductComposition { get; set; }
        public List<ProductAnalysisValue> ProductAnalysis { get; set; }
        public List<ProductAnalysisValue> HistoricalProductAnalysis { get; set; }
        public bool AllowManualAnalysis { get; set;}
        public double? VisualProductPrice { get; set; }
        public double? VisualHistoricalProductPrice { get; set; }
        public int ProductVersion { get; set; }
        public DateTime ProductCreatedOn { get; set; }
    }
}
