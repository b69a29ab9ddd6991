/*
 * Validates LookupTable entities with the default rules plus maximum length checks on parameter
 * values, measured against the full parameter list given to the constructor.
 */
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Validators
{
    public class LookupTableValidator : Validator<LookupTable>
    {
        public LookupTableValidator(ICanExecuteApiFunction canExecuteApiFunction, IList<ListParameter> allParameters) : base(canExecuteApiFunction)
        {
            AddDefaultRules(true);
            
            // The input and result values of every row are merged into one list to check; Union
            // drops entries that are equal under default equality.
            this.AddParameterValueMaxLengthRules(x => x.Parameters.ParameterValues,
                entity => entity.Parameters.ParameterValues
                .SelectMany(x => x.InputParameterValues)
                    .Union(entity.Parameters.ParameterValues
                        .SelectMany(x => x.ResultParameterValues)).ToList<IHasParameterValue>(), allParameters);
        }
    }
}
