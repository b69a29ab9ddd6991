/*
 * A ribbon window that takes its title from a translate token and can optionally be dragged by a
 * left click anywhere on it. It saves and restores its layout through a WindowUserSetting. The
 * setting registers the window when it is assigned and again on Initialized, and it unregisters
 * the window on Closing. Saved settings are JSON for NorrorelWindowSettings. An empty string falls
 * back to DefaultWidth and DefaultHeight, centred on the screen. Changing either default reapplies
 * that fallback as long as no serialized value is stored.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Xpf.Ribbon;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelRibbonWindow : DXRibbonWindow, ISupportsUserSettings, IHasTranslateToken {
    #region DependencyProperties
    public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register(nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelRibbonWindow), new PropertyMetadata(NorrorelTranslateToken.MissingToken));
    public static readonly DependencyProperty DragOnMouseDownProperty = DependencyProperty.Register(nameof(DragOnMouseDown), typeof(bool), typeof(NorrorelRibbonWindow), new PropertyMetadata(default(bool)));
    public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(nameof(Image), typeof(NorrorelImage), typeof(NorrorelRibbonWindow), new PropertyMetadata(NorrorelImage.NotSet, OnImageChanged));
    public static readonly DependencyProperty WindowUserSettingProperty = DependencyProperty.Register(nameof(WindowUserSetting), typeof(WindowUserSetting), typeof(NorrorelRibbonWindow), new PropertyMetadata(null, WindowUserSettingChanged));
    public static readonly DependencyProperty DefaultWidthProperty = DependencyProperty.Register(nameof(DefaultWidth), typeof(double), typeof(NorrorelRibbonWindow), new PropertyMetadata(800.1d, SetDefault));
    public static readonly DependencyProperty DefaultHeightProperty = DependencyProperty.Register(nameof(DefaultHeight), typeof(double), typeof(NorrorelRibbonWindow), new PropertyMetadata(600.1d, SetDefault));
    #endregion DependencyProperties
    #region Constructors
    public NorrorelRibbonWindow() {
        this.Initialized += (s, e) => {
            this.WindowUserSetting?.Register(this);
        };
        this.Closing += (s, e) => {
            this.WindowUserSetting?.Unregister(this, true);
        };
        this.MouseDown += this.OnMouseDown;
        // WPF clamps any restored or default size below 768×432 to these minimums.
        this.MinWidth = 768;
        this.MinHeight = 432;
    }
    #endregion Constructors
    #region Overrides
    protected override void OnInitialized(EventArgs e) {
        // The binding is set before base.OnInitialized raises Initialized, so the title is bound
        // before the Initialized handler registers the user setting.
        this.BindTo(TitleProperty, () => this.TranslateToken.TokenTranslatedValue);
        base.OnInitialized(e);
    }
    #endregion Overrides
    #region Callbacks
    private void OnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs) {
        if (this.DragOnMouseDown) {
            if (mouseButtonEventArgs.ChangedButton == MouseButton.Left) {
                // DragMove throws when the left button is no longer down at the moment of the
                // call. The empty catch keeps such a click from ending the application.
                try {
                    this.DragMove();
                } catch {
                    // ignored
                }
            }
        }
    }
    #endregion Callbacks
    #region Properties
    public NorrorelTranslateToken TranslateToken {
        get {
            return (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
        }
        set {
            SetValue(TranslateTokenProperty, value);
        }
    }

    public bool DragOnMouseDown {
        get {
            return (bool)GetValue(DragOnMouseDownProperty);
        }
        set {
            SetValue(DragOnMouseDownProperty, value);
        }
    }

    public NorrorelImage Image {
        get {
            return (NorrorelImage)GetValue(ImageProperty);
        }
        set {
            SetValue(ImageProperty, value);
        }
    }

    /// <summary>
    /// Runs only on a real change, so the NotSet default never produces an icon unless Image is
    /// assigned. Each new value becomes the window icon at the 32-pixel size.
    /// </summary>
    private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        NorrorelRibbonWindow control = (NorrorelRibbonWindow)d;
        var value = (NorrorelImage)e.NewValue;
        control.Icon = value.ToImageSource(NorrorelImageSize.Size32);
    }

    /// <summary>
    /// Captures the window's current state through NorrorelWindowSettings.CreateFrom and returns it
    /// as a JSON string.
    /// </summary>
    public string ReadUserSettingsFromControl() {
        var o = NorrorelWindowSettings.CreateFrom(this);
        return o.ToJson();
    }

    /// <summary>
    /// A null or whitespace string means there is nothing saved, so the window takes the default
    /// size centred on the screen. Any other string is deserialized and applied, and the code
    /// assumes deserialization returns an object.
    /// </summary>
    public void ApplyUserSettingsToControl(string settings) {
        if (string.IsNullOrWhiteSpace(settings)) {
            Width = this.DefaultWidth;
            Height = this.DefaultHeight;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        } else {
            NorrorelWindowSettings? jObject = settings.FromJson<NorrorelWindowSettings>();
            jObject!.ApplySettings(this);
        }
    }

    /// <summary>
    /// The Window should add an implementation of IControlUserSetting as a property.
    /// Suggestion:
    /// public IControlUserSetting UserSettings => this.WindowUserSetting;
    /// </summary>
    public IControlUserSetting UserSettings => this.WindowUserSetting;

    /// <summary>
    /// An instance of WindowUserSetting is stored for the Window. 
    /// </summary>
    public WindowUserSetting WindowUserSetting {
        get => (WindowUserSetting)GetValue(WindowUserSettingProperty);
        set => SetValue(WindowUserSettingProperty, value);
    }

    /// <summary>
    /// A new setting registers the window and copies its default size into the window. Each copy
    /// fires SetDefault when the value differs. Assigning null does nothing beyond storing it.
    /// </summary>
    private static void WindowUserSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var window = (NorrorelRibbonWindow)d;
        if (e.NewValue is WindowUserSetting setting) {
            setting.Register(window);
            window.DefaultWidth = setting.DefaultWidth;
            window.DefaultHeight = setting.DefaultHeight;
        }
    }

    public double DefaultWidth {
        get {
            return (double)GetValue(DefaultWidthProperty);
        }
        set {
            SetValue(DefaultWidthProperty, value);
        }
    }

    public double DefaultHeight {
        get {
            return (double)GetValue(DefaultHeightProperty);
        }
        set {
            SetValue(DefaultHeightProperty, value);
        }
    }

    /// <summary>
    /// Runs on each change of DefaultWidth or DefaultHeight. For example, with no stored serialized
    /// value, setting DefaultWidth to 1000 sets Width to 1000, sets Height to the current
    /// DefaultHeight and centres the window.
    /// </summary>
    private static void SetDefault(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var window = (NorrorelRibbonWindow)d;
        if (window == null || window.WindowUserSetting?.SerializedValue == null) {
            window.ApplyUserSettingsToControl(null);
        }
    }
    #endregion Properties
}
