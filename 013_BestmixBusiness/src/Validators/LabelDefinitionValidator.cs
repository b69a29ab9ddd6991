/*
 * Rejects label print settings whose thousand separator equals the decimal sign. The same check is
 * registered on both properties, so a conflict is reported against each field.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    /// <summary>
    /// The label definition validator <see cref="LabelDefinition"/>.
    /// </summary>
    public class LabelDefinitionValidator : Validator<LabelDefinition>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabelDefinitionValidator"/> class
        /// </summary>
        /// <param name="canExecuteApiFunction">can execute api Function</param>
        public LabelDefinitionValidator(ICanExecuteApiFunction canExecuteApiFunction)
            : base(canExecuteApiFunction)
        {
            this.AddDefaultRules();
            // A check bound to only one property would leave the other field unmarked when the two
            // clash.
            this.AddRule(x => x.PrintSettings.ThousandSeparator, ValidateDecimalSigns);
            this.AddRule(x => x.PrintSettings.DecimalSign, ValidateDecimalSigns);
        }

        #region Validations

        private TokenWithParameters ValidateDecimalSigns(LabelDefinition entity)
        {
            // Example: the same character for both settings returns NotUnique, while a comma and a
            // period pass.
            if (entity.PrintSettings.ThousandSeparator == entity.PrintSettings.DecimalSign)
            {
                return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
            }
            return null;
        }
        #endregion
    }
}
