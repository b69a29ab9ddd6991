/*
 * Routes stocklist edit operations through the edit view model while keeping them tied to one
 * shared state object. Header form customization is handed straight on, an entity refresh resets
 * the shared state, and shared functions run against the view model's current entity with that
 * state attached to their argument.
 */
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Stocklists;

namespace Bestmix.Frontend.ViewModels.Main.Stocklists
{
    public class StocklistViewModelHelper
    {
        private readonly StocklistEditViewModel _shellViewModel;
        private readonly StocklistSharedState _sharedState;

        public StocklistViewModelHelper(StocklistEditViewModel shellViewModel, StocklistSharedState sharedState)
        {
            _shellViewModel = shellViewModel;
            _sharedState = sharedState;
        }


        public StocklistChangeManagement ChangeManagement => this._sharedState.ChangeManagement;

        public Task CustomizeHeaderFormContext(NorrorelFormContext<Stocklist> formContext)
        {
            return this._shellViewModel.CustomizeHeaderFormContext(formContext);
        }

        public Task OnAfterEntityRefresh()
        {

            // The reset task is returned so callers can await it after a refresh.
            return this._sharedState.Reset();


        }

        public async Task<FunctionResponse> ExecuteFunctionPassingSharedState(NorrorelSharedFunction sharedFunction,
            FunctionArgument arg = null)
        {
            // A missing argument is replaced with a new one so the shared state can still be
            // attached.
            arg ??= new FunctionArgument();

            var entity = this._shellViewModel.Entity;

            // This overwrites any pass-through object the caller had already set.
            arg.PassThroughObject = this._sharedState;

            return await this._shellViewModel.ExecuteSharedFunction(sharedFunction, entity, arg);

        }
    }
}
