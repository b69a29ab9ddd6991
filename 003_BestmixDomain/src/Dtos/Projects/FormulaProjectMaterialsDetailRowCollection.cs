/*
 * Observable collection of materials detail rows, with no members beyond its base.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Projects;

public class FormulaProjectMaterialsDetailRowCollection : NorrorelObservableCollection<FormulaProjectMaterialsDetailRow>
{
}
