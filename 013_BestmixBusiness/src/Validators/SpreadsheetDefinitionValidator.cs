/*
 * Validates spreadsheet definitions with nothing beyond the default rules added in the
 * constructor.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators;

public class SpreadsheetDefinitionValidator : Validator<SpreadsheetDefinition>
{
    public SpreadsheetDefinitionValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();
    }
}
