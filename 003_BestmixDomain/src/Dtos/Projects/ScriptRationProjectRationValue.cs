using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Dtos.Projects
{
    /// <summary>
    /// Exposed to scripts as "Ration". DomainSubTypeName is a plain stored value.
    /// </summary>
    [ScriptTypeName("Ration")]
    public class ScriptRationProjectRationValue : ScriptFormulaProjectFormulaValue
    {
        public override string DomainSubTypeName { get; set; }

        /// <summary>
        /// The partial ration of this ration, which the script Ration wraps as its PartialRation.
        /// </summary>
        public ScriptRationProjectRationValue PartialRation { get; set; }
    }
}
