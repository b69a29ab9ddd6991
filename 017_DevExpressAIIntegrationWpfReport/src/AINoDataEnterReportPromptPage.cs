/*
 * Lets the user type a report prompt or fill it from predefined prompts that the wizard supplies
 * through SetPredefinedPrompts. Choosing one through SetPromptCommand copies its text into Prompt
 * and raises PromptChanged for view subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.AIIntegration.Localization;
using DevExpress.AIIntegration.Reporting;
using DevExpress.AIIntegration.Reporting.Wizard.Views;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.DataAccess.DataSourceWizard;
using DevExpress.Xpf.Reports.UserDesigner.ReportWizard;
namespace DevExpress.AIIntegration.Wpf.Reporting {
    [POCOViewModel]
    public class AINoDataEnterReportPromptPage : WizardPageBase, IAINoDataEnterReportPromptPageView, IReportWizardPage {
        void SetPrompt(AIReportPrompt prompt) {
            // Looks up the predefined prompt by title instead of using the argument's own text, so
            // a title with no match sets Prompt to null.
            Prompt = PredefinedPrompts.FirstOrDefault(x => x.Title == prompt.Title)?.Text;
            // Raised explicitly here, in addition to any POCO change notification for Prompt, so
            // subscribers hear of the pick even when the text is unchanged.
            OnPromptChanged();
        }
        public override string Description => AIIntegrationLocalizer.GetString(AIIntegrationStringId.WizardPromptPageDescription);
        public IEnumerable<AIReportPrompt> PredefinedPrompts { get; protected set; }
        public AINoDataEnterReportPromptPage() {
            // Created in the constructor because SetPromptCommand is get-only. Its parameter is
            // the AIReportPrompt chosen in the view.
            SetPromptCommand = DelegateCommandFactory.Create<AIReportPrompt>(SetPrompt);
        }
        [EditorBrowsable(EditorBrowsableState.Never), System.ComponentModel.Browsable(false), DXHelpExclude(true)]
        public ICommand<AIReportPrompt> SetPromptCommand { get; }
        public virtual string Prompt { get; set; }
        protected void OnPromptChanged() {
            promptChanged.Do(x => x(this, EventArgs.Empty));
        }
        event EventHandler promptChanged;
        event EventHandler IAINoDataEnterReportPromptPageView.PromptChanged {
            add {
                promptChanged += value;
            }
            remove {
                promptChanged -= value;
            }
        }
        void IAINoDataEnterReportPromptPageView.SetPredefinedPrompts(IEnumerable<AIReportPrompt> predefinedPrompts) {
            PredefinedPrompts = predefinedPrompts;
        }
    }
}
