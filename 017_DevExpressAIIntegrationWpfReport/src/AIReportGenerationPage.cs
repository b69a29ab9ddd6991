/*
 * Shows generation progress and passes the generator's clarification questions to the user.
 * AskQuestion publishes a question and returns a task backed by a TaskCompletionSource.
 * SubmitAnswer completes that task with the user's text, and OnUnloaded or a newer question
 * completes it as canceled. Afterwards Question and the source are cleared, which hides the
 * question and stops further answers.
 */
using System.Threading.Tasks;
using DevExpress.AIIntegration.Localization;
using DevExpress.AIIntegration.Reporting;
using DevExpress.AIIntegration.Reporting.Wizard.Views;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.DataAccess.DataSourceWizard;
using DevExpress.Xpf.Reports.UserDesigner.ReportWizard;
namespace DevExpress.AIIntegration.Wpf.Reporting {
    [POCOViewModel]
    public class AIReportGenerationPage : WizardPageBase, IAIReportGenerationPageView, IReportWizardPage {
        TaskCompletionSource<PromptClarificationAnswer> tcs;
        public override string Description => AIIntegrationLocalizer.GetString(AIIntegrationStringId.WizardGenerationPageDescription);
        public virtual string Status { get; protected set; }
        public virtual string Reasoning { get; protected set; }
        public virtual PromptClarificationQuestion Question { get; protected set; }
        public void SubmitAnswer(string answer) {
            tcs?.TrySetResult(PromptClarificationAnswer.FromValue(answer));
            Question = null;
            tcs = null;
        }
        /// <summary>
        /// POCO pairs this with SubmitAnswer, so the generated command is enabled only while a
        /// question is pending and the answer has non-whitespace text.
        /// </summary>
        protected bool CanSubmitAnswer(string answer) {
            return tcs != null && !string.IsNullOrWhiteSpace(answer);
        }
        [System.ComponentModel.DXHelpExclude(true)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void OnUnloaded() {
            tcs?.TrySetResult(PromptClarificationAnswer.Canceled());
            Question = null;
            tcs = null;
        }
        void IAIReportGenerationPageView.Update(string status, string reasoning) {
            Status = status;
            Reasoning = reasoning;
        }
        Task<PromptClarificationAnswer> IAIReportGenerationPageView.AskQuestion(PromptClarificationQuestion question) {
            // Cancels any earlier unanswered question first, so its awaiting caller is not left
            // waiting. TrySetResult does not throw if that source has already completed.
            tcs?.TrySetResult(PromptClarificationAnswer.Canceled());
            Question = question;
            if(Question == null) return Task.FromResult(PromptClarificationAnswer.Canceled());
            tcs = new TaskCompletionSource<PromptClarificationAnswer>();
            return tcs.Task;
        }
    }
}
