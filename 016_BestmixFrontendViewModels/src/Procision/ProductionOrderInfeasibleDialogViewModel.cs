/*
 * Backs a resizable dialog for a production order in which the user picks a relaxation: nutrient
 * constraints, an extended relaxation, or none. Each choice method stores a SubOptimal value and
 * then calls TryCloseAsync, so SubOptimal already holds the choice when closing runs. Closing
 * through the CloseDialog delegate instead records the passed bool in DialogResult and resets
 * SubOptimal to None. HasNutrientRelaxation and IsExtendedRelaxationVisisble are taken from the
 * constructor arguments and exposed for binding, and the window setting is fetched under a fixed
 * key during construction.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Procision
{
    public class ProductionOrderInfeasibleDialogViewModel : ViewModelBase, IDialog
    {
        private ProductionOrder _entity;
        private List<DialogButton> _dialogButtons;
        private bool _dialogResult;
        private bool _isResizable;
        private Func<bool, Task> _closeDialog;
        private NorrorelImage _icon;
        private WindowUserSetting _windowUserSetting;
        private SubOptimal _subOptimal;
        private bool _hasNutrientRelaxation;
        private bool _isExtendedRelaxationVisible;

        public ProductionOrder Entity
        {
            get => _entity;
            // Besides Entity itself, DisplayToken and AutomationId are raised, because both are
            // computed from the entity on every read and have no backing field of their own.
            private set
            {
                if (Equals(_entity, value))
                    return;

                _entity = value;
                OnPropertyChanged(() => DisplayToken);
                OnPropertyChanged(() => AutomationId);
                OnPropertyChanged(() => Entity);
            }
        }

        public List<DialogButton> DialogButtons
        {
            get => _dialogButtons;
            set
            {
                if (Equals(_dialogButtons, value))
                    return;

                _dialogButtons = value;
                OnPropertyChanged(() => DialogButtons);
            }
        }

        public bool DialogResult
        {
            get => _dialogResult;
            set
            {
                if (_dialogResult == value)
                    return;

                _dialogResult = value;
                OnPropertyChanged(() => DialogResult);
            }
        }

        public bool IsResizable
        {
            get => _isResizable;
            set
            {
                if (_isResizable == value)
                    return;

                _isResizable = value;
                OnPropertyChanged(() => IsResizable);
            }
        }

        public Func<bool, Task> CloseDialog
        {
            get => _closeDialog;
            set
            {
                if (Equals(_closeDialog, value))
                    return;

                _closeDialog = value;
                OnPropertyChanged(() => CloseDialog);
            }
        }

        public NorrorelImage Icon
        {
            get => _icon;
            set
            {
                if (Equals(_icon, value))
                    return;

                _icon = value;
                OnPropertyChanged(() => Icon);
            }
        }

        /// <summary>
        /// Builds the title from the entity's mapped domain type name, lowercased by the
        /// UI-language capitalization helper, plus the entity's CodeAndDescription; the translated
        /// name is read null-conditionally, but Entity itself is read directly and so must already
        /// be set.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken
        {
            get { return BestmixToken.UiLabel_Optimize.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.CodeAndDescription); }
        }

        public override string AutomationId
        {
            get
            {
                // Derived from DisplayToken, so it follows every change of Entity.
                return AutomationIdHelper.GetAutomationIdForDialog(DisplayToken);
            }
        }

        public WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            private set
            {
                if (Equals(_windowUserSetting, value))
                    return;

                _windowUserSetting = value;
                OnPropertyChanged(() => WindowUserSetting);
            }
        }

        /// <summary>
        /// None is the starting value and also the value left after closing through CloseDialog or
        /// NoRelaxation; only NutrientRelaxation and ExtendedRelaxation leave another value.
        /// </summary>
        public SubOptimal SubOptimal
        {
            get => _subOptimal;
            set
            {
                if (_subOptimal == value)
                    return;

                _subOptimal = value;
                OnPropertyChanged(() => SubOptimal);
            }
        }

        public bool HasNutrientRelaxation
        {
            get => _hasNutrientRelaxation;
            set
            {
                if (_hasNutrientRelaxation == value)
                    return;

                _hasNutrientRelaxation = value;
                OnPropertyChanged(() => HasNutrientRelaxation);
            }
        }

        public bool IsExtendedRelaxationVisisble
        {
            get => _isExtendedRelaxationVisible;
            set
            {
                if (_isExtendedRelaxationVisible == value)
                    return;

                _isExtendedRelaxationVisible = value;
                OnPropertyChanged(() => IsExtendedRelaxationVisisble);
            }
        }

        public ProductionOrderInfeasibleDialogViewModel(ProductionOrder entity, bool hasNutrientRelaxation, bool hasFunctionSuboptimalExtendedOptimize)
        {
            // Entity is assigned first, so the DisplayToken and AutomationId notifications it
            // raises can already read the entity.
            Entity = entity;
            SubOptimal = SubOptimal.None;
            HasNutrientRelaxation = hasNutrientRelaxation;
            IsExtendedRelaxationVisisble = hasFunctionSuboptimalExtendedOptimize;
            IsResizable = true;
            // Whatever bool the caller passes ends up in DialogResult, and SubOptimal is forced
            // back to None, so closing this way never reports a relaxation choice.
            CloseDialog = async result =>
            {
                DialogResult = result;
                SubOptimal = SubOptimal.None;
                await TryCloseAsync();
            };

            Icon = BestmixImage.Optimize;
            // The stored window setting is looked up under a key shared by every instance of this
            // dialog, and is created with the given numbers when none exists yet.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.ProductionOrder_Infeasible, 1100, 150);
        }

        public async void NutrientRelaxation()
        {
            // SubOptimal is set before awaiting TryCloseAsync so the choice is in place while
            // closing runs; unlike CloseDialog, DialogResult is left unchanged.
            SubOptimal = SubOptimal.NutrientConstraints;
            await TryCloseAsync();
        }

        public async void ExtendedRelaxation()
        {
            // Same order as NutrientRelaxation, reporting the extended relaxation instead.
            SubOptimal = SubOptimal.ProcisionExtended;
            await TryCloseAsync();
        }

        /// <summary>
        /// Explicitly closes with None, the same result as dismissing through
        /// CloseDialog.
        /// </summary>
        public async void NoRelaxation()
        {
            SubOptimal = SubOptimal.None;
            await TryCloseAsync();
        }
    }
}
