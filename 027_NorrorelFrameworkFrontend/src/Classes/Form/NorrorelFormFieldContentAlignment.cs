/*
 * Button content alignment for INorrorelFormField.ButtonContentAlignment; same order as
 * NorrorelGridFieldAlignment.
 */
namespace Norrorel.Framework.Frontend.Classes.Form;

public enum NorrorelFormFieldContentAlignment
{
    Left,
    Center,
    Right,
    Stretch,
}
