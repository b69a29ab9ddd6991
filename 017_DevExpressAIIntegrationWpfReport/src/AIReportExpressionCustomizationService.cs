/*
 * Adds an AI prompt box to the report expression editor and the filter editor. Each service builds
 * a sealed DataTemplate that hosts an ExpressionUserPromptEditor. Its request delegate sends the
 * prompt, the editor's current expression and its context to AITextProcessing while a loading
 * splash screen shows, then writes the answer back into the editor. The base class holds the
 * generation settings and the shared template and request code. The two subclasses differ in which
 * editor property the prompt box binds to and in how they read and write the expression, and both
 * show any exception in a themed message box.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.AIIntegration.Extensions;
using DevExpress.AIIntegration.Reporting.Common.Native;
using DevExpress.AIIntegration.Reporting.Localization;
using DevExpress.AIIntegration.Reporting.Common.Native.Services;
using DevExpress.AIIntegration.Wpf.Internal;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;
using DevExpress.Data.Controls.ExpressionEditor;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.DataAccess.Native;
using DevExpress.Xpf.DataAccess.Native.Editors;
using DevExpress.Xpf.ExpressionEditor;
using DevExpress.DataAccess.UI.Localization;

namespace DevExpress.AIIntegration.Wpf.Reporting {
    abstract class AIReportExpressionCustomizationServiceBase {
        public AIReportExpressionGenerationSettings Settings { get; }
        public AIReportExpressionCustomizationServiceBase(AIReportExpressionGenerationSettings settings) {
            Settings = settings;
        }
        protected virtual void SetupBindingToEditorProperty(FrameworkElementFactory factory) { }
        /// <summary>
        /// The factory first gets the request delegate and a margin of 2 above and 6 below. Then
        /// setupBinding, when it is not null, adds the binding to the host editor. Sealing locks
        /// the template against further changes before it is returned.
        /// </summary>
        internal static DataTemplate CreateUserPromptEditorTemplate(RequestAIDelegate requestAction, Action<FrameworkElementFactory> setupBinding) {
            var userPromptFactory = new FrameworkElementFactory(typeof(ExpressionUserPromptEditor));
            userPromptFactory.SetValue(ExpressionUserPromptEditor.RequestAIMethodProperty, requestAction);
            userPromptFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 2, 0, 6));
            setupBinding?.Invoke(userPromptFactory);
            var dt = new DataTemplate {
                VisualTree = userPromptFactory
            };
            dt.Seal();
            return dt;
        }
        /// <summary>
        /// The splash host is the editor's AdornerHost when the editor implements
        /// ICustomExpressionEditor, and null otherwise. Temperature, retry count and prompt
        /// augmentation come from Settings. The AI call gets the token that RunAsync passes to the
        /// callback, and only the response Text is returned.
        /// </summary>
        internal async Task<string> GenerateExpression(string prompt, ExpressionEditorContext context, string currentExpression, FrameworkElement editor, AIExpressionGenerationMode mode, CancellationToken cancellationToken) {
            var splashScreenHost = (editor as ICustomExpressionEditor)?.AdornerHost;
            return await AILoadingSplashScreen.RunAsync(splashScreenHost, async (token) => {
                var aiResponse = await new AITextProcessing(AIExtensionsContainerDesktop.Default).GenerateExpressionAsync(currentExpression, prompt, context, mode, Settings.Temperature, Settings.RetryErrorCount, Settings.PromptAugmentation, token).ConfigureAwait(false);
                return aiResponse.Text;
            }, cancellationToken);
        }
    }
    class AIReportExpressionEditorCustomizationService: AIReportExpressionCustomizationServiceBase, IExpressionEditorCustomizationProvider {
        public DataTemplate CustomEditorTemplate { get; }
        public AIReportExpressionEditorCustomizationService(AIReportExpressionGenerationSettings settings) : base(settings) {
            // The delegate casts the editor it receives to ExpressionEditorControl. When that cast
            // fails, RequestAI gets null and does nothing.
            CustomEditorTemplate = CreateUserPromptEditorTemplate(async (editor, prompt, token) => await RequestAI(editor as ExpressionEditorControl, prompt, token), SetupBindingToEditorProperty);
        }
        protected override void SetupBindingToEditorProperty(FrameworkElementFactory factory) {
            // Binds the prompt box's ExpressionEditor property to the Editor property of the
            // control the template is applied to.
            factory.SetBinding(ExpressionUserPromptEditor.ExpressionEditorProperty, new Binding {
                Path = new PropertyPath(ExpressionEditorControl.EditorProperty),
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            });
        }
        async Task RequestAI(ExpressionEditorControl expressionEditorControl, string prompt, CancellationToken cancellationToken) {
            if(expressionEditorControl == null) 
                return;
            try {
                string result = await GenerateExpression(prompt, expressionEditorControl.Context, expressionEditorControl.EditValue, expressionEditorControl, AIExpressionGenerationMode.ExpressionEditor, cancellationToken);
                // A null or empty answer leaves the current expression untouched.
                if(string.IsNullOrEmpty(result))
                    return;
                expressionEditorControl.EditValue = result;
            } catch(Exception e) {
                ThemedMessageBox.Show(DataAccessUILocalizer.GetString(DataAccessUIStringId.MessageBoxCaption), e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
    class AIReportFilterEditorCustomizationService: AIReportExpressionCustomizationServiceBase, IFilterEditorCustomizationProvider {
        public DataTemplate CustomEditorTemplate { get; }
        public AIReportFilterEditorCustomizationService(AIReportExpressionGenerationSettings settings) : base(settings) {
            CustomEditorTemplate = CreateUserPromptEditorTemplate(async (editor, prompt, token) => await RequestAI(editor as FilterStringUITypeEditorBase, prompt, token), SetupBindingToEditorProperty);
        }
        protected override void SetupBindingToEditorProperty(FrameworkElementFactory factory) {
            factory.SetBinding(ExpressionUserPromptEditor.FilterEditorProperty, new Binding {
                Path = new PropertyPath(FilterStringUITypeEditorBase.EditorProperty),
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            });
        }
        async Task RequestAI(FilterStringUITypeEditorBase filterEditorControl, string prompt, CancellationToken cancellationToken) {
            if(filterEditorControl == null) 
                return;
            try {
                // Converts the filter context into an expression editor context that includes the
                // control's parameters. The current criteria are serialized to text and passed as
                // the expression to revise.
                var filterContext = filterEditorControl.FilterContext.ToExpressionEditorContext(filterEditorControl.Parameters);
                string expressionString = DevExpress.Data.Filtering.CriteriaOperator.ToString(filterEditorControl.FilterCriteria);
                // The inner filter control serves as both splash host and notification target. A
                // host that is not an IFilterEditorHost, or has no control, skips the request.
                var editor = (filterEditorControl as IFilterEditorHost)?.FilterControl;
                if(editor == null) return;
                string result = await GenerateExpression(prompt, filterContext, expressionString, editor, AIExpressionGenerationMode.FilterEditor, cancellationToken);
                // TryParse gives null when the answer is not valid criteria syntax. In that case a
                // notification is shown and FilterCriteria keeps its old value.
                var newCriteria = DevExpress.Data.Filtering.CriteriaOperator.TryParse(result);
                if(newCriteria == null) {
                    ShowNotification(editor);
                    return;
                }
                filterEditorControl.FilterCriteria = newCriteria;
            } catch(Exception e) {
                ThemedMessageBox.Show(DataAccessUILocalizer.GetString(DataAccessUIStringId.MessageBoxCaption), e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        void ShowNotification(Control coreFilterEditor) {
            // The direct cast throws if the control does not implement ICustomExpressionEditor.
            // That exception reaches the catch in RequestAI.
            var splashScreenHost = ((ICustomExpressionEditor)coreFilterEditor).AdornerHost;
            // A frozen Freezable can be shared across threads, so a frozen clone of the background
            // can be used by the splash window even if it runs on another thread.
            var background = coreFilterEditor.Background.CloneCurrentValue();
            background.Freeze();
            var splashScreen = SplashScreenManager.Create(() => CreateSplashScreenWindow(splashScreenHost, background), null);
            // InputBlockMode.None keeps the editor usable while the notice is centered over its
            // owner.
            splashScreen.Show(splashScreenHost, WindowStartupLocation.CenterOwner, true, InputBlockMode.None, 700);
        }
        static SplashScreenWindow CreateSplashScreenWindow(FrameworkElement host, System.Windows.Media.Brush background = null) {
            // The minimum size equals the host's rendered size, so the notice covers at least the
            // host's area.
            return new SplashScreenWindow {
                Content = new InvalidExpressionNotificationControl() {
                    MinHeight = host.ActualHeight,
                    MinWidth = host.ActualWidth,
                    Background = background
                }
            };
        }
    }
}
