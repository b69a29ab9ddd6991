/*
 * Defines ten identifier values, numbered implicitly from zero in declaration order.
 */
namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public enum NorrorelGridFieldCopyPasteIdentifier
    {
        /// <summary>
        /// None is zero, so default or unassigned values of this enum equal None.
        /// </summary>
        None,

        Code,

        Minimum,

        Maximum,

        LowerLimit,

        UpperLimit,

        Percentage,

        Weight,

        RootMinimum,

        RootMaximum,
    }
}
