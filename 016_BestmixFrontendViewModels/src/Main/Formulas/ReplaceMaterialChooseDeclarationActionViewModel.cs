/*
 * View model for a dialog that asks how a material replacement should apply to declarations: to
 * all occurrences, to this one only, or not at all. The constructor picks the message token from a
 * domain type name and sets the icon, resizing and a stored window setting. ForAll, ForThis and No
 * each set ChosenAction and then close the dialog. The CloseDialog delegate records the dialog
 * result, resets the action to No and closes. The caller reads ChosenAction once the dialog has
 * closed.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;

using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class ReplaceMaterialChooseDeclarationActionViewModel : ViewModelBase, IDialog
    {
        #region Fields

        private DeclarationReplaceAction _chosenAction;
        private NorrorelTranslateToken _replaceMessageToken;
        private Norrorel.Framework.UserSettings.Controls.WindowUserSetting _windowUserSetting;
        private List<DialogButton> _dialogButtons;
        private bool _dialogResult;
        private bool _isResizable;
        private Func<bool, Task> _closeDialog;
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Button_ReplaceMaterials;
        
        #endregion

        #region Properties

        public override NorrorelImage Image => Bestmix.Domain.NorrorelEnums.BestmixImage.Recipe;

        /// <summary>
        /// Like the other properties here, it raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public DeclarationReplaceAction ChosenAction
        {
            get => _chosenAction;
            set
            {
                if (_chosenAction == value)
                    return;
                _chosenAction = value;
                OnPropertyChanged(nameof(ChosenAction));
            }
        }
        public NorrorelTranslateToken ReplaceMessageToken
        {
            get => _replaceMessageToken;
            set
            {
                if (Equals(_replaceMessageToken, value))
                    return;
                _replaceMessageToken = value;
                OnPropertyChanged(nameof(ReplaceMessageToken));
            }
        }

        public Norrorel.Framework.UserSettings.Controls.WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            private set
            {
                if (Equals(_windowUserSetting, value)) return;
                _windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }
        public List<DialogButton> DialogButtons
        {
            get => _dialogButtons;
            set
            {
                if (Equals(_dialogButtons, value)) return;
                _dialogButtons = value;
                OnPropertyChanged(nameof(DialogButtons));
            }
        }
        public bool DialogResult
        {
            get => _dialogResult;
            set
            {
                if (_dialogResult == value) return;
                _dialogResult = value;
                OnPropertyChanged(nameof(DialogResult));
            }
        }
        public bool IsResizable
        {
            get => _isResizable;
            set
            {
                if (_isResizable == value) return;
                _isResizable = value;
                OnPropertyChanged(nameof(IsResizable));
            }
        }

        public Func<bool, Task> CloseDialog
        {
            get => _closeDialog;
            set
            {
                if (Equals(_closeDialog, value)) return;
                _closeDialog = value;
                OnPropertyChanged(nameof(CloseDialog));
            }
        }

        private NorrorelImage _icon;

        public NorrorelImage Icon
        {
            get => _icon;
            set
            {
                if (Equals(_icon, value)) return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }
        #endregion

        #region Constructor

        public ReplaceMaterialChooseDeclarationActionViewModel(string bestmixDomainTypeName)
        {
            IsResizable = true;

            // Any close through this delegate, whatever its result, sets ChosenAction to No. It
            // therefore overrides any choice made earlier.
            CloseDialog = async result =>
            {
                DialogResult = result;
                ChosenAction = DeclarationReplaceAction.No;
                await TryCloseAsync();
            };

            Icon = BestmixImage.Recipe;

            // Only the exact, case-sensitive names Ingredient, Recipe and Product are matched. Any
            // other name leaves ReplaceMessageToken unset.
            switch (bestmixDomainTypeName)
            {
                case "Ingredient":
                    ReplaceMessageToken = BestmixToken.UILabel_ReplaceIngredientImpact;
                    break;
                case "Recipe":
                case "Product":
                    ReplaceMessageToken = BestmixToken.UILabel_ReplaceFormulaImpact;
                    break;
            }

            // Get-or-create, so an existing stored setting for this key is reused. The given
            // values are only used when a new setting is created.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                                    Domain.NorrorelEnums.UserSettingKey.Formula_ReplaceDeclaration, 1100, 150);
        }

        #endregion Constructor

        #region Functions

        /// <summary>
        /// Returns void, unlike ForThis and No, so a caller cannot await the close.
        /// </summary>
        public async void ForAll()
        {
            ChosenAction = DeclarationReplaceAction.ForAllOccurrences;
            await TryCloseAsync();
        }

        public async Task ForThis()
        {
            ChosenAction = DeclarationReplaceAction.ForThisOccurrence;
            await TryCloseAsync();
        }

        /// <summary>
        /// Same outcome as closing through CloseDialog, except that DialogResult is left unchanged.
        /// </summary>
        public async Task No()
        {
            ChosenAction = DeclarationReplaceAction.No;
            await TryCloseAsync();
        }

        #endregion Functions
    }
}
