/*
 * Pairs a settable blocking collection of serving ids with a read-only list of servings.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainInterfaces;

public interface IHasServings
{
    BlockingEntityIdBlobCollection ServingIds { get; set; }
    List<ListServing> Servings { get; }
}
