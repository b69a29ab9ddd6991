/*
 * Registers required-value rules for a working data set's unit system, currency, data language,
 * price weight unit and interface language code, and nothing else.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Validators;

public class WorkingDataSetValidator : Validator<WorkingDataSet>
{
    public WorkingDataSetValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddRequiredRule(x => x.UnitSystemId);
        AddRequiredRule(x => x.UserSettingsCurrencyId);
        AddRequiredRule(x => x.DataLanguageId);
        AddRequiredRule(x => x.UserSettingsPriceWeightUnitId);
        AddRequiredRule(x => x.InterfaceLanguageCode);
    }
}
