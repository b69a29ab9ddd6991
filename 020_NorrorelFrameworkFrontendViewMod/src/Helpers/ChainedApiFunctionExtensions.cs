/*
 * Builds a fluent chain of API functions, each with optional arguments, starting from a view
 * model, and sends the whole chain as one call. The extension method creates the chain with its
 * first function. Each later ChainFunction call appends to the same collection. Execute composes
 * one argument from the collection and runs ChainFunctionExecutors on the given entity through the
 * view model.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Norrorel.Framework.Frontend.ViewModels.Helpers
{
    public static class ChainedApiFunctionExtensions
    {
        public static ChainedApiFunction ChainFunction(this ViewModelBase viewModel, NorrorelApiFunction apiFunction, FunctionArgument? arguments = null)
        {
            return new ChainedApiFunction(viewModel, apiFunction, arguments);
        }
    }

    public class ChainedApiFunction
    {
        private readonly ViewModelBase _viewModel;
        /// <summary>
        /// Execute never clears this collection, so a second Execute sends every function added so
        /// far again.
        /// </summary>
        private readonly ApiFunctionWithArgumentCollection _chainedFunctions = new ApiFunctionWithArgumentCollection();

        public ChainedApiFunction(ViewModelBase viewModel, NorrorelApiFunction apiFunction, FunctionArgument? arguments = null)
        {
            _viewModel = viewModel;
            _chainedFunctions.Add(apiFunction, arguments);
        }

        public ChainedApiFunction ChainFunction(NorrorelApiFunction apiFunction, FunctionArgument? arguments = null)
        {
            _chainedFunctions.Add(apiFunction, arguments);
            // Returns the same instance so calls can be strung together.
            return this;
        }

        public async Task<FunctionResponse> Execute(IDomainObject entity)
        {
            FunctionArgument chainedFunctionArgument = _chainedFunctions.ComposeChainedFunctionArgument();
            
            FunctionResponse result = await _viewModel.ExecuteFunction(
                NorrorelApiFunction.ChainFunctionExecutors, 
                entity, 
                chainedFunctionArgument);
            
            return result;
        }
    }
}
