/*
 * Hosts the claim control window. It holds the recipe entity, a toggle between material and claim
 * views, and one child view model per view. Initialize must run after construction: it calls the
 * FormulaCalculateClaimControl shared function for the entity, deserializes the JSON result into
 * per-material claim values, and gives the same list to both children. InvalidateClaimControl can
 * first move both children to a new entity, then recalculates and pushes the fresh results to
 * both. Deactivating with close runs the close action at most once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ClaimControl;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Microsoft.VisualStudio.Services.Common;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ClaimControl
{
    public sealed class FormulaClaimControlViewModel : ViewModelBase, IHasWindowUserSetting, IFormulaClaimControlViewModel
    {
        #region private fields

        /// <summary>
        /// Passed unchanged to both child view models as the decimal count for composition numbers.
        /// </summary>
        private readonly int _compositionDecimals;
        private Action _closeAction;
        private RecipeBase _entity;
        private FormulaClaimControlConsCompMaterialViewModel _consCompMaterialViewModel;
        private FormulaClaimControlConsCompClaimViewModel _consCompClaimViewModel;
        private bool _isMaterialView;

        #endregion

        #region public properties
        /// <summary>
        /// The setter also raises DisplayToken, because the window title is built from the entity's
        /// domain type and display value.
        /// </summary>
        public RecipeBase Entity { get => _entity; private set { if (object.Equals(_entity, value)) return; _entity = value; OnPropertyChanged(nameof(DisplayToken)); OnPropertyChanged(nameof(Entity)); } }
        /// <summary>
        /// The claim control specific consolidated composition view model for the material view in the claim control window.
        /// </summary>
        public FormulaClaimControlConsCompMaterialViewModel ConsCompMaterialViewModel { get => _consCompMaterialViewModel; private set { if (Equals(_consCompMaterialViewModel, value)) return; _consCompMaterialViewModel = value; OnPropertyChanged(nameof(ConsCompMaterialViewModel)); } }
        /// <summary>
        /// The claim control specific consolidated composition view model for the claim view in the claim control window.
        /// </summary>
        public FormulaClaimControlConsCompClaimViewModel ConsCompClaimViewModel { get => _consCompClaimViewModel; private set { if (Equals(_consCompClaimViewModel, value)) return; _consCompClaimViewModel = value; OnPropertyChanged(nameof(ConsCompClaimViewModel)); } }
        /// <summary>
        /// The visual display token for the window 
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ClaimControl.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.DisplayValue);
        /// <summary>
        /// The visual image for the window
        /// </summary>
        public override NorrorelImage Image => BestmixImage.ClaimControl;

        /// <summary>
        /// Restored per domain type category, with 800 by 600 as the size used when no setting
        /// exists yet.
        /// </summary>
        public WindowUserSetting WindowUserSetting { get; }


        /// <summary>
        /// Currently shows the visual toggle state between material and claim view based on user actions.
        /// </summary>
        public bool IsMaterialView
        {
            get => _isMaterialView;
            set
            {
                // Both flags are raised because IsClaimView is derived from this field.
                if (_isMaterialView == value) return;

                _isMaterialView = value;
                OnPropertyChanged(nameof(IsClaimView));
                OnPropertyChanged(nameof(IsMaterialView));
            }
        }

        /// <summary>
        /// Currently shows the visual toggle state between claim and material view based on user actions.
        /// </summary>
        public bool IsClaimView
        {
            get => !IsMaterialView;
            set
            {
                // Setting IsClaimView stores the inverse in IsMaterialView, so the two flags can
                // never both be true.
                IsMaterialView = !value;
                OnPropertyChanged(nameof(IsClaimView));
            }
        }

        public ICommand CloseCommand { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Entity is set before the settings key is built because the key uses its mapped domain
        /// type. Both child view models stay null until Initialize runs.
        /// </summary>
        public FormulaClaimControlViewModel(RecipeBase entity, bool isClaimView, Action closeAction, int compositionDecimals)
        {
            _closeAction = closeAction;
            _compositionDecimals = compositionDecimals;
            CloseCommand = CommandBuilder.CreateAsync(async _ => await TryCloseAsync());
            Entity = entity;
            IsMaterialView = !isClaimView;
            var userSettingKey = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_ClaimControlWindow.Name);
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey, 800, 600);
        }
        #endregion

        #region Overrides

        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();
            // These notifications are raised again once the view exists, so bindings show the
            // toggle state that was set in the constructor.
            NotifyOfPropertyChange("IsMaterialView");
            NotifyOfPropertyChange("IsClaimView");
        }

        #endregion

        #region public methods

        /// <summary>
        /// Initialize all the view models
        /// </summary>
        public async Task Initialize(FormulaClaimControlConsolidatedCompositionTabData consolidatedCompositionTabData)
        {
            var calculateClaimControlResponse = await ExecuteSharedFunction(SharedFunction.FormulaCalculateClaimControl, Entity);
            // The calculated result arrives as JSON and is deserialized into one entry per
            // material.
            var consCompClaimValues = calculateClaimControlResponse.Result.Json.FromJson<List<ClaimControlConsCompClaimValue>>();
            // Both children receive the same list instance and the same tab data.
            ConsCompMaterialViewModel = new FormulaClaimControlConsCompMaterialViewModel(Entity, consolidatedCompositionTabData, consCompClaimValues, _compositionDecimals);
            ConsCompClaimViewModel = new FormulaClaimControlConsCompClaimViewModel(Entity, consolidatedCompositionTabData, consCompClaimValues, _compositionDecimals);
        }


        /// <summary>
        /// Requires Initialize to have run, because both children are used directly. When
        /// invalidateEntity is false, the entity argument is ignored and the current Entity is
        /// recalculated.
        /// </summary>
        public async Task InvalidateClaimControl(bool invalidateEntity, RecipeBase entity)
        {
            if(invalidateEntity)
            {
                Entity = entity;
                // The children are moved to the new entity before the recalculation, so the
                // results below land on the new entity's claim value rows.
                ConsCompMaterialViewModel.UpdateEntity(Entity);
                ConsCompClaimViewModel.UpdateEntity(Entity);
            }

            var calculateVispradFillingDegreeResponse = await ExecuteSharedFunction(SharedFunction.FormulaCalculateClaimControl, Entity);
            var consolidatedCompositionContributions = calculateVispradFillingDegreeResponse.Result.Json.FromJson<List<ClaimControlConsCompClaimValue>>();
            await ConsCompMaterialViewModel.Invalidate(consolidatedCompositionContributions);
            await ConsCompClaimViewModel.Invalidate(consolidatedCompositionContributions);
        }

        /// <summary>
        /// Clean up logic when the view is closed / deactivated.
        /// </summary>
        public override async Task OnDeactivated(bool close)
        {
            // The action is cleared after it is invoked, so a repeated close does not run it
            // twice.
            if (close)
            {
                _closeAction?.Invoke();
                _closeAction = null;
            }

            await base.OnDeactivated(close);
        }

        #endregion
    }
}
