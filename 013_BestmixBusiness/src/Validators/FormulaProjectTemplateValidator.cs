/*
 * Validator for FormulaProjectTemplate and its subtypes. It adds the default rules, then the rules
 * that AddParameterValueMaxLengthRules builds for the template's ParameterSelections, using the
 * parameter list supplied by the caller.
 */
using System.Collections.Generic;
using System.Linq;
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
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Validators.Common;

namespace Bestmix.Business.Validators
{
	public class FormulaProjectTemplateValidator<T> : Validator<T> where T : FormulaProjectTemplate, new()
	{
		public FormulaProjectTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction,
			IList<ListParameter> allParameters) : base(canExecuteApiFunction)
		{
			AddDefaultRules();

			// The second lambda casts to FormulaProjectTemplate and copies the selections into a
			// List<IHasParameterValue>, so the shared helper can read them next to allParameters.
			this.AddParameterValueMaxLengthRules(x => x.ParameterSelections, x => ((FormulaProjectTemplate)x).ParameterSelections.ToList<IHasParameterValue>(), allParameters);
		}
	}
}
