/*
 * Describes a folder with an id, a display token, an image and a place in a hierarchy; it
 * redeclares DomainTypeName as settable.
 */
using System;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainObjects.Common;

public interface IFolder : IHasDomainType, IDisplayHierarchical, IHasId, IHasDisplayToken, IHasImage
{
  String DomainTypeName { get; set; }
}
