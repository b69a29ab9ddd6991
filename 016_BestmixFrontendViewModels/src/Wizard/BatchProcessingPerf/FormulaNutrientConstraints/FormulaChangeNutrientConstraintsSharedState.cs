/*
 * Holds the state shared across the nutrient constraint wizard steps: the selected nutrient rows,
 * the nullable UseConstraintsOfNutrientId, the end-product display flag, a pending-changes flag
 * and the wizard configuration.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientConstraints;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints
{
    public class FormulaChangeNutrientConstraintsSharedState<TDomainObject, TListObject> :
        IFormulaChangeNutrientConstraintsSharedState<TDomainObject, TListObject>
        where TDomainObject : class, IDomainObject
        where TListObject : ListObjectWithCodeDesc<TDomainObject>, IHasSite, IHasCustomer
    {
        /// <summary>
        /// Starts as an empty list, so callers can project over it without a null check.
        /// </summary>
        public List<BatchProcessingFormulaChangeNutrientConstraintsRow<TDomainObject, TListObject>> NutrientSelection { get; set; } = new();
        public int? UseConstraintsOfNutrientId { get; set; }
        public bool ShowValuesOnEndProduct { get; set; }
        public bool HasPendingChanges { get; set; }
        public Configuration Configuration { get; set; }
    }
}
