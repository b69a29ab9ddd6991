/*
 * Builds the swing section of an animal type editor from three child tab view models that share
 * one visual-value helper. It registers them as items with the material tab active first. When an
 * entity opens, it forwards the entity to each tab, awaiting each one before starting the next.
 */
namespace Bestmix.Frontend.ViewModels.Management
{
    using System.Threading.Tasks;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Frontend.ViewModels.Base;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.TranslateTokens;
    using Bestmix.Frontend.ViewModels.Helpers.Swing;

    /// <summary>
    /// Represents the swing part of an animal type, made up of a material tab,
    /// a nutrient tab and an external material tab.
    /// </summary>
    public class AnimalTypeSwingViewModel : EditViewModelPartBase<AnimalType>
    {
        private readonly AnimalTypeSwingMaterialTabViewModel _materialTabViewModel;
        private readonly AnimalTypeSwingNutrientTabViewModel _nutrientTabViewModel;
        private readonly AnimalTypeSwingExternalMaterialTabViewModel _externalMaterialTabViewModel;

        public AnimalTypeSwingViewModel(AnimalTypeSwingVisualValueHelper swingVisualValueHelper, ApplicationSettings applicationSettings)
        {
            // Only the material tab also receives the application settings; the nutrient and
            // external material tabs get just the shared helper.
            _materialTabViewModel = new(swingVisualValueHelper, applicationSettings);
            _nutrientTabViewModel = new(swingVisualValueHelper);
            _externalMaterialTabViewModel = new(swingVisualValueHelper);

            Items.Add(_materialTabViewModel);
            Items.Add(_nutrientTabViewModel);
            Items.Add(_externalMaterialTabViewModel);

            ActiveItem = _materialTabViewModel;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Swing;

        protected override async Task OnAfterEntityOpen()
        {
            // The tabs open in sequence, so the nutrient and external material tabs start only
            // after the material tab's open has completed.
            await _materialTabViewModel.OnAfterEntityOpen(Entity);
            await _nutrientTabViewModel.OnAfterEntityOpen(Entity);
            await _externalMaterialTabViewModel.OnAfterEntityOpen(Entity);
        }
    }
}
