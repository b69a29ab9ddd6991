using System.Collections.Generic;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Dtos;

/// <summary>
/// Both id lists are kept as given; null lists are allowed and count as empty in the Contains
/// checks.
/// </summary>
public class SelectedEntitiesForConfiguration(IList<int> mainIds = null, IList<int> subIds = null, bool shouldReplaceMainEntitiesFromConfig = false)
{
    public IList<int> MainIds { get; } = mainIds;

    public IList<int> SubIds { get; } = subIds;

    /// <summary>
    /// MainIds is the list of IdentificatorEntities/RecipeFolders/Materials that are selected in the prepareOrder-wizard. This list should override the IdentificatorEntities from a configuration when the '
    /// user choose a other IdentificatorEntities.
    /// </summary>
    public bool ShouldReplaceMainEntitiesFromConfig { get; } = shouldReplaceMainEntitiesFromConfig;

    /// <summary>
    /// IsNullOrEmpty makes a null list and an empty list both report false.
    /// </summary>
    public bool ContainsMainEntities { get => !MainIds.IsNullOrEmpty(); }

    public bool ContainsSubEntities { get => !SubIds.IsNullOrEmpty(); }
}
