/*
 * Says in which directions a layout group resizes; None is an alias for NotSet, and Both for the
 * combined mode.
 */
namespace Norrorel.Framework.Enums
{
    public enum LayoutGroupResizeMode
    {
        NotSet,
        Horizontal,
        Vertical,
        HorizontalAndVertical,
        None = NotSet,
        Both = HorizontalAndVertical
    }
}
