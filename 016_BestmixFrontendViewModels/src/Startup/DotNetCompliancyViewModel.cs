/*
 * Backs a dialog that tells the user the installed .NET runtime does not meet a compliance
 * deadline, with a command that opens the runtime download page. The message text comes from
 * translation tokens, and only the first part takes the deadline as a parameter. The download
 * command is built only in OnInitialized, so it is null until the dialog has initialised.
 */
using Bestmix.Domain.TranslateTokens;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Startup;

public class DotNetCompliancyViewModel : Norrorel.Framework.Frontend.ViewModels.Base.DialogViewModelBase, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.ICanConfirm
{
    /// <summary>
    /// Deadline shown in the first message part; only its date portion is formatted.
    /// </summary>
    private static readonly DateTime DotNetComplianceTime = new DateTime(2026, 08, 31);

    private ICommand _dotNetDownloadCommand;

    public override Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken DisplayToken
    {
        get { return BestmixToken.MsgBox_DotNetFrameworkComplianceTitle; }
    }

    public string DotNetCompliancyMessagePart1
    {
        // "d" selects the short date pattern of the current culture, so the same deadline reads
        // differently per locale.
        get { return BestmixToken.MsgBox_DotNetFrameworkNotCompliancePart1.WithParams(DotNetComplianceTime.Date.ToString("d", CultureInfo.CurrentCulture)); }
    }

    public string DotNetCompliancyMessagePart2
    {
        get { return BestmixToken.MsgBox_DotNetFrameworkNotCompliancePart2; }
    }

    public Uri DotNetDownloadURL
    {
        get { return new Uri("https://aka.ms/dotnet-core-applaunch?framework=Microsoft.NETCore.App&framework_version=10.0.0&arch=x64&rid=win-x64&os=win10&gui=true"); }
    }

    public ICommand DotNetDownloadCommand
    {
        get { return _dotNetDownloadCommand; }
        set
        {
            if (Equals(_dotNetDownloadCommand, value))
            {
                return;
            }

            _dotNetDownloadCommand = value;
            // The notification lets a view that bound before initialisation pick up the command
            // created in OnInitialized.
            OnPropertyChanged(nameof(DotNetDownloadCommand));
        }
    }

    public override Task OnInitialized()
    {
        DotNetDownloadCommand = CommandBuilder.Create(Dotnetdownload, null, Key.None);
        return base.OnInitialized();
    }

    private void Dotnetdownload()
    {
        // On .NET, UseShellExecute must be true for a URL to open in the default browser instead
        // of being started as an executable.
        Process.Start(new ProcessStartInfo(DotNetDownloadURL.AbsoluteUri) { UseShellExecute = true });
    }
}
