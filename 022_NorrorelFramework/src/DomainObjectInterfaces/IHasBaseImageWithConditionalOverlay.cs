/*
 * Exposes a base image, an overlay image, and a flag telling whether to apply the overlay.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasBaseImageWithConditionalOverlay
  {
    NorrorelImage BaseImage { get; }
    NorrorelImage OverlayImage { get; }
    bool ApplyImageOverlay { get; }
  }
}
