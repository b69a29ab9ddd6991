/*
 * Holds one rendered row image with its display size. GetRowImages produces these, and the drag
 * template's item images bind to them.
 */
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.DragDrop
{
    public class NorrorelDragRowImage
    {
        public ImageSource ImageSource { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
