using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.DragDrop
{
    /// <summary>
    /// Drag-drop managers whose preview shows snapshots of the dragged rows.
    /// </summary>
    public interface IDragRowVisibilitySupport
    {
        bool OnlyAllowDropIntoNode { get; set; }

        List<object>? DraggingRowsData { get; set; }
    }
}
