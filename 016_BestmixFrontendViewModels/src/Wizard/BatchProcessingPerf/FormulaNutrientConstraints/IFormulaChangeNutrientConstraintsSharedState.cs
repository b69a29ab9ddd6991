/*
 * Generic shared state for changing formula nutrient constraints in batch, on top of configuration
 * and pending changes. TDomainObject must be a domain object class, and TListObject must be its
 * code-and-description list object that also has a site and a customer. The NutrientSelection rows
 * are typed by the same pair, and UseConstraintsOfNutrientId may be null.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientConstraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints
{
    public interface IFormulaChangeNutrientConstraintsSharedState<TDomainObject, TListObject>
        : ISharedConfiguration, ISharedPendingChanges
        where TDomainObject : class, IDomainObject
        where TListObject : ListObjectWithCodeDesc<TDomainObject>, IHasSite, IHasCustomer
    {
        int? UseConstraintsOfNutrientId { get; set; }
        bool ShowValuesOnEndProduct { get; set; }

        List<BatchProcessingFormulaChangeNutrientConstraintsRow<TDomainObject, TListObject>> NutrientSelection { get; set; }
    }
}
