/*
 * Reads and sets the focused element as an object, and can be disposed.
 */
using System;

namespace Norrorel.Framework.Helpers;

public interface IFocusResetter : IDisposable
{
  Object GetFocus();
  void SetFocus(Object element);
}
