/*
 * A DevExpress themed window that keeps its title in step with a translation token, its icon with
 * an image, and its caption colour with a NorrorelColor. It saves and restores its size and
 * position through a WindowUserSetting. The setting is registered on Initialized or when assigned,
 * and unregistered on Closing or when replaced. Window state moves to and from JSON through
 * NorrorelWindowSettings. When no saved value exists, DefaultWidth and DefaultHeight size the
 * window instead. With DragOnMouseDown set, a left press drags the window, and a mouse press takes
 * focus away from a focused TextBox.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Utils.Themes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelWindow : ThemedWindow, ISupportsUserSettings, IHasTranslateToken
{
    /// <summary>
    /// There is no change callback; the title follows this token only through the binding made in
    /// OnInitialized.
    /// </summary>
    public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register(nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelWindow), new PropertyMetadata(NorrorelTranslateToken.MissingToken));
    public static readonly DependencyProperty DragOnMouseDownProperty = DependencyProperty.Register(nameof(DragOnMouseDown), typeof(bool), typeof(NorrorelWindow), new PropertyMetadata(false));
    /// <summary>
    /// The default NotSet never triggers OnImageChanged; each later value is converted into the
    /// window Icon.
    /// </summary>
    public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(nameof(Image), typeof(NorrorelImage), typeof(NorrorelWindow), new PropertyMetadata(NorrorelImage.NotSet, OnImageChanged));
    /// <summary>
    /// Only non-null colours change the caption brushes, so setting this back to null keeps the
    /// last colour.
    /// </summary>
    public static readonly DependencyProperty TitleBarBackgroundProperty = DependencyProperty.Register(nameof(TitleBarBackground), typeof(NorrorelColor), typeof(NorrorelWindow), new PropertyMetadata(null, TitleBarBackgroundChanged));
    /// <summary>
    /// The callback unregisters the old setting, registers the new one and copies its default size.
    /// </summary>
    public static readonly DependencyProperty WindowUserSettingProperty = DependencyProperty.Register(nameof(WindowUserSetting), typeof(WindowUserSetting), typeof(NorrorelWindow), new PropertyMetadata(null, WindowUserSettingChanged));
    /// <summary>
    /// Each change of either default runs SetDefault, which resizes the window only when no saved
    /// value exists.
    /// </summary>
    public static readonly DependencyProperty DefaultWidthProperty = DependencyProperty.Register(nameof(DefaultWidth), typeof(double), typeof(NorrorelWindow), new PropertyMetadata(800.1, SetDefault));
    public static readonly DependencyProperty DefaultHeightProperty = DependencyProperty.Register(nameof(DefaultHeight), typeof(double), typeof(NorrorelWindow), new PropertyMetadata(600.1, SetDefault));

    public NorrorelWindow()
    {
        Initialized += (s, e) => WindowUserSetting?.Register(this);
        Closing += (s, e) => WindowUserSetting?.Unregister(this, true);
        MouseDown += OnMouseDown;
        // The starting size is 768×432; defaults or saved settings can replace it later.
        Width = 768;
        Height = 432;
        MinWidth = 400;
        MinHeight = 200;
        TitleAlignment = WindowTitleAlignment.Center;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    protected override void OnInitialized(EventArgs e)
    {
        this.BindTo(TitleProperty, () => TranslateToken.TokenTranslatedValue);
        base.OnInitialized(e);
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
    {
        // DragMove throws InvalidOperationException when the left button is not pressed, and the
        // empty catch ignores any exception it raises.
        if (DragOnMouseDown && mouseButtonEventArgs.ChangedButton == MouseButton.Left)
        {
            try
            {
                DragMove();
            }
            catch
            {

            }
        }

        // Any mouse press that bubbles up to the window clears focus from a focused TextBox; for
        // example, clicking the background ends editing.
        if (Keyboard.FocusedElement is TextBox)
        {
            Keyboard.ClearFocus();
        }
    }

    public NorrorelTranslateToken TranslateToken
    {
        get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
        set => SetValue(TranslateTokenProperty, value);
    }

    public bool DragOnMouseDown
    {
        get => (bool)GetValue(DragOnMouseDownProperty);
        set => SetValue(DragOnMouseDownProperty, value);
    }

    public NorrorelImage Image
    {
        get => (NorrorelImage)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);

    }

    private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var norrorelWindow = (NorrorelWindow)d;
        var norrorelImage = (NorrorelImage)e.NewValue;
        norrorelWindow.Icon = norrorelImage.ToImageSource();
    }

    private static void TitleBarBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Values that are not colours, such as null, are ignored.
        if (e.NewValue is NorrorelColor norrorelColor)
        {
            var newBrush = norrorelColor.ToSolidColorBrush();
            var norrorelWindow = (NorrorelWindow)d;

            // Theme-independent keys for the active and inactive caption backgrounds; both receive
            // the same colour and opacity.
            var activeResourceKey = new ThemedWindowThemeKeyExtension { ResourceKey = ThemedWindowThemeKeys.ActiveCaptionBackground, IsThemeIndependent = true};
            var inactiveResourceKey = new ThemedWindowThemeKeyExtension { ResourceKey = ThemedWindowThemeKeys.InactiveCaptionBackground, IsThemeIndependent = true};

            var oldActiveBrush = norrorelWindow.FindResource(activeResourceKey) as SolidColorBrush;
            var oldInactiveBrush = norrorelWindow.FindResource(inactiveResourceKey) as SolidColorBrush;

            // A theme brush may be frozen or shared, so an editable copy is changed and stored in
            // this window's own Resources, which override the theme entry for this window only.
            var activeResource = oldActiveBrush?.Clone();
            var inactiveResource = oldInactiveBrush?.Clone();

            // A null copy means the resource is not a SolidColorBrush, and that caption keeps its
            // theme brush.
            if (activeResource is not null)
            {
                activeResource.Color = newBrush.Color;
                activeResource.Opacity = newBrush.Opacity;
                norrorelWindow.Resources[activeResourceKey] = activeResource;
            }
            if (inactiveResource is not null)
            {
                inactiveResource.Color = newBrush.Color;
                inactiveResource.Opacity = newBrush.Opacity;
                norrorelWindow.Resources[inactiveResourceKey] = inactiveResource;
            }
        }
    }

    public NorrorelColor TitleBarBackground
    {
        get => (NorrorelColor)GetValue(TitleBarBackgroundProperty);
        set => SetValue(TitleBarBackgroundProperty, value);
    }

    public string ReadUserSettingsFromControl()
    {
        // Takes a snapshot of this window into NorrorelWindowSettings and returns it as JSON.
        return NorrorelWindowSettings.CreateFrom(this).ToJson();
    }

    public void ApplyUserSettingsToControl(string settings)
    {
        // Null, empty or whitespace settings mean nothing was saved, so the window takes
        // DefaultWidth and DefaultHeight and is placed manually instead of being centred.
        if (string.IsNullOrWhiteSpace(settings))
        {
            Width = DefaultWidth;
            Height = DefaultHeight;
            WindowStartupLocation = WindowStartupLocation.Manual;
            return;
        }

        // Otherwise the JSON is deserialized and its stored values are applied to this window.
        settings.FromJson<NorrorelWindowSettings>().ApplySettings(this);
    }

    public IControlUserSetting UserSettings => WindowUserSetting;

    public WindowUserSetting WindowUserSetting
    {
        get => (WindowUserSetting)GetValue(WindowUserSettingProperty);
        set => SetValue(WindowUserSettingProperty, value);
    }

    private static void WindowUserSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The old setting is unregistered before the new one is registered, so the window is not
        // tracked by both.
        var self = (NorrorelWindow)d;
        (e.OldValue as WindowUserSetting)?.Unregister(self, true);

        if (e.NewValue is WindowUserSetting newSetting)
        {
            newSetting.Register(self);
            // Copying the defaults triggers SetDefault once for each value that changes. If the
            // new setting has no saved value, a DefaultWidth of 1000 resizes the window to 1000
            // wide with the current DefaultHeight, and the height then follows.
            self.DefaultWidth = newSetting.DefaultWidth;
            self.DefaultHeight = newSetting.DefaultHeight;
        }
    }

    public double DefaultWidth
    {
        get => (double)GetValue(DefaultWidthProperty);
        set => SetValue(DefaultWidthProperty, value);
    }

    public double DefaultHeight
    {
        get => (double)GetValue(DefaultHeightProperty);
        set => SetValue(DefaultHeightProperty, value);
    }

    /// <summary>
    /// Applies DefaultWidth and DefaultHeight when the window has no setting or the setting has no
    /// serialized value; a saved value is left untouched.
    /// </summary>
    private static void SetDefault(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var norrorelWindow = (NorrorelWindow)d;
        if (norrorelWindow is null || norrorelWindow.WindowUserSetting?.SerializedValue is null)
        {
            norrorelWindow?.ApplyUserSettingsToControl(null);
        }
    }
}
