/*
 * Per-field hook that receives a FieldInfo; the base version does nothing.
 */
using System.Reflection;

namespace Norrorel.Framework.NorrorelEnums;

public partial class NorrorelEnum
{
    #region Methods
    public virtual void Initialize(FieldInfo field)
    {
    }
    #endregion
}
