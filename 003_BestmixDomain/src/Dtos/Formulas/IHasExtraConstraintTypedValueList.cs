/*
 * Exposes a domain key alongside a settable list of typed extra-constraint values.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas;

public interface IHasExtraConstraintTypedValueList
{
    string DomainKey { get; }
    List<ExtraConstraintTypedValue> VisualValues { get; set; }
}
