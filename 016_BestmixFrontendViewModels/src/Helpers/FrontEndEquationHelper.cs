/*
 * Shows one error or warning dialog, owned by the given view model, for an exception raised while
 * running an equation, then records the exception with NorrorelTracker. The dialog's text and
 * title come from the exception's code or from the end of its message token, with a generic
 * equation-run message as the fallback.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Domain;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers;

internal static class FrontEndEquationHelper
{
    public static void HandleEquationException(ViewModelBase ownerViewModel, IDialogProvider dialogProvider, NorrorelException norrorelException)
    {
        // Branches are tested in order and only the first match shows a dialog, so an exception
        // matched by code is never checked against the message suffixes below.
        if (norrorelException.Code == NorrorelExceptionCode.CNCPSRequestError)
        {
            _ = dialogProvider.ShowMessageBox(ownerViewModel, ((string)norrorelException.Message).AsToken(), BestmixToken.Navigation_CNCPS, MsgBoxButton.Ok, MsgBoxImage.Error);
        }
        else if (norrorelException.Code == NorrorelExceptionCode.ScriptingDairySimError)
        {
            _ = dialogProvider.ShowMessageBox(ownerViewModel, ((string)norrorelException.Message).AsToken(), BestmixToken.Navigation_DairySim, MsgBoxButton.Ok, MsgBoxImage.Error);
        }
        else if (norrorelException.Code == NorrorelExceptionCode.ScriptingUpHPredictionError)
        {
            _ = dialogProvider.ShowMessageBox(ownerViewModel, ((string)norrorelException.Message).AsToken(), BestmixToken.Navigation_UpHPrediction, MsgBoxButton.Ok, MsgBoxImage.Error);
        }
        else if (norrorelException.MessageToken?.Token?.EndsWith("No permission to use CalveTix") == true)
        {
            // Both CalveTix cases swap the raw message for a fixed token and take their title from
            // the CalveTix error code.
            _ = dialogProvider.ShowMessageBox(ownerViewModel, BestmixToken.MsgBox_Equation_CalveTixFeatureMissingError, NorrorelExceptionCode.ScriptingCalveTixError.TranslateToken,
                MsgBoxButton.Ok, MsgBoxImage.Error);
        }
        else if (norrorelException.MessageToken?.Token?.EndsWith("You cannot calculate the footprint because your user does not exist in CalveTix. Please create your user in CalveTix in the Management tab.") == true)
        {
            _ = dialogProvider.ShowMessageBox(ownerViewModel, BestmixToken.MsgBox_Equation_CalveTixUserMissingError, NorrorelExceptionCode.ScriptingCalveTixError.TranslateToken,
                MsgBoxButton.Ok, MsgBoxImage.Error);
        }
        else if (norrorelException.MessageToken?.Token?.EndsWith("You do not have the option related to the equation") == true)
        {
            // Missing option uses a warning icon and the equation title, unlike the CalveTix
            // errors.
            _ = dialogProvider.ShowMessageBox(ownerViewModel, BestmixToken.ErrMsg_CalveTixInsufficientPermission, BestmixDomainType.Equation.DisplayToken, 
                MsgBoxButton.Ok, MsgBoxImage.Warning);
        }
        else
        {
            // The fallback uses the exception's own message as the text, in the same way as the
            // three code branches.
            _ = dialogProvider.ShowMessageBox(ownerViewModel, ((string)norrorelException.Message).AsToken(), BestmixToken.UILabel_ExecuteEquation, MsgBoxButton.Ok, MsgBoxImage.Error);
        }

        // This runs after whichever branch ran, so every exception passed in is tracked, the
        // warning case included.
        NorrorelTracker.TrackException(norrorelException);
    }
}
