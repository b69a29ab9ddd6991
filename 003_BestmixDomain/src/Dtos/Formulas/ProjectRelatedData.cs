/*
 * Holds one formula project template as related data, typed to any FormulaProjectTemplate subclass
 * with a parameterless constructor.
 */
using Norrorel.Framework.DomainObjectInterfaces;

using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas;

public class ProjectRelatedData<TFormulaProjectTemplate> : IRelatedData
    where TFormulaProjectTemplate : FormulaProjectTemplate, new()
{
    public TFormulaProjectTemplate ProjectTemplate { get; set; }
}
