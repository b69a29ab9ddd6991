/*
 * Wraps the list of changed ingredient customer-overlay price entries; with no constructor, the
 * list starts null until assigned.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ExecuteIngredientPricelistCustomerOverlayPricesArg : CustomFunctionArgument
    {
        public List<IngredientPricelistCustomerOverlays> ChangedIngredients { get; set; }
    }
}
