/*
 * Opens a file, folder or web address stored on a task definition action through the operating
 * system shell. The link has one pair of surrounding double quotes trimmed. It is accepted only if
 * it names an existing file or directory or is a well-formed absolute URI. Otherwise it is
 * reported as an error titled with the task definition's description. Initialize and Cleanup have
 * nothing to do.
 */
using System.Diagnostics;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Helpers.TaskDefinitions;

public class ExternalLinkTaskDefinitionExecutor : ITaskDefinitionActionExecutor
{
    private readonly TaskDefinitionAction _taskDefinitionAction;
    private readonly string _description;

    /// <summary>
    /// Strips one pair of enclosing double quotes, so a 12-character value made of "report.pdf"
    /// with its quotes becomes the 10 characters inside. A link quoted on one side only is returned
    /// unchanged.
    /// </summary>
    private string ProcessedExternalLink
    {
        get
        {
            var externalLink = _taskDefinitionAction.ExternalLink;
            if (_taskDefinitionAction.ExternalLink!.StartsWith("\"") && _taskDefinitionAction.ExternalLink.EndsWith("\""))
            {
                externalLink = _taskDefinitionAction.ExternalLink.Substring(1, _taskDefinitionAction.ExternalLink.Length - 2);
            }

            return externalLink;
        }
    }

    public ExternalLinkTaskDefinitionExecutor(TaskDefinitionAction taskDefinitionAction, string description)
    {
        _taskDefinitionAction = taskDefinitionAction;
        _description = description;
    }

    public Task Initialize()
    {
        return Task.CompletedTask;
    }

    public Task Cleanup()
    {
        return Task.CompletedTask;
    }

    public Task<FrontendTaskResult> Execute()
    {
        // The link is checked again here, so one that stopped resolving after validation returns
        // the error instead of being launched.
        if (IsValidLink() == false)
        {
            return Task.FromResult(GetError());
        }

        // With UseShellExecute the shell picks the handler registered for the target, so URLs,
        // files and folders all open through the same call.
        Process.Start(new ProcessStartInfo
        {
            FileName = ProcessedExternalLink,
            UseShellExecute = true
        });

        return Task.FromResult(FrontendTaskResult.Success());
    }

    public Task<FrontendTaskResult> ValidateCanExecute()
    {
        if (IsValidLink() == false)
        {
            return Task.FromResult(GetError());
        }

        return Task.FromResult(FrontendTaskResult.Success());
    }

    /// <summary>
    /// Checks run in order file, directory, absolute URI, and the first match returns true.
    /// </summary>
    private bool IsValidLink()
    {
        if (File.Exists(ProcessedExternalLink))
        {
            return true;
        }

        if (Directory.Exists(ProcessedExternalLink))
        {
            return true;
        }

        if (Uri.IsWellFormedUriString(ProcessedExternalLink, UriKind.Absolute))
        {
            return true;
        }

        return false;
    }

    private FrontendTaskResult GetError()
    {
        return FrontendTaskResult.Error(BestmixToken.MsgBox_TaskDefinitionTitle.WithParams(_description.DescriptionOrNoDescription()),
            BestmixToken.UiLabel_FileDoesNotExistOrNoAccess);
    }
}
