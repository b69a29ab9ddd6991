/*
 * Shows a lot for editing in a dialog, reusing LotEditViewModel's view and keeping the window size
 * under its own user setting. The button bar holds OK and Cancel, plus an equation button shown
 * only when the feature and permission allow it. The lot itself is opened only after the view has
 * loaded.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.Lots;
using System.Windows.Input;


namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    /// <see cref="Norrorel.Framework.Frontend.Attributes.UseViewFromAttribute"/>
    [UseViewFromAttribute(typeof(LotEditViewModel))]
    public class EditLotDialogViewModel : LotEditViewModel, IHasWindowUserSetting
    {
        /// <summary>
        /// Only stored by the constructor; the entity is loaded from it in OnViewLoaded.
        /// </summary>
        private readonly int _lotId;

        /// <summary>
        /// Until the lot is loaded Entity is null, so the title falls back to the default token.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => Entity?.DisplayToken ?? default;

        public EditLotDialogViewModel(int lotId)
        {
            _lotId = lotId;

            // 800 by 600 is the size passed for creating the setting when none exists yet for this
            // key.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.ProductionOrder_Edit_Lot, 800, 600);
        }

        /// <summary>
        /// Builds a fresh collection and fills it only through CustomizeGroupedButtonBar.
        /// </summary>
        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            var buttonGroupsCollection = new NorrorelMenuItemGroupCollection();

            await CustomizeGroupedButtonBar(buttonGroupsCollection);

            return buttonGroupsCollection;
        }

        public override Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            // In group 10, OK (Ctrl+W, save and close) comes before Cancel (Ctrl+F4) because of
            // their priorities 10 and 50.
            var saveGroup = buttonGroupsCollection.GetOrCreateGroupWithPriority(10);
            saveGroup.Add(new NorrorelMenuButton(
                NorrorelTranslateToken.Ok,
                NorrorelImage.Ok,
                CommandBuilder.CreateAsync(_ => SaveAndClose(), key: Key.W, modifier: ModifierKeys.Control))
            {
                Priority = 10
            });
            saveGroup.Add(new NorrorelMenuButton(
                NorrorelTranslateToken.Cancel,
                NorrorelImage.Cancel,
                CommandBuilder.CreateAsync(_ => TryCloseAsync(), key: Key.F4, modifier: ModifierKeys.Control))
            {
                Priority = 50
            });

            // Whether the button can run depends on HasAccessRunEquation, separate from IsVisible,
            // which needs both the equations feature and the calculate permission.
            buttonGroupsCollection.AddToSpecificGroup(40,
                new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate,
                    BestmixImage.Equation,
                    CommandBuilder.CreateAsync(() => ExecuteEquation()), () => HasAccessRunEquation)
                {
                    Priority = 170,
                    IsVisible = Permissions.HasFeature(BestmixFeature.UseEquations) && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_Calculate)
                });

            return Task.CompletedTask;
        }

        public async override Task OnViewLoaded()
        {
            await base.OnViewLoaded();
            // The base load runs first, then the lot is opened by the stored id.
            await OpenEntity(_lotId);
        }
    }
}
