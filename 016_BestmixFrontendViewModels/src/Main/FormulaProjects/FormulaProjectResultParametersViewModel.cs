/*
 * Hosts a separate window that shows the result parameters of one formula project, wrapping the
 * project entity and an input-result-parameters view model. The window's title is built from the
 * entity, and its size setting is stored under a key derived from the entity's domain type. A
 * caller can point an open window at another project through Refresh, or register a callback that
 * runs once when the window actually closes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public class FormulaProjectResultParametersViewModel<TFormulaProject> : ViewModelBase, IHasWindowUserSetting where TFormulaProject : DomainObject
   {
        private TFormulaProject _entity;
        private InputResultParametersViewModel<TFormulaProject> _inputResultParametersViewModel;
        public TFormulaProject Entity
        {
            get => _entity;
            private set
            {
                // Both notifications are raised because DisplayToken is computed from Entity, so a
                // bound title only updates if it is told separately.
                if (Equals(_entity, value)) return;
                _entity = value;
                NotifyOfPropertyChange(() => DisplayToken);
                NotifyOfPropertyChange(() => Entity);
            }
        }
        public InputResultParametersViewModel<TFormulaProject> InputResultParametersViewModel
        {
            get => _inputResultParametersViewModel;
            private set
            {
                if (Equals(_inputResultParametersViewModel, value)) return;
                _inputResultParametersViewModel = value;
                NotifyOfPropertyChange(() => InputResultParametersViewModel);
            }
        }

        public ICommand CloseCommand { get; }
        public WindowUserSetting WindowUserSetting { get; }

        public override NorrorelImage Image => BestmixImage.PopOutResultParameters;

        /// <summary>
        /// Entity must be non-null here; the title combines the display value of the entity's
        /// mapped domain type with the entity's own display value.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken =>
            BestmixToken.UiLabel_ResultParametersForEntity.WithParams(Entity.GetMappedDomainType().DisplayValue, Entity.DisplayValue);

        private  System.Action _closeCallback;
        public Action CloseCallback
        {
            get => _closeCallback;
            set
            {
                if (Equals(_closeCallback, value)) return;
                _closeCallback = value;
                NotifyOfPropertyChange(() => CloseCallback);
            }
        }
        /// <summary>
        /// The entity must be non-null, because the user-setting key below is derived from its
        /// mapped domain type.
        /// </summary>
        public FormulaProjectResultParametersViewModel(TFormulaProject entity, InputResultParametersViewModel<TFormulaProject> inputResultParametersViewModel) 
        {
            Entity = entity;
            InputResultParametersViewModel = inputResultParametersViewModel;
            // The close button routes through TryCloseAsync, so closing ends in
            // OnDeactivated(true) and fires CloseCallback there.
            CloseCommand = CommandBuilder.CreateAsync(async o =>
            {
                await TryCloseAsync(null);
            });

            // The key combines the domain type's user-setting category with the shared window
            // setting name, so each project type stores its own window size, which defaults to 800
            // by 600.
            var userSettingKey = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory,
                UserSettingKey.Project_ResultParametersWindow.Name);

            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey, defaultwidth: 800, defaultheight: 600);
        }

        /// <summary>
        /// Repoints the existing window at another project without recreating it; the property
        /// setters skip notifications when the values are equal.
        /// </summary>
        public void Refresh(TFormulaProject entity, InputResultParametersViewModel<TFormulaProject> inputResultParametersViewModel)
        {
            Entity = entity;
            InputResultParametersViewModel = inputResultParametersViewModel;
        }

        public override async Task OnDeactivated(bool close)
        {
            // Only a real close triggers the callback, not plain deactivation; clearing it
            // afterwards makes sure it runs at most once per registration.
            if (close)
            {
                CloseCallback?.Invoke();
                CloseCallback = null;
            }
            await base.OnDeactivated(close);
        }

    }
}
