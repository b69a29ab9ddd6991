/*
 * Reuses the lock-conflict dialog's view and behaviour, adding a confirm action whose button shows
 * the View label and image.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl
{
    [UseViewFrom(typeof(MultiUserDataControlViewModel))]
    public class MultiUserDataControlViewModelWithViewModeButton : MultiUserDataControlViewModel, ICanConfirm
    {
        public MultiUserDataControlViewModelWithViewModeButton(MultiUserDataControlInfo info) : base(info)
        {
            // Replaces the default confirm label and image.
            ConfirmOverrideToken = NorrorelTranslateToken.Button_View;
            ConfirmOverrideImage = NorrorelImage.View;
        }
    }
}
