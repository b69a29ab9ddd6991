/*
 * Validates a RationProject using only the rules FormulaProjectValidator builds from the template
 * and data language; no ration-specific rules are added.
 */
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Bestmix.Business.Validators.Common;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Validators
{
    public class RationProjectValidator : FormulaProjectValidator<RationProject>
    {
        /// <summary>
        /// All arguments are passed unchanged to the base constructor.
        /// </summary>
        public RationProjectValidator(ICanExecuteApiFunction canExecuteApiFunction, FormulaProjectTemplate template, int? dataLanguageId) : base(canExecuteApiFunction, template, dataLanguageId)
        {
        }
    }
}
