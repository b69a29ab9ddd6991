/*
 * Bindable data for an empty-state view: which state it shows, its image, its translatable title
 * and description, and the dialog buttons it offers.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.EmptyStatesView;

[AddINotifyPropertyChangedInterface]
public class EmptyStateViewDto : IEmptyStateViewDto
{
    public NorrorelViewEmptyState EmptyState { get; set; }

    public NorrorelImage Image { get; set; }

    public NorrorelTranslateToken Title { get; set; }

    public NorrorelTranslateToken Description { get; set; }

    public List<DialogButton> Buttons { get; set; }
}
