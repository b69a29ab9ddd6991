/*
 * Backs a dialog in which the user writes a support ticket about an error; on confirm it packs
 * diagnostic files into a zip and sends them as a Freshdesk ticket. The constructor builds the
 * priority choices, prepares the ticket from the optional exception, fills the user's email from
 * application settings, then builds the form bound to the ticket and computes its validity, which
 * CanConfirm reads. Confirm creates the archive, sends it using a key chosen by environment, and
 * deletes the zip afterwards. Cleanup separately removes the screenshot file handed in by the
 * caller.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Dtos;
using Jaldatia.CustomerService.Freshdesk;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs
{
    public class ErrorReportDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        private readonly Exception _exception;
        private readonly string _screenshotFilepath;
        private INorrorelFormContext<SupportTicket> _supportTicketContext;
        /// <summary>
        /// Choices for the priority combo box; CreateTicketPriorityContext reads this list, so it
        /// must be set before the form is built.
        /// </summary>
        private List<SupportTicketPriority> _prioritiesList;

        public SupportTicket SupportTicket { get; }

        public INorrorelFormContext<SupportTicket> SupportTicketContext
        {
            get => _supportTicketContext;

            set
            {
                // CanConfirm reads this context's validity, so it is announced again whenever the
                // context is replaced.
                _supportTicketContext = value;
                OnPropertyChanged(nameof(CanConfirm));
                OnPropertyChanged();
            }
        }

        public List<SupportTicketPriority> PrioritiesList
        {
            get => _prioritiesList;
            set
            {
                _prioritiesList = value;
                OnPropertyChanged();
            }
        }

        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.UILabel_ErrorReportWindowTitle;

        public ErrorReportDialogViewModel(string screenshotFilepath, Exception exception = null)
        {
            _screenshotFilepath = screenshotFilepath;
            _exception = exception;
            ConfirmOverrideToken = NorrorelTranslateToken.UILabel_SupportTicketConfirm;
            CancelOverrideToken = NorrorelTranslateToken.UILabel_ErrorReportCancel;
            PrioritiesList = new List<SupportTicketPriority>
                {
                    new SupportTicketPriority(NorrorelTranslateToken.UILabel_ErrorReportLowPriority, TicketPriority.Low),
                    new SupportTicketPriority(NorrorelTranslateToken.UILabel_ErrorReportMediumPriority,
                        TicketPriority.Medium),
                    new SupportTicketPriority(NorrorelTranslateToken.UILabel_ErrorReportHighPriority, TicketPriority.High),
                    new SupportTicketPriority(NorrorelTranslateToken.UILabel_ErrorReportUrgentPriority,
                        TicketPriority.Urgent)
                };

            // Ticket defaults are set before the form context is built, so the form binds to and
            // validates an already populated entity; Low matches the first entry of
            // PrioritiesList.
            SupportTicket = new SupportTicket(_exception);
            // The null-conditional only covers a missing setting; a present value is turned into
            // text as it is stored.
            SupportTicket.UserEmail = ClientContext.ApplicationSettings
                .GetValueForKey(NorrorelApplicationSettingKey.KeyUserEmailAddress.Name)?.Value.ToString();
            SupportTicket.TicketPriority = TicketPriority.Low;

            SupportTicketContext = CreateSupportTicketContext();
            // Validity is computed once here so CanConfirm has a result before the user edits
            // anything.
            SupportTicketContext.CalculateValidity();

            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting, 900, 500);
            UseModernStyle = false;
        }

        public override bool CanConfirm => SupportTicketContext.IsValid;

        public override async Task<bool> Confirm()
        {
            await base.Confirm();
            // The archive is built before the wait cursor is shown and is deleted only after the
            // ticket call returns.
            var attachments = CreateZipAttachments();
            using (WaitCursor.CreateWaitCursor(false))
            {
                var temporaryApiKey = GetFreshdeskApiKey();
                // Drops any pre-release or build suffix and keeps major and minor: "4.12.3-beta+7"
                // splits on '-' and '+' to "4.12.3", then on '.' to give "4.12".
                var version = NorrorelApplication.CurrentApplication.Version.Split('-', '+')[0].Split('.');
                string productVersion = version[0] + "." + version[1];
                var facade = new FreshdeskFacade(temporaryApiKey, SupportTicket.UserEmail, 1000001735, "BESTMIX 4 for Feed and Ration", productVersion);
                facade.CreateTicket(SupportTicket.Title, SupportTicket.Message, SupportTicket.TicketPriority, SupportTicket.TicketType, attachments);
            }
            DeleteAttachments(attachments);
            return true;
        }

        private static string GetFreshdeskApiKey()
        {
            // Legacy environments use a built-in key; all others read the configuration entry
            // freshdeskapikey.
            return NorrorelApplication.CurrentApplication.IsLegacyEnvironment ?
                "FRESHDESK_API_KEY_PLACEHOLDER" :
                ConfigurationAppSettings.Get("freshdeskapikey");
        }

        public override Task Cleanup()
        {
            // The screenshot path may be null or its file already gone, so both are checked before
            // deleting.
            if (_screenshotFilepath != null && File.Exists(_screenshotFilepath))
            {
                File.Delete(_screenshotFilepath);
            }
            return Task.CompletedTask;
        }

        private INorrorelFormContext<SupportTicket> CreateSupportTicketContext()
        {
            var formCtx = new NorrorelFormContext<SupportTicket>();
            formCtx.AddFieldTitle(NorrorelTranslateToken.UILabel_ErrorReportWindowCaption);
            var titleField = formCtx.AddFieldText(NorrorelTranslateToken.UILabel_ErrorReportTicketTitle, x => x.Title, DisplayWidth.Large);
            // Caps the ticket title at 255 characters.
            titleField.MaxLength = 255;
            titleField.ShowFailureIndicator = false;
            var messageField = formCtx.AddFieldText(NorrorelTranslateToken.UILabel_ErrorReportTicketMessage, x => x.Message, DisplayWidth.Large);
            messageField.DisplayHeightInPixels = 200;
            messageField.ShowFailureIndicator = false;
            // The email comes from application settings and is shown read-only.
            formCtx.AddFieldText(NorrorelTranslateToken.UILabel_CreateFreshdeskItemUser, x => x.UserEmail, DisplayWidth.Normal)
                   .WithIsReadOnly(true);

            var priorityField = formCtx.AddFieldLookupedit(NorrorelTranslateToken.UILabel_ErrorReportPriority, x => x.TicketPriority, CreateTicketPriorityContext(), DisplayWidth.Medium);
            // Clearing and null input are blocked so the ticket always keeps a priority.
            priorityField.WithHideClear(true).WithAllowNullInput(false);
            priorityField.ShowFailureIndicator = false;

            formCtx.AddFieldCheckBox(NorrorelTranslateToken.UILabel_ErrorReportIncludeScreenshot, x => x.IncludeScreenshot);

            formCtx.LabelWidth = 200;
            formCtx.Entity = SupportTicket;
            formCtx.ProcessFieldErrors(new NorrorelFieldErrors());
            return formCtx;
        }

        private INorrorelGridContext<SupportTicketPriority> CreateTicketPriorityContext()
        {
            // Each combo row shows Description and writes Priority into the ticket's
            // TicketPriority.
            return GridContextBuilder.CreateComboBoxContext<SupportTicketPriority>(PrioritiesList, null, x => x.Description, x => x.Priority);
        }

        private string CreateZipAttachments()
        {
            var attachmentTempPath = Path.GetTempPath();
            // The timestamp, down to ten-thousandths of a second, keeps folder and zip names apart
            // between reports.
            var unqueArchiveName = $"ReportArchive_{NorrorelDateTime.UtcNow:ddMMyyyyHHmmssffff}";
            var tempData = Path.Combine(attachmentTempPath, unqueArchiveName);
            Directory.CreateDirectory(tempData);
            // The client context text is always included; the screenshot only when the checkbox is
            // set and a path exists; the stack trace only when an exception was given.
            File.WriteAllText(Path.Combine(tempData, "ClientContext.txt"), ClientContext.ToString());
            if (SupportTicketContext.Entity.IncludeScreenshot && !string.IsNullOrEmpty(_screenshotFilepath))
            {
                File.Copy(_screenshotFilepath, Path.Combine(tempData, "Screenshot.bmp"));
            }
            if (_exception != null)
            {
                File.WriteAllText(Path.Combine(tempData, "Stacktrace.txt"), _exception.ToString());
            }
            var tmp = Path.Combine(attachmentTempPath, unqueArchiveName + ".zip");
            // Zips the folder's contents without a base directory entry, at fastest compression,
            // into a sibling file in the temp path.
            ZipFile.CreateFromDirectory(tempData, tmp, CompressionLevel.Fastest, false);

            // The staging folder is emptied and then removed, leaving only the zip, whose path is
            // returned for upload and later deletion.
            foreach (var file in Directory.GetFiles(tempData))
            {
                File.Delete(file);
            }
            Directory.Delete(tempData);
            return tmp;
        }
        private void DeleteAttachments(string attachments)
        {
            File.Delete(attachments);
        }
    }
}
