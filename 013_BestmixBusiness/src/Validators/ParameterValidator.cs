/*
 * Validates a Parameter by registering one rule per property in the constructor. Each rule method
 * returns a translate token describing the failure, or null when the property passes. Two rules
 * ask the API through the base class's CanExecuteApiFunction: one looks for another parameter with
 * the same equation code, the other has the server check the user expression. The remaining rules
 * run locally and depend on the value data type: unit and currency are required for some types,
 * and table cells are length-checked against the parameter list given at construction.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    public class ParameterValidator : Validator<Parameter>
    {
        /// <summary>
        /// Passed to AreParameterValueMaxLengthsValid when the cells of a table parameter are
        /// checked.
        /// </summary>
        private readonly IList<ListParameter> _allParameters;

        public ParameterValidator(ICanExecuteApiFunction canExecuteApiFunction, IList<ListParameter> allParameters) 
            : base(canExecuteApiFunction)
        {
            _allParameters = allParameters;
            
            AddDefaultRules();

            // EquationCode carries two rules: an invalid-character check and the uniqueness lookup
            // below.
            AddInvalidCharactersRule(x => x.EquationCode);
            AddRule(x => x.EquationCode, ValidateEquationCode);
            AddRule(x => x.UnitTypeName, ValidateUnitType);
            AddRule(x => x.CurrencyId, ValidateCurrency);
            AddRule(x => x.UserExpression, ValidateUserExpression);
            AddRule(x => x.TableValues, ValidateTableParameterRows);
        }

        private async Task<TokenWithParameters?> ValidateEquationCode(Parameter entity)
        {
            FunctionArgument argument = new FunctionArgument() { String = entity.EquationCode };
            FunctionResponse functionResponse = await CanExecuteApiFunction.ExecuteFunction(ApiFunction.GetParameterByEquationCode, entity, argument);
            // Null JSON means no parameter has this code. A match whose Id equals the entity's own
            // Id is the entity itself, as when an existing parameter is saved again, so only a
            // different Id counts as a duplicate.
            if (functionResponse.Result.Json != null && functionResponse.Result.Json.FromJson<Parameter>()!.Id != entity.Id)
            {
                return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
            }
            return null;
        }

        private TokenWithParameters? ValidateUnitType(Parameter entity)
        {
            // Numeric and Price parameters need a unit type; any other data type passes even when
            // UnitTypeName is null.
            if (entity.ValueDataTypeName == NorrorelDataType.Numeric.Name || entity.ValueDataTypeName == NorrorelDataType.Price.Name)
            {
                if (entity.UnitTypeName == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }
            return null;
        }

        private TokenWithParameters? ValidateCurrency(Parameter entity)
        {
            // Only Price parameters need a currency, so a Numeric parameter needs a unit but not a
            // currency.
            if (entity.ValueDataTypeName == NorrorelDataType.Price.Name)
            {
                if (entity.CurrencyId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }
            return null;
        }

        private async Task<TokenWithParameters?> ValidateUserExpression(Parameter entity)
        {
            FunctionArgument argument = new FunctionArgument().WithJsonObject(entity);
            FunctionResponse functionResponse = await CanExecuteApiFunction.ExecuteFunction(ApiFunction.ValidateParameterUserExpression, entity, argument);
            TokenWithParameters? token = null;
            // Null JSON from the server means the expression passed. Otherwise the reply is
            // deserialized into the token that is returned as the error.
            if (functionResponse.Result.Json != null)
            {
                token = functionResponse.Result.Json.FromJson<TokenWithParameters>();
            }

            return token;
        }

        private TokenWithParameters? ValidateTableParameterRows(Parameter entity)
        {
            // Only Table parameters are checked. The ParameterValues of all rows are flattened
            // into one list and checked in a single call, so 3 rows of 4 values give 12 cells.
            if (entity.ValueDataTypeName == NorrorelDataType.Table.Name)
            {
                List<IHasParameterValue> tableCells = entity.TableValues
                    .SelectMany(x => x.ParameterValues)
                    .ToList<IHasParameterValue>();
                
                if (!tableCells.AreParameterValueMaxLengthsValid(_allParameters))
                {
                    return new TokenWithParameters(NorrorelTranslateToken.MaxLengthExceeded);
                }
            }
            return null;
        }
    }
}
