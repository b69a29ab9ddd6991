/*
 * Recipe variant of a script formula-project value, exposed to scripts under the type name
 * "Recipe".
 */
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Dtos.Projects
{
    [ScriptTypeName("Recipe")]
    public class ScriptRecipeProjectRecipeValue : ScriptFormulaProjectFormulaValue
    {
        /// <inheritdoc />
        public override string DomainSubTypeName { get; set; }
    }
}
