using Norrorel.Framework.Blobs;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  /// <summary>
  /// The first property gives a text even when there is no description.
  /// </summary>
  public interface IHasDescription
  {
    string DescriptionOrNoDescription { get; }
    string DescriptionText { get; } // Fast text for use in Logging and exceptions (and reporting)
    IMultiLanguageTextRead Description { get; } // Rich and Slow description with translations
  }
}
