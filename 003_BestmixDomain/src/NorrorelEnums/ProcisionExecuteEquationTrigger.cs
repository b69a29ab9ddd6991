/*
 * Sets when a Procision equation runs relative to optimization: never, before, after, or both. The
 * class is sealed and carries a translate token. Two static checks take a stored name string and
 * answer whether the equation runs before or after the optimization step.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public sealed class ProcisionExecuteEquationTrigger : NorrorelEnum, Norrorel.Framework.DomainObjectInterfaces.IHasTranslateToken
    {
        #region Enumeration
        [DefaultTranslation("No")]
        public static ProcisionExecuteEquationTrigger No;

        [DefaultTranslation("Before optimization")]
        public static ProcisionExecuteEquationTrigger BeforeOptimization;

        [DefaultTranslation("After optimization")]
        public static ProcisionExecuteEquationTrigger AfterOptimization;

        [DefaultTranslation("Before and after optimization")]
        public static ProcisionExecuteEquationTrigger BeforeAndAfterOptimization;

        #endregion

        #region members
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion members

        public static new ProcisionExecuteEquationTrigger GetByName(string name)
        {
            return (ProcisionExecuteEquationTrigger)GetByName<ProcisionExecuteEquationTrigger>(name);
        }
        public static new System.Collections.Generic.List<ProcisionExecuteEquationTrigger> GetAll()
        {
            return GetAll<ProcisionExecuteEquationTrigger>();
        }

        /// <summary>
        /// True for BeforeOptimization and BeforeAndAfterOptimization. For No or AfterOptimization
        /// it is false. It reads both members' Name, so they must be set before the call.
        /// </summary>
        public static bool ExecuteBeforeOptimization(string name)
        {
            return BeforeOptimization.Name == name || BeforeAndAfterOptimization.Name == name ? true : false;
        }

        /// <summary>
        /// Mirrors the check above: true for AfterOptimization or BeforeAndAfterOptimization, false
        /// for No and BeforeOptimization. The combined member makes both checks true at once.
        /// </summary>
        public static bool ExecuteAfterOptimization(string name)
        {
            return AfterOptimization.Name == name || BeforeAndAfterOptimization.Name == name ? true : false;
        }
    }
}
