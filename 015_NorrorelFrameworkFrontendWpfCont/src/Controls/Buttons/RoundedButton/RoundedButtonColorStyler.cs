/*
 * Writes a color scheme into a Button's own resource dictionary as SolidColorBrush entries keyed
 * "Button.<State>.<Target>", where resource lookups from the button and its visual tree resolve
 * them. Four public methods cover a primary and a secondary variant in blue and in red. Each
 * method adds the same eight keys: text, normal background and border, pressed background and
 * border, mouse-over background and border, and focused border. ResourceDictionary.Add throws when
 * a key already exists, so a given button can receive only one of these styles, and only once.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Buttons.RoundedButton;

public class RoundedButtonColorStyler
{
    /// <summary>
    /// Colors are built as alpha, red, green, blue, each from 0 to 255.
    /// </summary>
    private readonly Color _white = Color.FromArgb(255, 255, 255, 255);
    private readonly Color _transparent = Color.FromArgb(000, 0, 0, 0);
    /// <summary>
    /// Alpha 127 with zero red, green and blue. Color.Subtract works channel by channel, so
    /// subtracting this lowers only alpha. For example, _normalPrimaryHover (255, 11, 68, 131)
    /// minus it gives about (128, 11, 68, 131), a half-transparent version of the same blue.
    /// </summary>
    private readonly Color _halfOpacity = Color.FromArgb(127, 0, 0, 0);
    /// <summary>
    /// Serves as the background of the primary blue style and as the text and border color of the
    /// secondary blue style.
    /// </summary>
    private readonly Color _mainBlue = Color.FromArgb(255, 22, 87, 158);
    private readonly Color _normalPrimaryHover = Color.FromArgb(255, 11, 68, 131);
    /// <summary>
    /// Light tint used only for the secondary blue style's pressed and mouse-over backgrounds.
    /// </summary>
    private readonly Color _normalSecondaryHover = Color.FromArgb(255, 229, 242, 255);
    private readonly Color _mainRed = Color.FromArgb(255, 215, 0, 60);
    private readonly Color _redPrimaryHover = Color.FromArgb(255, 183, 0, 51);
    private readonly Color _redSecondaryHover = Color.FromArgb(255, 255, 236, 241);

    /// <summary>
    /// Filled blue button with white text. Pressed and hover share the darker blue, and the pressed
    /// and focused borders use that blue at about half opacity.
    /// </summary>
    public void ApplyPrimaryNormalStyle(Button button)
    {
        button.Resources.Add(CreateResourcePath(State.General, Target.Text), new SolidColorBrush(_white));
        button.Resources.Add(CreateResourcePath(State.Normal, Target.Background), new SolidColorBrush(_mainBlue));
        button.Resources.Add(CreateResourcePath(State.Normal, Target.Border), new SolidColorBrush(_mainBlue));
        button.Resources.Add(CreateResourcePath(State.Pressed, Target.Background), new SolidColorBrush(_normalPrimaryHover));
        button.Resources.Add(CreateResourcePath(State.Pressed, Target.Border), new SolidColorBrush(Color.Subtract(_normalPrimaryHover, _halfOpacity)));
        button.Resources.Add(CreateResourcePath(State.MouseOver, Target.Background), new SolidColorBrush(_normalPrimaryHover));
        button.Resources.Add(CreateResourcePath(State.MouseOver, Target.Border), new SolidColorBrush(_normalPrimaryHover));
        button.Resources.Add(CreateResourcePath(State.Focused, Target.Border), new SolidColorBrush(Color.Subtract(_normalPrimaryHover, _halfOpacity)));
    }

    /// <summary>
    /// Outlined button: a white background with blue text and border, turning to the light tint
    /// when pressed or hovered. Its focused border uses the half-opacity primary hover blue, the
    /// same as the primary style.
    /// </summary>
    public void ApplySecondaryNormalStyle(Button button)
    {
        button.Resources.Add(CreateResourcePath(State.General, Target.Text), new SolidColorBrush(_mainBlue));
        button.Resources.Add(CreateResourcePath(State.Normal, Target.Background), new SolidColorBrush(_white));
        button.Resources.Add(CreateResourcePath(State.Normal, Target.Border), new SolidColorBrush(_mainBlue));
        button.Resources.Add(CreateResourcePath(State.Pressed, Target.Background), new SolidColorBrush(_normalSecondaryHover));
        button.Resources.Add(CreateResourcePath(State.Pressed, Target.Border), new SolidColorBrush(Color.Subtract(_mainBlue, _halfOpacity)));
        button.Resources.Add(CreateResourcePath(State.MouseOver, Target.Background), new SolidColorBrush(_normalSecondaryHover));
        button.Resources.Add(CreateResourcePath(State.MouseOver, Target.Border), new SolidColorBrush(_mainBlue));
        button.Resources.Add(CreateResourcePath(State.Focused, Target.Border), new SolidColorBrush(Color.Subtract(_normalPrimaryHover, _halfOpacity)));
    }

    /// <summary>
    /// Same layout as the primary blue style with red colors substituted.
    /// </summary>
    public void ApplyPrimaryRedStyle(Button button)
    {
        button.Resources.Add(CreateResourcePath(State.General, Target.Text), new SolidColorBrush(_white));
        button.Resources.Add(CreateResourcePath(State.Normal, Target.Background), new SolidColorBrush(_mainRed));
        button.Resources.Add(CreateResourcePath(State.Normal, Target.Border), new SolidColorBrush(_mainRed));
        button.Resources.Add(CreateResourcePath(State.Pressed, Target.Background), new SolidColorBrush(_redPrimaryHover));
        button.Resources.Add(CreateResourcePath(State.Pressed, Target.Border), new SolidColorBrush(Color.Subtract(_redPrimaryHover, _halfOpacity)));
        button.Resources.Add(CreateResourcePath(State.MouseOver, Target.Background), new SolidColorBrush(_redPrimaryHover));
        button.Resources.Add(CreateResourcePath(State.MouseOver, Target.Border), new SolidColorBrush(_redPrimaryHover));
        button.Resources.Add(CreateResourcePath(State.Focused, Target.Border), new SolidColorBrush(Color.Subtract(_redPrimaryHover, _halfOpacity)));
    }

    /// <summary>
    /// Same layout as the secondary blue style with red colors. The focused border takes the
    /// half-opacity primary red hover color.
    /// </summary>
    public void ApplySecondaryRedStyle(Button button)
    {
        button.Resources.Add(CreateResourcePath(State.General, Target.Text), new SolidColorBrush(_mainRed));
        button.Resources.Add(CreateResourcePath(State.Normal, Target.Background), new SolidColorBrush(_white));
        button.Resources.Add(CreateResourcePath(State.Normal, Target.Border), new SolidColorBrush(_mainRed));
        button.Resources.Add(CreateResourcePath(State.Pressed, Target.Background), new SolidColorBrush(_redSecondaryHover));
        button.Resources.Add(CreateResourcePath(State.Pressed, Target.Border), new SolidColorBrush(Color.Subtract(_mainRed, _halfOpacity)));
        button.Resources.Add(CreateResourcePath(State.MouseOver, Target.Background), new SolidColorBrush(_redSecondaryHover));
        button.Resources.Add(CreateResourcePath(State.MouseOver, Target.Border), new SolidColorBrush(_mainRed));
        button.Resources.Add(CreateResourcePath(State.Focused, Target.Border), new SolidColorBrush(Color.Subtract(_redPrimaryHover, _halfOpacity)));
    }

    /// <summary>
    /// string.Join calls ToString on each enum value, so State.MouseOver and Target.Background give
    /// "Button.MouseOver.Background".
    /// </summary>
    private string CreateResourcePath(State state, Target target)
    {
        return string.Join(".", "Button", state, target );
    }

    /// <summary>
    /// The member names become part of the resource keys, so renaming one changes the key that
    /// lookups must use.
    /// </summary>
    private enum State
    {
        General,
        Normal,
        Pressed,
        MouseOver,
        Focused,
    }

    private enum Target
    {
        Text,
        Border,
        Background,
    }
}
