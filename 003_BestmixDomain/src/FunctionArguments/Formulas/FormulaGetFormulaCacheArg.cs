/*
 * Carries a typed id and a composition list for a formula cache request. Both are getter-only, are
 * set once by the constructor, are kept by reference and are not checked for null.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas {
    public class FormulaGetFormulaCacheArg : CustomFunctionArgument {
        public FormulaGetFormulaCacheArg (NorrorelTypedId norrorelTypedId, List<CompositionValueWithCustomerSite> composition) {
            NorrorelTypedId = norrorelTypedId;
            Composition = composition;
        }
        public NorrorelTypedId NorrorelTypedId { get;}
        public List<CompositionValueWithCustomerSite> Composition { get; }
    }
}
