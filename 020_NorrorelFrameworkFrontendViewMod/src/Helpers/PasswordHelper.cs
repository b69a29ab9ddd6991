/*
 * Asks the user for the password of a password-protected list object and checks it against the
 * server. The entered text is hashed, sent with the entity's domain object to the VerifyPassword
 * API function, and returned on success. A wrong password lets the user try again through a
 * recursive call, while cancelling or declining the retry gives null. Any other server error is
 * passed on to the caller.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using System;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.ViewModels.Helpers
{
    public class PasswordHelper
    {
        private readonly IApplicationServices _applicationServices;

        public PasswordHelper(IApplicationServices applicationServices)
        {
            _applicationServices = applicationServices;
        }

        public async Task<string> RecursiveCheckPassword(INorrorelViewModel parent, IListObject passwordProtectedEntity)
        {
            var dialog = new AskPasswordDialogViewModel(passwordProtectedEntity);
            // A cancelled dialog ends the check at once with null, before any server call is made.
            bool isSuccessful = await _applicationServices.DialogProvider.ShowDialog(dialog, parent);
            if (!isSuccessful)
                return null;

            // The result of CalculateMD5Hash is what gets sent and returned, not the typed text;
            // an empty dialog password leaves this null.
            string entityPassword = dialog.Password?.CalculateMD5Hash();

            try
            {
                await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(
                    NorrorelApiFunction.VerifyPassword,
                    passwordProtectedEntity.ConvertToDomainObject(),
                    new FunctionArgument().WithString(entityPassword));
            }
            catch (NorrorelException ex)
            {
                // Only a wrong item password is handled here.
                if (ex.Code == NorrorelExceptionCode.WrongItemPassword)
                {
                    bool? result = _applicationServices.DialogProvider.ShowMessageBox(parent,
                        NorrorelTranslateToken.MsgBox_PasswordIncorrect);
                    // A null or false answer from the message box ends the loop; each retry shows
                    // a fresh dialog and adds one level of recursion.
                    if (result.HasValue && result.Value)
                        return await RecursiveCheckPassword(parent, passwordProtectedEntity);
                    else
                        return null;
                }
                // Every other NorrorelException is rethrown unchanged.
                throw;
            }

            return entityPassword;
        }
    }
}
