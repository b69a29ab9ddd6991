/*
 * Names two solver choices, Scip and Gurobi, as static fields of a NorrorelEnum-derived class
 * whose default display texts are lowercase. GetByName and GetAll are typed wrappers that hide the
 * base members with new and forward to the generic NorrorelEnum lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixNonLinearSolver: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("scip")]
        public static BestmixNonLinearSolver Scip;

        [DefaultTranslation("gurobi")]
        public static BestmixNonLinearSolver Gurobi;

        public NorrorelTranslateToken TranslateToken { get; set; }
        
        public new static BestmixNonLinearSolver GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixNonLinearSolver>(name);
        }

        public new static List<BestmixNonLinearSolver> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixNonLinearSolver>();
        }
    }
}
