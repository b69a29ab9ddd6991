using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainInterfaces;

/// <summary>
/// Ids are stored; ExtraLanguages is the resolved list for the single-site, multi-language context.
/// </summary>
public interface IHasExtraLanguages
{
    EntityIdBlobCollection? ExtraLanguageIds { get; set; }
    List<ListDataLanguage> ExtraLanguages { get; }      //while we're in a single site - multilanguage context
}
