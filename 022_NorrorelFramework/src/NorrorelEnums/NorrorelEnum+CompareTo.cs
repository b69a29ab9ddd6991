/*
 * Orders enums of the same exact runtime type by Name. A null argument, a non-enum or a different
 * runtime type returns -1, whichever side is compared first.
 */
using System;

namespace Norrorel.Framework.NorrorelEnums;

public partial class NorrorelEnum
{
    #region Methods

    public int CompareTo(object obj)
    {
        if (!(obj is NorrorelEnum x))
        {
            return -1;
        }

        if (x.GetType() != this.GetType())
        {
            return -1;
        }

        if (ReferenceEquals(this, obj))
        {
            return 0;
        }

        // Names sort in ascending ordinal
        // order.
        return string.Compare(this.Name, x.Name, StringComparison.Ordinal);
    }

    #endregion
}
