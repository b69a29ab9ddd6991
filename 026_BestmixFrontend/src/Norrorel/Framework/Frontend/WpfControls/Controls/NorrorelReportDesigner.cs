/*
 * A WPF control built on the DevExpress report designer that keeps an INorrorelReport entity's
 * layout XML in step with the document being edited. Setting NorrorelReport closes every open
 * document and opens a report built from the entity's layout and data source. Diagram edits, focus
 * loss, document closing and PushLayoutFlag all call PushLayoutToEntity, which writes the
 * serialized layout back to the captured entity; a flag makes it skip calls while a push is
 * already running. A binding on the private ReportDataSource reopens the document when the
 * entity's data changes. Boolean properties show or hide docking panels, and designer settings are
 * saved and restored as JSON.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Frontend.Reporting;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.UI;
using Region = System.Globalization.RegionInfo;
using Newtonsoft.Json;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// Besides the designer itself, it implements ISupportsUserSettings so its panel layout can be
/// stored per user.
/// </summary>
public class NorrorelReportDesigner : DevExpress.Xpf.Reports.UserDesigner.ReportDesigner, ISupportsUserSettings
{
    #region Dependency Properties

    /// <summary>
    /// Optional async supplier of preview data. When it is set, ActiveDocumentOnReportCloned awaits
    /// it synchronously and gives its result to the cloned preview report instead of
    /// ReportDataSource.
    /// </summary>
    public static readonly DependencyProperty GetDataSourceForPreviewFuncProperty = DependencyProperty.Register(nameof(GetDataSourceForPreviewFunc),
        typeof(Func<Task<NorrorelReportDataSource>>), typeof(NorrorelReportDesigner));

    /// <summary>
    /// Bound in NorrorelReportChanged to NorrorelReport.DataSource, so new data on the entity
    /// reaches ReportDataSourceChanged and reopens the document.
    /// </summary>
    public static readonly DependencyProperty ReportDataSourceProperty = DependencyProperty.Register(nameof(ReportDataSource), typeof(object), typeof(NorrorelReportDesigner), new PropertyMetadata(null, ReportDataSourceChanged));

    /// <summary>
    /// Only a change to true triggers a push. To push again, the flag must go back to false first,
    /// because the callback fires only when the value changes.
    /// </summary>
    public static readonly DependencyProperty PushLayoutFlagProperty = DependencyProperty.Register(nameof(PushLayoutFlag), typeof(bool), typeof(NorrorelReportDesigner), new PropertyMetadata(false, PushLayoutFlagChanged));

    /// <summary>
    /// Any new value, including null, makes NorrorelReportChanged rebuild the designer.
    /// </summary>
    public static readonly DependencyProperty NorrorelReportProperty = DependencyProperty.Register(nameof(NorrorelReport), typeof(INorrorelReport), typeof(NorrorelReportDesigner), new PropertyMetadata(null, (s, e) => ((NorrorelReportDesigner)s).NorrorelReportChanged()));

    /// <summary>
    /// The default is true, but OnLoaded sets this and the group-sorting panel to false on every
    /// load.
    /// </summary>
    public static readonly DependencyProperty IsErrorPanelVisibleProperty = DependencyProperty.Register(nameof(IsErrorPanelVisible), typeof(bool), typeof(NorrorelReportDesigner), new PropertyMetadata(true, IsErrorPanelVisibleChanged));

    public static readonly DependencyProperty IsGroupSortingPanelVisibleProperty = DependencyProperty.Register(nameof(IsGroupSortingPanelVisible), typeof(bool), typeof(NorrorelReportDesigner), new PropertyMetadata(true, IsGroupSortingPanelVisibleChanged));

    public static readonly DependencyProperty IsReportExplorerVisibleProperty = DependencyProperty.Register(nameof(IsReportExplorerVisible), typeof(bool), typeof(NorrorelReportDesigner), new PropertyMetadata(true, IsReportExplorerVisibleChanged));

    public static readonly DependencyProperty IsPropertiesVisibleProperty = DependencyProperty.Register(nameof(IsPropertiesVisible), typeof(bool), typeof(NorrorelReportDesigner), new PropertyMetadata(true, IsPropertiesVisibleChanged));

    public static readonly DependencyProperty IsToolboxVisibleProperty = DependencyProperty.Register(nameof(IsToolboxVisible), typeof(bool), typeof(NorrorelReportDesigner), new PropertyMetadata(true, IsToolboxVisibleChanged));

    /// <summary>
    /// Registered without a change callback, so it only stores the settings object.
    /// </summary>
    public static readonly DependencyProperty UserSettingsProperty = DependencyProperty.Register("UserSettings", typeof(IControlUserSetting), typeof(NorrorelReportDesigner), new PropertyMetadata(null));
    #endregion

    /// <summary>
    /// Zoom of the Ctrl+Alt+Shift+P PDF dialog, carried from one opening to the next; it starts at
    /// 0.
    /// </summary>
    private double reportPdfZoomFactor = 0;

    public NorrorelReportDesigner()
    {
        View = new ReportDesignerClassicView();

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        LostFocus += OnLostFocus;

        ActiveDocumentChanged += OnActiveDocumentChanged;
        // These are process-wide DevExpress settings, so they affect every report designer and not
        // just this instance.
        DevExpress.XtraReports.Configuration.Settings.Default.UserDesignerOptions.DataBindingMode = DataBindingMode.Expressions;
        DevExpress.XtraReports.Configuration.Settings.Default.UserDesignerOptions.ConvertBindingsToExpressions = PromptBoolean.True;
    }

    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
        // LostFocus is a bubbling routed event, so focus leaving any child element of the designer
        // also triggers a push.
        PushLayoutToEntity("LostFocus");
    }

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        // Run on every Loaded, so these two values override whatever was bound or set before the
        // control loaded.
        IsGroupSortingPanelVisible = false;
        IsErrorPanelVisible = false;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        ReportGalleryExtension.RegisterExtensionGlobal(new ReportGalleryDirectoryExtension());
    }

    public Func<Task<NorrorelReportDataSource>> GetDataSourceForPreviewFunc
    {
        get => (Func<Task<NorrorelReportDataSource>>)GetValue(GetDataSourceForPreviewFuncProperty);
        set => SetValue(GetDataSourceForPreviewFuncProperty, value);
    }

    protected override void OnDocumentClosing(object sender, ReportDesignerDocumentClosingEventArgs e)
    {
        // The confirmation prompt is turned off; the layout is written to the entity on the next
        // line instead.
        e.ShowConfirmationMessageIfDocumentContainsUnsavedChanges = false;
        PushLayoutToEntity("DocumentCLosing");

        // Removing the handlers stops the closing document's diagram from triggering further
        // pushes.
        UnbindDiagramEvents(e.Document);
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        //Remove new default Ribbon, save-buttons and open button.
        RibbonCustomizationActions.Add(new RemoveAction { ElementName = "DevExpress_Xpf_Reports_Ribbon_bNew" });
        RibbonCustomizationActions.Add(new RemoveAction { ElementName = "DevExpress_Xpf_Reports_Ribbon_bSave" });
        RibbonCustomizationActions.Add(new RemoveAction { ElementName = "DevExpress_Xpf_Reports_Ribbon_bSaveAs" });
        RibbonCustomizationActions.Add(new RemoveAction { ElementName = "DevExpress_Xpf_Reports_Ribbon_bOpen" });

        // Removes the report group from the designer ribbon page along with the buttons above.
        RibbonCustomizationActions.Add(new RemoveAction
        {
            ElementName = "DevExpress_Xpf_Reports_Ribbon_rgReport",
            ContainerName = "DevExpress_Xpf_Reports_Ribbon_rpDesigner"
        });
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Only the left Alt key is checked, so Right Alt does not trigger the shortcuts below.
        var altKeyIsDown = Keyboard.IsKeyDown(Key.LeftAlt);
        var shiftKeyIsDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        var ctrlKeyIsDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        if (ctrlKeyIsDown && !shiftKeyIsDown && !altKeyIsDown && e.Key == Key.S) //CTRL + S
            e.Handled = true; //Disable savekey

        // Opens a dialog showing the entity's layout XML, or a placeholder text when no report is
        // set.
        if (ctrlKeyIsDown && altKeyIsDown && shiftKeyIsDown && e.Key == Key.X) //CTRL + ALT + SHIFT + X
        {
            var win = new NorrorelWindow();
            win.Owner = Window.GetWindow(this);
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Width = 1280;
            win.Height = 1024;
            var txt = new NorrorelXmlViewer();
            txt.XmlString = NorrorelReport?.ReportLayoutXml ?? "No report loaded";
            win.Content = txt;
            win.ShowDialog();
        }

        // Opens a dialog showing the entity's data source as formatted JSON; with no report or no
        // data source, the text is null.
        if (ctrlKeyIsDown && altKeyIsDown && shiftKeyIsDown && e.Key == Key.R) //CTRL + ALT + SHIFT + R
        {
            var win = new NorrorelWindow();
            win.Owner = Window.GetWindow(this);
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Width = 1280;
            win.Height = 1024;
            var txt = new NorrorelTextBox
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                TextWrapping = TextWrapping.Wrap
            };
            txt.Text = NorrorelReport?.DataSource?.ToString().FormatJson();
            win.Content = txt;
            win.ShowDialog();
        }

        // Requires an active document; the layout is read from NorrorelReport, which then must not
        // be null.
        if (ctrlKeyIsDown && altKeyIsDown && shiftKeyIsDown && e.Key == Key.P && ActiveDocument is not null)
        {
            var win = new NorrorelWindow();
            win.Owner = Window.GetWindow(this);
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Width = 1280;
            win.Height = 1024;
            var previewer = new NorrorelPdfViewer();
            // Restores the zoom from the last time this dialog was open.
            previewer.ZoomFactor = reportPdfZoomFactor;
            var rep = new XtraReport();

            // The layout comes from the entity's XML and not from the open document. It therefore
            // shows the last pushed layout, which can trail recent edits by the push delay or by a
            // push that was skipped.
            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(NorrorelReport.ReportLayoutXml.RemoveUTF8Header())))
            {
                rep.LoadLayoutFromXml(stream);
            }

            rep.DataSource = NorrorelReport.DataSource;
            // Uses default PDF export options.
            var arr = new PdfExportOptions();

            using (var ms = new MemoryStream())
            {
                rep.ExportToPdf(ms, arr);
                ms.Position = 0; 
                byte[] pdfBytes = ms.ToArray();
                // The PDF bytes go through Zip, Base64, decoding and Unzip before the result
                // reaches the viewer.
                var zippedFile = Convert.ToBase64String(pdfBytes.Zip());
                var unzip = Convert.FromBase64String(zippedFile).Unzip();
                // ms2 lives outside the using block because the viewer reads it after ms is
                // disposed.
                var ms2 = new MemoryStream(unzip);
                ms2.Position = 0;
                
                previewer.DocumentSource = ms2;
            }
            win.Content = previewer;
            win.ShowDialog();
            // Stores the zoom the user left, for the next time the dialog opens.
            reportPdfZoomFactor = previewer.ZoomFactor;
        }
    }

    private void OnActiveDocumentChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The previous document is detached first, so only the current diagram triggers pushes.
        UnbindDiagramEvents(e.OldValue as ReportDesignerDocument);

        // A document without a report gets no handlers.
        if(ActiveDocument?.Report is null) 
            return;
        
        //Binding to changes
        ActiveDocument.Diagram.ItemContentChanged += DiagramOnItemContentChanged;
        ActiveDocument.Diagram.ItemsChanged += DiagramOnItemsChanged;
        ActiveDocument.Diagram.ItemBoundsChanged += DiagramOnItemBoundsChanged;
        ActiveDocument.Diagram.SelectionChanged += DiagramOnSelectionChanged;
        
        // Lets preview clones get the data source (see ActiveDocumentOnReportCloned).
        ActiveDocument.ReportCloned += ActiveDocumentOnReportCloned;
        
        // Binds Ctrl+S on the diagram to NotACommand, so the shortcut does nothing there, matching
        // OnPreviewKeyDown.
        ActiveDocument.Diagram.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.S, ModifierKeys.Control));
    }

    private void ActiveDocumentOnReportCloned(object sender, ReportClonedEventArgs e)
    {
        // Falls back to the bound data when no preview supplier is set.
        var datasource = ReportDataSource;
        
        if(GetDataSourceForPreviewFunc != null)
            AsyncHelpers.RunSync(async () =>
            {
                return datasource = await GetDataSourceForPreviewFunc();
            } );
        
        e.Cloned.DataSource = datasource;
    }


    /// <summary>
    /// Bounds changes fire repeatedly during a drag; the guard in PushLayoutToEntity drops calls
    /// while a push is pending.
    /// </summary>
    private void DiagramOnItemBoundsChanged(object s, DiagramItemBoundsChangedEventArgs eventArgs)
    {
        PushLayoutToEntity("ItemBoundsChanged");
    }

    private void DiagramOnItemsChanged(object s, DiagramItemsChangedEventArgs e)
    {
        PushLayoutToEntity("ItemsChanged");
    }

    private void DiagramOnItemContentChanged(object s, DiagramItemContentChangedEventArgs e)
    {
        PushLayoutToEntity("ItemContentChanged");
    }

    /// <summary>
    /// Selection changes also push, so the entity is refreshed even when the user only clicks
    /// around.
    /// </summary>
    private void DiagramOnSelectionChanged(object sender, DiagramSelectionChangedEventArgs diagramSelectionChangedEventArgs)
    {
        PushLayoutToEntity("SelectionChanged");
    }

    private void UnbindDiagramEvents(ReportDesignerDocument activedocument)
    {
        // A null document or a document without a diagram leaves nothing to unbind.
        var prev = activedocument?.Diagram;
        if (prev is null) return;

        prev.ItemContentChanged -= DiagramOnItemContentChanged;
        prev.ItemsChanged -= DiagramOnItemsChanged;
        prev.ItemBoundsChanged -= DiagramOnItemBoundsChanged;
        prev.SelectionChanged -= DiagramOnSelectionChanged;
    }


    public INorrorelReport NorrorelReport
    {
        get => (INorrorelReport)GetValue(NorrorelReportProperty);
        set => SetValue(NorrorelReportProperty, value);
    }


    /// <summary>
    /// True from the moment a push starts until its finally block runs. Calls made in that window
    /// return instead of queuing. For example, a burst of bounds events within the 20 ms delay
    /// gives one push that reads the layout after the delay.
    /// </summary>
    private bool _isupdatingLayout = false;
    /// <summary>
    /// The entity that receives pushed layouts. NorrorelReportChanged assigns it only after pushing
    /// the old layout.
    /// </summary>
    private INorrorelReport _layoutTarget;
    /// <summary>
    /// Serializes the active report layout into NorrorelReport.ReportLayoutXml and refreshes any
    /// external preview. This is async void, so exceptions from serialization are not observed by
    /// callers; the finally block still clears the guard.
    /// </summary>
    private async void PushLayoutToEntity(string comingFrom, bool applyDelay = true)
    {
        if(NorrorelReport is null) return;
        // Read before any await. The push that NorrorelReportChanged starts therefore still
        // targets the previous entity, even though _layoutTarget is reassigned right after that
        // call returns.
        var target = _layoutTarget;

        // The report is also captured before the delay, so the layout serialized later is that of
        // the document active now.
        var report = ActiveDocument?.Report;
        if(report is null) return;
        if (_isupdatingLayout) return;
        _isupdatingLayout = true;

        // With applyDelay false there is no await, so the whole push runs synchronously before the
        // method returns.
        if (applyDelay)
            await Task.Delay(20);


        try
        {

            Debug.WriteLine($"Pushing layout to entity (coming from '{comingFrom}')");

            string layout;
            using (MemoryStream stream = new MemoryStream())
            {
                // The layout is saved as UTF-8 bytes, turned into a string, and has its UTF-8
                // header removed before it is stored.
                report.SaveLayoutToXml(stream);
                stream.Position = 0;
                byte[] bytes = stream.ToArray();
                layout = Encoding.UTF8.GetString(bytes); // Convert from UTF-8 array.
            }

            // The entity whose layout is open is captured before the awaited delay, because
            // NorrorelReport may have been replaced or cleared meanwhile.
            if (target is not null)
            {
                target.ReportLayoutXml = layout.RemoveUTF8Header();
                target.UpdateExternalPreview?.Invoke();
            }
        }
        finally
        {
            // Clears the guard even when serialization throws, so later pushes are not blocked.
            _isupdatingLayout = false;
        }
    }

    /// <summary>
    /// Private. It is only set through the binding made in NorrorelReportChanged.
    /// </summary>
    private object ReportDataSource
    {
        get => GetValue(ReportDataSourceProperty);
        set => SetValue(ReportDataSourceProperty, value);
    }

    private static void ReportDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {

        var s = (NorrorelReportDesigner)d;
        // With no documents open, for example before NorrorelReport is first set, new data is
        // ignored.
        if (s.InternalDocuments.Any())
        {
            // The same report instance is reused, so its current layout survives. It gets the new
            // data and is reopened after all documents close.
            var report = s.InternalDocuments.First().Report;
            report.DataSource = e.NewValue;
            s.InternalDocuments.ToList().ForEach(x => x.Close(true));
            s.OpenDocument(report);
        }
    }

    public bool PushLayoutFlag
    {
        get => (bool)GetValue(PushLayoutFlagProperty);
        set => SetValue(PushLayoutFlagProperty, value);
    }

    private static void PushLayoutFlagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var s = (NorrorelReportDesigner)d;
        // A change to false does nothing; a change to true pushes immediately without the delay.
        if (s.PushLayoutFlag)
        {
            s.PushLayoutToEntity(nameof(PushLayoutFlagChanged), false);
        }
    }

    /// <summary>
    /// Rebuilds the designer for the current NorrorelReport: saves the old layout first (unless
    /// called via UpdateDesigner), closes all documents, then loads the layout or starts an empty
    /// report. The old layout is pushed before the documents are closed, because the push reads
    /// ActiveDocument.
    /// </summary>
    private void NorrorelReportChanged(bool pushLayoutToEntity = true)
    {
        var designer = this;
        // The old layout must be pushed while the old document is still active, because the push
        // reads ActiveDocument.
        if (pushLayoutToEntity) designer.PushLayoutToEntity(nameof(NorrorelReportChanged));
        _layoutTarget = NorrorelReport;
        
        // The active document is closed first, then every remaining document.
        if(designer.ActiveDocument?.Report is not null)
            designer.ActiveDocument.Close(true); //Close and remove the document, switch DataSource and reopen.

        designer.Documents.ToList().ForEach(x => x.Close(true));

        // With no entity, the designer stays empty.
        if (NorrorelReport is null) 
            return;
            
            
        // Assigned only when unset, so the first designer to open an entity keeps this callback.
        if (NorrorelReport.UpdateDesigner is null)
            NorrorelReport.UpdateDesigner = designer.UpdateDesigner;

        var report = new XtraReport();
        // With no layout, the unit follows the current culture's region. For example, de-DE is
        // metric and gives TenthsOfAMillimeter, while en-US is not and gives HundredthsOfAnInch.
        if (string.IsNullOrEmpty(NorrorelReport.ReportLayoutXml))
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var region = new Region(culture.Name);
            report.ReportUnit = region.IsMetric ? ReportUnit.TenthsOfAMillimeter : ReportUnit.HundredthsOfAnInch;
        }
        else
        {
            // Leading '?' characters and the UTF-8 header are removed before the XML is loaded.
            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(NorrorelReport.ReportLayoutXml.TrimStart('?').RemoveUTF8Header())))
            {
                report.LoadLayoutFromXml(stream);
            }
        }

        //Load datasource
        report.DataSource = NorrorelReport.DataSource;

        designer.OpenDocument(report);

        //Update the preview
        NorrorelReport.UpdateExternalPreview?.Invoke();
        // Unlike UpdateDesigner, this callback is overwritten on every rebuild.
        NorrorelReport.UpdateInternalPreview = designer.UpdateInternalPreview;
            
        // Keeps ReportDataSource in step with NorrorelReport.DataSource, so a later data change
        // reopens the document through ReportDataSourceChanged.
        designer.BindTo(ReportDataSourceProperty, () => NorrorelReport.DataSource);
    }

    /// <summary>
    /// Skips the initial push, so a layout already written to the entity is not overwritten by the
    /// old document before the reload.
    /// </summary>
    private void UpdateDesigner() => NorrorelReportChanged(false);

    private void UpdateInternalPreview()
    {
        // Rebuilds the active document's preview; the true argument asks DevExpress to build the
        // pages in the background.
        ActiveDocument?.PreviewReport?.CreateDocument(true);
    }

    public bool IsErrorPanelVisible
    {
        get => (bool)GetValue(IsErrorPanelVisibleProperty);
        set => SetValue(IsErrorPanelVisibleProperty, value);
    }

    private static void IsErrorPanelVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelReportDesigner ctrl)
        {
            var value = (bool)e.NewValue;
            // true maps to Auto and false to Hidden; the four panel callbacks below follow the
            // same rule.
            ctrl.ErrorPanelOptions.Visibility = value ? DockPanelVisibility.Auto : DockPanelVisibility.Hidden;
        }
    }

    public bool IsGroupSortingPanelVisible
    {
        get => (bool)GetValue(IsGroupSortingPanelVisibleProperty);
        set => SetValue(IsGroupSortingPanelVisibleProperty, value);
    }

    private static void IsGroupSortingPanelVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelReportDesigner ctrl)
        {
            var value = (bool)e.NewValue;
            ctrl.GroupAndSortPanelOptions.Visibility = value ? DockPanelVisibility.Auto : DockPanelVisibility.Hidden;
        }
    }

    public bool IsReportExplorerVisible
    {
        get => (bool)GetValue(IsReportExplorerVisibleProperty);
        set => SetValue(IsReportExplorerVisibleProperty, value);
    }

    private static void IsReportExplorerVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelReportDesigner ctrl)
        {
            var value = (bool)e.NewValue;
            ctrl.ReportExplorerOptions.Visibility = value ? DockPanelVisibility.Auto : DockPanelVisibility.Hidden;
        }
    }

    public bool IsPropertiesVisible
    {
        get => (bool)GetValue(IsPropertiesVisibleProperty);
        set => SetValue(IsPropertiesVisibleProperty, value);
    }

    private static void IsPropertiesVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelReportDesigner ctrl)
        {
            var value = (bool)e.NewValue;
            ctrl.PropertyGridOptions.Visibility = value ? DockPanelVisibility.Auto : DockPanelVisibility.Hidden;
        }
    }

    public bool IsToolboxVisible
    {
        get => (bool)GetValue(IsToolboxVisibleProperty);
        set => SetValue(IsToolboxVisibleProperty, value);
    }

    private static void IsToolboxVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelReportDesigner ctrl)
        {
            var value = (bool)e.NewValue;
            // IsToolboxVisible controls the ReportGalleryOptions panel.
            ctrl.ReportGalleryOptions.Visibility = value ? DockPanelVisibility.Auto : DockPanelVisibility.Hidden;
        }
    }
    
    #region Implementation of ISupportsUserSettings

    public string ReadUserSettingsFromControl()
    {
        // Captures the control's current settings and serializes them to JSON.
        var lastSavedDesignerSettings = new NorrorelReportDesignerSettings(this);

        return lastSavedDesignerSettings.ToJson();
    }

    public void ApplyUserSettingsToControl(string serializedSettings)
    {
        // A null or empty string leaves the control unchanged.
        if (string.IsNullOrEmpty(serializedSettings)) 
            return;
        
        var settings = serializedSettings.FromJson<NorrorelReportDesignerSettings>();
        settings.ApplySettings(this);
    }

    public IControlUserSetting UserSettings
    {
        get => (IControlUserSetting)GetValue(UserSettingsProperty);
        set => SetValue(UserSettingsProperty, value);
    }
    #endregion
}
