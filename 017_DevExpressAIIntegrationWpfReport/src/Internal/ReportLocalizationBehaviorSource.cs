/*
 * Adds an AI translation button to the report designer's localization window and fills the
 * selected language from the default-culture texts. Class-level Loaded and Unloaded handlers on
 * every Window recognize that window, keep it and its editor, and release them when it unloads.
 * The button sends the texts to the AI service, writes the translations back into the editor
 * model, and sets a flag that makes closing with OK ask for confirmation.
 */
using DevExpress.AIIntegration.Localization;
using DevExpress.AIIntegration.Reporting.Common.Native.DataContracts;
using DevExpress.AIIntegration.Reporting.Common.Native.Services;
using DevExpress.AIIntegration.Wpf.Internal;
using DevExpress.DataAccess.UI.Localization;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Bars.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.Xpf.Reports.UserDesigner.Localization;
using DevExpress.Xpf.Reports.UserDesigner.Parts.PropertyEditors;
using DevExpress.XtraReports.Localization;
using DevExpress.XtraReports.Localization.Native;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
namespace DevExpress.AIIntegration.Wpf.Reporting.Internal {
	public class ReportLocalizationBehaviorSource : ReportDesignerBehaviorSource {
		/// <summary>
		/// Culture value that marks the base texts. Only items in this culture are sent for
		/// translation.
		/// </summary>
		const string DefaultCulture = "Default";
		/// <summary>
		/// Holds the running request. A new request cancels and disposes the previous one, and each
		/// request times out after 15 seconds.
		/// </summary>
		CancellationTokenSource cancellationTokenSource;
		bool isAiLocalized;
		public ReportLocalizationBehaviorSource(ReportDesigner component) : base(component) {
			AiLocalizeCommand = new DelegateCommand(AiLocalize, CanAiLocalize);
		}
		ReportDesigner ReportDesigner => Component;
		ICommand AiLocalizeCommand { get; set; }
		ThemedWindow LocalizationWindow { get; set; }
		LocalizationCollectionEditor LocalizationEditor { get; set; }
		internal void AddButtonToLocalizeWindow() {
			// Class handlers fire for every Window in the application, so the handlers below must
			// pick out the localization window themselves. Each call of this method registers the
			// handlers again.
			EventManager.RegisterClassHandler(
				typeof(Window),
				FrameworkElement.LoadedEvent,
				new RoutedEventHandler(OnAnyWindowLoaded)
			);
			EventManager.RegisterClassHandler(
				typeof(Window),
				FrameworkElement.UnloadedEvent,
				new RoutedEventHandler(OnAnyWindowUnloaded)
			);
		}
		async Task<AITextProcessingResponse> LocalizeAiAsync(string[] strings, string lang, string promptAugmentation = null) {
			cancellationTokenSource?.Cancel();
			cancellationTokenSource?.Dispose();
			cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
			try {
				return await AILoadingSplashScreen.RunAsync(LocalizationWindow,
					async token => {
						var response = await new AITextProcessing(AIExtensionsContainerDesktop.Default)
							.LocalizeAsync(strings, lang, token, 0.5f, promptAugmentation)
							.ConfigureAwait(false);
						return response;
					}, cancellationTokenSource.Token);
			}
			catch(Exception ex) {
				// Any exception from the request is shown in a message box and turned into null,
				// which AiLocalize treats as nothing to apply.
				ThemedMessageBox.Show(DataAccessUILocalizer.GetString(DataAccessUIStringId.ExceptionCaptionError), ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
				return null;
			}
		}
		async void AiLocalize() {
			var lang = LocalizationEditor.SelectedLanguage.LanguageCode;
			// Keeps non-empty string properties of components in the default culture. It copies
			// them with the target language, keeping the component and path, so the copies merge
			// in as that language's entries.
			var localizationItems = LocalizationEditor.EditorModel.ConvertToLocalizationItems(x => true)
				.Where(x => x.Component != null && x.GetPropertyTypeInternal() == typeof(string) && x.Culture == DefaultCulture)
				.Where(x => !string.IsNullOrEmpty((string)x.Value))
				.Select(x => new LocalizationItem(x.Component, lang, x.Path, x.Value))
				.ToArray();
			var strings = localizationItems.Select(x => x.Value?.ToString()).ToArray();
			var response = await LocalizeAiAsync(strings, lang);
			if(response == null || !response.Success)
				return;
			// The response text is read as a JSON array of strings, in the same order as the
			// strings that were sent.
			var localized = JsonSerializer.Deserialize<List<string>>(response.Text);
			// Zip pairs items by position and stops at the shorter sequence. With five items and
			// four translations, the fifth item keeps its source text.
			localizationItems
				.Zip(localized, (i, s) => new { Item = i, Value = s })
				.ForEach(x => x.Item.Value = x.Value);
			var items = LocalizationEditor.EditorModel.MergeItems(localizationItems);
			var presentComponents = ReportDesigner.ActiveDocument.Report.LocalizableComponentsInternal;
			// Rebuilds the editor model with the report's localizable components and refreshes the
			// grid, so the new values show without reopening the window.
			LocalizationEditor.InitializeEditorModelInternal(items, presentComponents, lang);
			var editor = LocalizationEditor.GetChild<GridControl>(null);
			editor?.RefreshData();
			isAiLocalized = true;
		}
		bool CanAiLocalize() {
			return !string.IsNullOrEmpty(LocalizationEditor?.SelectedLanguage.LanguageCode);
		}
		ThemedWindowDialogButton CreateAiLocalizationDialogButton() {
			return new ThemedWindowDialogButton {
				Alignment = DialogButtonAlignment.Right,
				Content = AIIntegrationStringId.LocalizationExportReport_ToAI.GetString(),
				Command = AiLocalizeCommand,
				AllowCloseWindow = false,
				Glyph = new DXImageExtension("SvgImages/Miscellaneous/AI.svg").ProvideValue(null) as ImageSource,
				GlyphAlignment = Dock.Right,
			};
		}
		void SetupLocalizationWindow(ThemedWindow themedWindow) {
			LocalizationWindow = themedWindow;
			LocalizationWindow.Closing += OnLocalizationWindowClosing;
		}
		void SetupLocalizationEditor() {
			LocalizationEditor = LocalizationWindow.GetChild<LocalizationCollectionEditor>(null);
		}
		void AddAiLocalizationDialogButton() {
			ThemedWindowDialogButtonsControl dialogButtonsControl = LocalizationWindow.GetChild<ThemedWindowDialogButtonsControl>(null);
			// If the dialog buttons are not in a ListCollectionView, no button is added. The
			// content check below prevents a second AI button when the window loads again.
			if(!(dialogButtonsControl.ItemsSource is ListCollectionView buttonsCollectionView))
				return;
			if(buttonsCollectionView.OfType<ThemedWindowDialogButton>().Any(x => (string)x.Content == AIIntegrationStringId.LocalizationExportReport_ToAI.GetString()))
				return;
			buttonsCollectionView.AddNewItem(CreateAiLocalizationDialogButton());
		}
		void OnAnyWindowLoaded(object sender, RoutedEventArgs e) {
			// The localization window is recognized only by its localized title. Any window with
			// another title is ignored.
			if(sender is not ThemedWindow themedWindow || themedWindow.Title != ReportDesignerLocalizer.GetString(ReportDesignerStringId.LocalizationButtonClick))
				return;
			SetupLocalizationWindow(themedWindow);
			SetupLocalizationEditor();
			AddAiLocalizationDialogButton();
		}
		void OnLocalizationWindowClosing(object sender, CancelEventArgs e) {
			// Asks for confirmation only when the user closes with OK after an AI translation.
			// Choosing Cancel in the message box keeps the window open.
			if(LocalizationWindow.DialogButtonResult != MessageBoxResult.OK || !isAiLocalized)
				return;
			var result = ThemedMessageBox.Show(DataAccessUILocalizer.GetString(DataAccessUIStringId.WarningCaption),
				AIIntegrationStringId.Localization_AI_Warning.GetString(), MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			if(result == MessageBoxResult.Cancel)
				e.Cancel = true;
		}
		void OnAnyWindowUnloaded(object sender, RoutedEventArgs e) {
			// Only the remembered localization window is released. Its Closing handler is detached
			// so the window no longer refers back to this instance.
			if(sender is not ThemedWindow || sender != LocalizationWindow)
				return;
			if(LocalizationWindow != null) {
				LocalizationWindow.Closing -= OnLocalizationWindowClosing;
				LocalizationWindow = null;
			}
			if(LocalizationEditor != null) {
				LocalizationEditor = null;
			}
		}
	}
}
