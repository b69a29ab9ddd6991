/*
 * Data for one empty-state view: the state value, an image, title and description tokens, and a
 * list of dialog buttons.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.EmptyStatesView;

public interface IEmptyStateViewDto
{
    NorrorelViewEmptyState EmptyState { get; set; }

    NorrorelImage Image { get; set; }

    NorrorelTranslateToken Title { get; set; }

    NorrorelTranslateToken Description { get; set; }

    List<DialogButton> Buttons { get; set; }
}
