/*
 * Abstract base validator for FormulaTemplate types whose constructor registers only the
 * framework's default rules, leaving any further rules to derived validators.
 */
using System.Collections.Generic;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Validators.Common;

namespace Bestmix.Business.Validators
{
	public abstract class FormulaTemplateValidator<T> : Validator<T> where T : FormulaTemplate, new()
	{
		public FormulaTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction,
			IList<ListParameter> allParameters) : base(canExecuteApiFunction)
		{
			AddDefaultRules();
		}
	}
}
