/*
 * Backs the dialog shown for an exception: it captures a screenshot, decides by permission whether
 * details may be shown, fills a key/value grid of exception details, and may add a button that
 * opens the error report dialog. StackTraceToggleVisible must be set before
 * CreateExceptionGridContext, because that method returns early when it is false. The screenshot
 * path captured here is passed on to ErrorReportDialogViewModel, whose Cleanup removes the file.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

public class ExceptionDialogViewModel : DialogViewModelBase, ICanConfirm
{
    private readonly Exception _exception;
    private readonly string _screenshotFilePath;

    /// <summary>
    /// Holds either a line of ids built as a token from text, or the null token.
    /// </summary>
    private NorrorelTranslateToken _operationId;
    private string _errorMessage;
    private INorrorelGridContext _exceptionContext;
    private bool _stackTraceToggleVisible;
    private bool _stackTraceVisible;

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Errors_Error;

    public NorrorelTranslateToken ErrorOccuredToken => NorrorelTranslateToken.Errors_AnErrorOccurred;

    public NorrorelTranslateToken OperationId
    {
        get => _operationId;
        set
        {
            _operationId = value;
            OnPropertyChanged();
        }
    }

    public NorrorelTranslateToken ReportToCustomerServiceToken => NorrorelTranslateToken.MsgBox_ReportErrorToCustomerService;

    /// <summary>
    /// The label switches between less and more information; the StackTraceVisible setter announces
    /// this property so it refreshes.
    /// </summary>
    public NorrorelTranslateToken StackTraceToggleToken => StackTraceVisible ? NorrorelTranslateToken.MsgBox_LessInformation : NorrorelTranslateToken.MsgBox_MoreInformation;

    public override NorrorelImage Image => NorrorelImage.Cancel;

    public NorrorelImage BrokenImage => NorrorelImage.Broken;

    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            _errorMessage = value;
            OnPropertyChanged();
        }
    }

    public INorrorelGridContext ExceptionContext
    {
        get => _exceptionContext;
        set
        {
            _exceptionContext = value;
            OnPropertyChanged();
        }
    }

    public bool StackTraceToggleVisible
    {
        get => _stackTraceToggleVisible;
        set
        {
            _stackTraceToggleVisible = value;
            OnPropertyChanged();
        }
    }

    public bool StackTraceVisible
    {
        get => _stackTraceVisible;
        set
        {
            _stackTraceVisible = value;
            OnPropertyChanged(nameof(StackTraceToggleToken));
            OnPropertyChanged();
        }
    }

    public ExceptionDialogViewModel(Exception exception)
    {
        _exception = exception;
        try
        {
            // Any capture failure is swallowed and leaves the path null; the report dialog then
            // leaves the screenshot out.
            _screenshotFilePath = ApplicationServices.ScreenshotProvider.CaptureScreenToDisk();
        }
        catch { }
        UseModernStyle = false;
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting, 1200, 800);
        // Should we hide the stacktrack and the other details?
        StackTraceToggleVisible = Permissions.HasFunctionPermission(NorrorelFunctionPermission.Button_ShowDetailedErrorInfo);
        // Runs after StackTraceToggleVisible is set; without the permission ExceptionContext stays
        // null.
        CreateExceptionGridContext();
        TryAddCustomButtons();
        // Only NorrorelException carries operation and session ids; other exceptions show no
        // operation line.
        OperationId = _exception is NorrorelException aex ? $"Operation: {aex.OperationId} - Session: {aex.SessionId} ({NorrorelApplication.CurrentApplication.EnvironmentCode})".AsToken() : NorrorelTranslateToken.NullToken;
    }

    private void CreateExceptionGridContext()
    {
        if (!StackTraceToggleVisible)
            return;
        var gridContext = new NorrorelGridContext<NorrorelKeyValuePair<string, string>>();
        gridContext.ShowColumnHeaders = false;
        gridContext.AddFieldLabel(NorrorelTranslateToken.FromText("Key"), x => x.Key).WidthInStars = 1;
        gridContext.AddFieldLabel(NorrorelTranslateToken.FromText("Value"), x => x.Value).WidthInStars = 6;
        gridContext.ShowAutoFilterRow = false;
        // Sorting is turned off so rows keep the order of the extracted items.
        gridContext.GridFields[0].IsSortable = gridContext.GridFields[1].IsSortable = false;
        var items = ExtractExceptionItems(_exception);
        // Each dictionary entry is turned into a NorrorelKeyValuePair through an explicit
        // conversion.
        gridContext.Items = items.Select(x => (NorrorelKeyValuePair<string, string>)x).ToList();
        ExceptionContext = gridContext;
    }

    private Dictionary<string, string> ExtractExceptionItems(Exception exception)
    {
        // Non-Norrorel exceptions show their message and full ToString text; Norrorel exceptions
        // show code, URL and extra info as well.
        if (exception is not NorrorelException aex)
        {
            return new Dictionary<string, string>
            {
                { "Message", exception.Message },
                { "Stacktrace", exception.ToString() }
            };
        }
        else
        {
            // Message prefers the translated message token and falls back to the raw message when
            // either step yields null; StackTrace here is only the trace, unlike the ToString text
            // used in the other branch.
            return new Dictionary<string, string>
            {
                { "Code", aex.Code.ToString() },
                { "Message", aex.MessageToken?.ToTranslateToken()?.TokenTranslatedValue ?? aex.Message },
                { "Url", aex.Url },
                { "Stacktrace", aex.StackTrace },
                { "ExtraInfo", aex.ExtraInfo },
            };
        }
    }

    private void TryAddCustomButtons()
    {
        var showHelpdesk = false;
        // A missing setting, a non-bool value or an exception while reading all leave the button
        // hidden.
        try { showHelpdesk = ClientContext.ApplicationSettings.GetValueForKey(NorrorelApplicationSettingKey.EnableHelpdeskReporting.Name)?.Value as bool? ?? false; } catch { }
        if (showHelpdesk)
        {
            CustomButtons.Add(new DialogButton(NorrorelTranslateToken.Button_SendErrorToNorrorel, CommandBuilder.Create(SendToNorrorel)));
        }
    }

    private void SendToNorrorel()
    {
        // Passes on the screenshot and exception; after ShowDialog returns, this dialog closes
        // with a true result.
        var ctx = new ErrorReportDialogViewModel(_screenshotFilePath, _exception);
        DialogProvider.ShowDialog(ctx, this);
        CloseDialog(true);
    }
}
