/*
 * Wraps an included recipe for a report. Its code, description, customer, site and report version
 * are read straight from IncludedEntity and kept out of JSON. Only the composition and analysis
 * sections are serialized, and both start as empty instances.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportSubFormula
    {
        /// <summary>
        /// Every pass-through property below yields null while IncludedEntity is unset.
        /// </summary>
        [JsonIgnore]
        public RecipeBase IncludedEntity { get; set; }
        [JsonIgnore]
        public string Code => IncludedEntity?.Code;

        [JsonIgnore]
        public Norrorel.Framework.Blobs.MultiLanguageText Description => IncludedEntity?.Description;

        [JsonIgnore]
        public Domain.ListObjects.ListCustomer CustomerForReport => IncludedEntity?.CustomerForReport;

        [JsonIgnore]
        public Domain.ListObjects.ListSite Site => IncludedEntity?.Site;

        [JsonIgnore]
        public int? ReportVersion => IncludedEntity?.ReportVersion;

        /// <summary>
        /// The section is initialised so consumers get an empty section rather than null when
        /// nothing is filled in.
        /// </summary>
        [ReportDataSourceCategory("Composition")]
        public ReportRecipeBaseComposition ReportComposition { get; set; } = new ReportRecipeBaseComposition();

        [ReportDataSourceCategory("Analysis")]
        public ReportFormulaAnalysis ReportAnalysis { get; set; } = new ReportFormulaAnalysis();
    }
}
