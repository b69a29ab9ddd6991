/*
 * Narrows System.ICloneable so Clone returns T; the out modifier makes the interface covariant in
 * T.
 */
using System;

namespace Norrorel.Framework.Cloning
{
    public interface ICloneable<out T> : ICloneable
    {
        new T Clone();
    }
}
