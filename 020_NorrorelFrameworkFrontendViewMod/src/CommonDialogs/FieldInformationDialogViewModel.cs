/*
 * Builds a fixed-size dialog that shows an image, a title token and an information token, and
 * wraps opening it in a command. Each CreateDialogCommand overload returns a command that asks the
 * application's dialog provider to show a view model for the given owner, either one built here
 * from the tokens or any INorrorelViewModel passed in.
 */
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

public class FieldInformationDialogViewModel : ViewModelBase
{
    public NorrorelTranslateToken DialogInfoToken
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(DialogInfoToken));
        }
    }

    public NorrorelTranslateToken DialogTitleToken { get; }

    public NorrorelImage DialogImage { get; }


    public override NorrorelTranslateToken DisplayToken => DialogTitleToken;

    public override NorrorelImage Image => DialogImage;

    public FieldInformationDialogViewModel(
        NorrorelImage dialogImage,
        NorrorelTranslateToken dialogTitleToken,
        NorrorelTranslateToken dialogInfoToken)
    {
        DialogImage = dialogImage;
        DialogTitleToken = dialogTitleToken;
        DialogInfoToken = dialogInfoToken;
    }

    public static ICommand CreateDialogCommand(
        NorrorelImage dialogImage,
        NorrorelTranslateToken dialogTitleToken,
        NorrorelTranslateToken dialogInfoToken,
        ViewModelBase owner)
    {
        // The view model is created once, outside the command action, so every run of the returned
        // command shows the same instance.
        var dialogVm = new FieldInformationDialogViewModel(dialogImage, dialogTitleToken, dialogInfoToken);

        // If Builders is null, the null-conditional returns null instead of a command; if
        // ApplicationServices is null when the command runs, the action does nothing.
        return Builders?.CommandBuilder.Create(() =>
        {
            ApplicationServices?.DialogProvider.ShowWindow(dialogVm, true, owner, new NorrorelDialogWindowSettings { CanResize = false });
        });
    }

    public static ICommand CreateDialogCommand(
        INorrorelViewModel vm,
        ViewModelBase owner)
    {
        return Builders?.CommandBuilder.Create(() =>
        {
            ApplicationServices?.DialogProvider.ShowWindow(vm, true, owner, new NorrorelDialogWindowSettings { CanResize = false });
        });
    }
}
