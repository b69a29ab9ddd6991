/*
 * Exposes the form context that holds the header form's fields.
 */
using Norrorel.Framework.Frontend.Classes.Form;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IHasHeaderFormContext
{
    INorrorelFormContext HeaderFormContext { get; }
}
