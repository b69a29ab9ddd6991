using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    /// <summary>
    /// A rule is broken when Predicate returns true for the row, and it is checked again only when
    /// one of the triggering properties changes.
    /// </summary>
    public class ValidatorRule : INorrorelGridFieldRule
    {
        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="ruleId">ruleId used for message</param>
        /// <param name="predicate">function with CurrentRow as parameter, return true if the validationRule is broken</param>
        /// <param name="triggeringProperties">all properties on the CurrentRow which result may change the validations results. Validations are performed if one of this properties have been changed</param>
        /// <param name="errorMessage">error message for translation</param>
        public ValidatorRule(string ruleId, Func<object, bool> predicate,
            IList<string> triggeringProperties, NorrorelTranslateToken errorMessage)
        {
            // Id, triggering properties and message must not be null; the predicate is not
            // checked, so a null predicate is only found when the rule runs.
            RuleId = ruleId ?? throw new ArgumentNullException(nameof(RuleId));
            Predicate = predicate;
            TriggeringProperties = triggeringProperties ?? throw new ArgumentNullException(nameof(TriggeringProperties));
            ErrorMessage = errorMessage ?? throw new ArgumentNullException(nameof(ErrorMessage));
        }

        public string RuleId { get; }

        public Func<object, bool> Predicate { get; }

        /// <summary>
        /// Never set here, so it is always null.
        /// </summary>
        public IList<string>? DecoratedProperties { get; }
        public IList<string> TriggeringProperties { get; }

        public NorrorelTranslateToken ErrorMessage { get; }
    }
}
