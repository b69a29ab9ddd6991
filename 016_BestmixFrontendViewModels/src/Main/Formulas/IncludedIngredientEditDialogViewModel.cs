/*
 * Opens an ingredient that is included in a formula in its own dialog, reusing the ingredient edit
 * view. The constructor records the owning formula's site and loads the window setting.
 * OnViewLoaded fetches the ingredient by id and opens it only if the fetch returns one. Save
 * validates first, then runs the base save while a reentry flag blocks overlapping saves, and
 * reports the outcome through IsIngredientChanged.
 */
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Ingredients;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    [UseViewFrom(typeof(IngredientEditViewModel))]
    public class IncludedIngredientEditDialogViewModel : IngredientEditViewModel, IHasWindowUserSetting
    {
        /// <summary>
        /// Set from each completed save's result, so it reflects only the latest save.
        /// </summary>
        private bool _isIngredientChanged;
        private readonly Formula _mainFormula;
        private readonly int _includedIngredientId;
        private readonly string _ingredientOverlayDescription;
        /// <summary>
        /// True while a base save is running, so a second Save call during that time returns false
        /// without saving.
        /// </summary>
        private bool _alreadySaved;
        private Ingredient _ingredient;

        public bool IsIngredientChanged
        {
            get { return _isIngredientChanged; }
            set
            {
                if (_isIngredientChanged == value) { return; }
                _isIngredientChanged = value;
                OnPropertyChanged(nameof(IsIngredientChanged));
            }
        }

        public IncludedIngredientEditDialogViewModel(Formula mainFormula, int includedIngredientId, string ingredientOverlayDescription)
        {
            _mainFormula = mainFormula;
            _includedIngredientId = includedIngredientId;
            _ingredientOverlayDescription = ingredientOverlayDescription;
            IsOpenedFromWithinFormula = true;
            FormulaSiteId = mainFormula.SiteId;
            
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Ingredient_Edit_IncludedIngredient, 800, 600);
        }

        public override async Task OnViewLoaded()
        {
            // The fetched object is kept for DisplayToken, which needs its code and display value.
            _ingredient = await ApiClient.Get<Ingredient>(_includedIngredientId);
            if (_ingredient != null)
            {
                await OpenEntity(_includedIngredientId);
            }
        }

        public override async Task<bool> Save()
        {
            // Errors from an earlier attempt are cleared so that only this validation's errors
            // count.
            Entity.FieldErrors.Clear();

            await Validator.Validate(Entity);

            if (HasValidationErrors)
            {
                ShowSaveFailedMessage(Entity);
                return false;
            }

            // Checked after validation, so an overlapping call still validates and shows errors
            // but never starts a second save.
            if (_alreadySaved)
                return false;

            _alreadySaved = true;

            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this)) {
                var hasSaved = await base.Save();
                _alreadySaved = false;
                IsIngredientChanged = hasSaved;

                return hasSaved;
            }
        }

        /// <summary>
        /// Without an overlay description the ingredient's display value is shown. Otherwise its
        /// code is joined with the overlay: code ABC and overlay Wet give ABC - Wet.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => (string.IsNullOrWhiteSpace(_ingredientOverlayDescription) ? _ingredient?.DisplayValue : _ingredient?.Code + " - " + _ingredientOverlayDescription).AsToken();

    }
}
