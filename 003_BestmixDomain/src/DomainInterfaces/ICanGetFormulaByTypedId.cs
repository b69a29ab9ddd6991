/*
 * Lets a caller resolve a NorrorelTypedId to its formula, returned as the shared RecipeBase type.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Exceptions;
using System.ComponentModel.Design;
using Norrorel.Framework;

namespace Bestmix.Domain.DomainInterfaces;

public interface ICanGetFormulaByTypedId
{
    RecipeBase GetFormula(NorrorelTypedId typedId);
}
