/*
 * Holds a settable multi-language description and a settable multi-language extended description.
 */
using Norrorel.Framework.Blobs;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasMultiLanguageDescriptions
{
  MultiLanguageText Description { get; set; }
  MultiLanguageText ExtendedDescription { get; set; }
}
