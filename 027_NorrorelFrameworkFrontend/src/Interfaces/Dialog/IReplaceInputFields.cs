/*
 * Two names chosen for a replace action, of which only the option name is marked required.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;

namespace Norrorel.Framework.Frontend.Interfaces.Dialog;

public interface IReplaceInputFields
{
    [RequiredField]
    string SelectedReplaceOptionName { get; set; }

    string NorrorelReplaceRowSelectionName { get; set; }
}
