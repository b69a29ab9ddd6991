/*
 * Holds the state that the nutrient deviation wizard steps share: the configuration with the
 * object selections, the rows chosen as the nutrient selection, and a pending-changes flag. It is
 * generic over the domain and list object types.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientDeviation
{
    public class
        FormulaNutrientDeviationSharedState<TDomainObject, TListObject> : IFormulaNutrientDeviationSharedState<
        TDomainObject, TListObject>
        where TDomainObject : class, IDomainObject
        where TListObject : ListObjectWithCodeDesc<TDomainObject>, IHasSite, IHasCustomer
    {
        public bool HasPendingChanges { get; set; }
        public Configuration Configuration { get; set; }

        /// <summary>
        /// Starts as an empty list, so a reader that runs before any selection is made gets no rows
        /// instead of null.
        /// </summary>
        public List<BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>> NutrientSelection
        {
            get;
            set;
        } = new List<BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>>();
    }
}
