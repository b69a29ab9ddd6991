/*
 * Generic shared state for the formula nutrient deviation batch wizard. It holds only the
 * NutrientSelection rows, typed by a domain object and its list object, which must have a code, a
 * description, a site and a customer. It builds on configuration and pending changes.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientDeviation
{
    public interface IFormulaNutrientDeviationSharedState<TDomainObject, TListObject>
        : ISharedConfiguration, ISharedPendingChanges
        where TDomainObject : class, IDomainObject
        where TListObject : ListObjectWithCodeDesc<TDomainObject>, IHasSite, IHasCustomer
    {
        List<BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>> NutrientSelection { get; set; }
    }
}
