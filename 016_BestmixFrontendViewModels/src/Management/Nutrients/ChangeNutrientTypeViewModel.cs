/*
 * Dialog for picking a new type for a nutrient. It shows the translated names of the sum, ratio
 * and quantitative types, hides the option for the type the nutrient already has, and keeps the
 * choice in NutrintType. The preselection starts as sum and switches to ratio when the nutrient is
 * already a sum. Confirm accepts with no checks, and the window is non-resizable, non-modern, and
 * stored under its own user-setting key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Nutrients
{
    public class ChangeNutrientTypeViewModel : DialogViewModelBase, ICanCancel, ICanConfirm
    {
        /// <summary>
        /// Default preselection, which the constructor may replace.
        /// </summary>
        private BestmixNutrientType _nutrintType = BestmixNutrientType.SumNutrient;
        private ListNutrient _currentNutrient;


        public ChangeNutrientTypeViewModel(ListNutrient selectedNutrient)
        {
            // Assigned through the property so that change notifications for the visibility flags
            // are raised.
            _selectedNutrient = selectedNutrient;

            // Keeps the preselection off the sum option, which SumVisible hides for a sum
            // nutrient.
            if (_selectedNutrient.IsSum)
            {
                NutrintType = BestmixNutrientType.RatioNutrient;
            }

            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.NutrientSet_ChangeNutrientType_Dialog, 450, 250);
            UseModernStyle = false;
            IsResizable = false;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ChangeNutrientType;
        public override NorrorelImage Image => NorrorelImage.Replace;

        public string SumNutrient => BestmixNutrientType.SumNutrient.TranslateToken.TokenTranslatedValue;

        public string RatioNutrient => BestmixNutrientType.RatioNutrient.TranslateToken.TokenTranslatedValue;

        public string QuantitativeNutrient => BestmixNutrientType.QuantitativeNutrient.TranslateToken.TokenTranslatedValue;

        /// <summary>
        /// Each flag is recomputed from _selectedNutrient on every read and hides the option
        /// matching the nutrient's current type.
        /// </summary>
        public bool SumVisible => !_selectedNutrient.IsSum;

        public bool RatioVisible => !_selectedNutrient.IsRatio;

        public bool QuantitativeVisible => !_selectedNutrient.IsQuantitative;

        public NorrorelTranslateToken NutrintTypeLabel => BestmixToken.UILabel_ChangeNutrientTypeLabel;

        public BestmixNutrientType NutrintType
        {
            get { return _nutrintType; }
            set
            {
                // Uses object.Equals and returns early so that setting the same type again raises
                // no notification.
                if (Equals(_nutrintType, value))
                {
                    return;
                }

                _nutrintType = value;
                OnPropertyChanged(nameof(NutrintType));
            }
        }

        /// <summary>
        /// A public property backed by _currentNutrient despite its field-style name. Changing it
        /// notifies all three visibility flags as well as itself.
        /// </summary>
        public ListNutrient _selectedNutrient
        {
            get { return _currentNutrient; }
            set
            {
                if (Equals(_currentNutrient, value))
                {
                    return;
                }

                _currentNutrient = value;
                OnPropertyChanged(nameof(SumVisible));
                OnPropertyChanged(nameof(RatioVisible));
                OnPropertyChanged(nameof(QuantitativeVisible));
                OnPropertyChanged(nameof(_selectedNutrient));
            }
        }

        /// <summary>
        /// Always reports success, and the chosen type remains available in NutrintType.
        /// </summary>
        public override Task<bool> Confirm()
        {
            return Task.FromResult(true);
        }
    }
}
