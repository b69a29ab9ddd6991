/*
 * Wraps the list of exported lot quantity values passed to the function. The list is stored by
 * reference and stays settable.
 */
#nullable disable
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Lots;

    public sealed class LotExportedQuantityValueArg : CustomFunctionArgument
    {
        public LotExportedQuantityValueArg(List<LotExportedQuantityValue> lotExportedQuantityValues)
        {
            LotExportedQuantityValues = lotExportedQuantityValues;
        }

        public List<LotExportedQuantityValue> LotExportedQuantityValues { get; set; }
    }
