/*
 * Exposes the image of an object as a NorrorelImage.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasImage
{
  NorrorelImage Image { get; }
}
