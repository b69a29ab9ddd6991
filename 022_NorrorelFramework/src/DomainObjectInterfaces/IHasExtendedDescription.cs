using System;
using Norrorel.Framework.Blobs;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  /// <summary>
  /// Same split as IHasDescription: plain text for speed, multi-language text for full content.
  /// </summary>
  public interface IHasExtendedDescription
  {
    String ExtendedDescriptionText { get; } // Fast text for use in Logging and exceptions (and reporting)
    IMultiLanguageTextRead ExtendedDescription { get; } // Rich and Slow description with translations
  }
}
