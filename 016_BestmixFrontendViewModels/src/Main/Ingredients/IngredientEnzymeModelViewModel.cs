/*
 * Shows and edits which enzyme model the edited ingredient uses for each animal type.
 * OnInitialized runs the base initialization and then builds the grid. The grid has an animal type
 * lookup column and an enzyme model column, whose options are fetched once from the API and
 * narrowed to the ingredient's enzyme type. Rows are read from the ingredient's EnzymeModels. A
 * selection change is sent through the SetIngredientEnzymeModel API function.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    public class IngredientEnzymeModelViewModel : EditViewModelPartBase<Ingredient>, IIngredientEnzymeModelViewModel
    {
        public override  NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_EnzymeInformation;

        /// <summary>
        /// Null when the parent view model is of another type; the grid setup dereferences it, so
        /// this part expects to sit under an IngredientEditViewModel.
        /// </summary>
        public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

       private NorrorelGridContext<IngredientEnzymeModel> _enzymeModelPerAnimalTypeGridContext;
        public NorrorelGridContext<IngredientEnzymeModel> EnzymeModelPerAnimalTypeGridContext
        {
            get => _enzymeModelPerAnimalTypeGridContext;
            set
            {
                // Returns early on an equal value, so no change notification is raised when
                // nothing changed.
                if (Equals(_enzymeModelPerAnimalTypeGridContext, value))
                    return;
                _enzymeModelPerAnimalTypeGridContext = value;
                OnPropertyChanged(nameof(EnzymeModelPerAnimalTypeGridContext));
            }
        }

        public IngredientEnzymeModelViewModel()
        {
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Built only after base initialization completes, because the grid setup reads Entity
            // and the parent view model.
            EnzymeModelPerAnimalTypeGridContext = await CreateEnzymeModelPerAnimalTypeGridContext();
        }
        

        #region Enzyme Model Per Animal Type --------------------------------------------------------

        private async Task<NorrorelGridContext<IngredientEnzymeModel>> CreateEnzymeModelPerAnimalTypeGridContext()
        {

            var gridContext = new NorrorelGridContext<IngredientEnzymeModel>(); 
           
            gridContext
               .AddSubEntityLookupEditFields(enzModel => enzModel.AnimalType);
            
            // The full enzyme model list is loaded once here; the filter below narrows which
            // entries the lookup offers.
            var enzymeModels = await ApiClient
                .GetListObjects<ListEnzymeModel>()
                .ConfigureAwait(false);
            
            gridContext.AddFieldForeignKeyLookup(this, 
                BestmixToken.Field_EnzymeModel, 
                enzModel => enzModel.EnzymeModel, 
                enzymeModels, 
                new NorrorelFilter<ListEnzymeModel>(x => x.DomainSubTypeName, Entity.EnzymeType.GetCorrespondingEnzymeModelType().Name), 
                null,
                onSelectItemChanged: OnEnzymeModelEdited)
                .WithWidthInPixels(250)
                .WithIsRequired(false);

            // A delegate, so each evaluation reads the current Entity.EnzymeModels rather than a
            // collection captured at build time.
            gridContext.DynamicItems = () => Entity.EnzymeModels;

            // The settings key is the generic overview-grid key for IngredientEnzymeModel, wrapped
            // by the parent's user template key.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<IngredientEnzymeModel>()));

            return gridContext;
        }

        private async Task OnEnzymeModelEdited(IngredientEnzymeModel arg1, ListEnzymeModel arg2)
        {
            var ingredientEnzymeModel = arg1;
            // A cleared selection gives a null id, which is passed on unchanged in the argument.
            var enzymeModelId = arg2?.Id;

            var arg = new SetIngredientEnzymeModelArg(ingredientEnzymeModel.AnimalTypeId, enzymeModelId);

            // The edited row's animal type id and the selected model id are sent, with Entity as
            // the target of the function.
            await ExecuteFunction(ApiFunction.SetIngredientEnzymeModel, Entity, arg);
        }


        #endregion ----------------------------------------------------------

    }
}
