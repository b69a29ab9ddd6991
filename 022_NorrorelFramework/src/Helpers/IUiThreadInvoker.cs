/*
 * Runs actions or functions through the UI thread, provides two focus resetters, and checks
 * whether Caps Lock is on.
 */
using System;

namespace Norrorel.Framework.Helpers;

public interface IUiThreadInvoker
{
  void Invoke(Action method);
  T Invoke<T>(Func<T> method);
  IFocusResetter FocusResetter { get; }
  IFocusResetter FocusCleaner { get; }
  Boolean IsCapsLockToggled();
}
