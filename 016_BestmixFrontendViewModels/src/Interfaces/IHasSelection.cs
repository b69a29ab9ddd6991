/*
 * Identifies a selectable configuration page by object index, display token and page index, all
 * read-only.
 */
using Bestmix.Domain.Enums;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IHasSelection
{
    ConfigurationObjectIndex ObjectIndex { get; }

    NorrorelTranslateToken DisplayToken { get; }

    int PageIndex { get; }
}
