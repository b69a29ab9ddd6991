/*
 * Defines the six equation contexts as a translatable, display-ordered NorrorelEnum that is
 * visible to COM and linked to the scripting EquationContextType through the ScriptTypeName
 * attribute. Each instance carries a TranslateToken and a nullable DisplaySequence to satisfy
 * IHasTranslateToken and IHasDisplaySequence. Lookup goes through GetByName; unlike several
 * sibling enums, this class declares no GetAll helper.
 */
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Scripting.Common.Enums;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Represents a bestmix equation context.
    /// </summary>
    [ComVisible(true)]
    [ScriptTypeName("EquationContextType", typeof(EquationContextType))]
    public class BestmixEquationContext : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        /// <summary>
        /// Display sequences run 1 to 6 in declaration order, so the contexts sort as listed here.
        /// </summary>
        [DefaultTranslation("Requirements")]
        [DisplaySequence(1)]
        public static BestmixEquationContext Requirements;
        [DefaultTranslation("Evaluation")]
        [DisplaySequence(2)]
        public static BestmixEquationContext Evaluation;
        [DefaultTranslation("Financial")]
        [DisplaySequence(3)]
        public static BestmixEquationContext Financial;
        [DefaultTranslation("Optimization")]
        [DisplaySequence(4)]
        public static BestmixEquationContext Optimization;
        [DefaultTranslation("FeedingSheet")]
        [DisplaySequence(5)]
        public static BestmixEquationContext FeedingSheet;
        /// <summary>
        /// Undefined is declared as an ordinary member and takes the last display position, after
        /// every real context.
        /// </summary>
        [DefaultTranslation("Undefined")]
        [DisplaySequence(6)]
        public static BestmixEquationContext Undefined;

        /// <summary>
        /// Gets or sets TranslateToken.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Gets or sets DisplaySequence.
        /// </summary>
        public double? DisplaySequence { get; set; }

        /// <summary>
        /// Gets the <see cref="BestmixEquationContext"/> instance by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static BestmixEquationContext GetByName(string name) => GetByName<BestmixEquationContext>(name);
    }
}
