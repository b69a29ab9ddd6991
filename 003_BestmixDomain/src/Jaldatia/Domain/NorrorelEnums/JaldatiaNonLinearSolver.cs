using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Solver choices for non-linear problems. The default texts are lowercase solver names.
    /// </summary>
    public class JaldatiaNonLinearSolver: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("scip")]
        public static JaldatiaNonLinearSolver Scip;

        [DefaultTranslation("gurobi")]
        public static JaldatiaNonLinearSolver Gurobi;

        public NorrorelTranslateToken TranslateToken { get; set; }
        
        /// <summary>
        /// Typed wrapper over the base lookup by name.
        /// </summary>
        public new static JaldatiaNonLinearSolver GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaNonLinearSolver>(name);
        }

        /// <summary>
        /// Typed wrapper that returns every solver option.
        /// </summary>
        public new static List<JaldatiaNonLinearSolver> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaNonLinearSolver>();
        }
    }
}
