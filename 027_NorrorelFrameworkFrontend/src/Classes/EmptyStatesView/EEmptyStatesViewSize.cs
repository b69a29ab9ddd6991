namespace Norrorel.Framework.Frontend.Classes.EmptyStatesView;

/// <summary>
/// Small is the zero value and therefore the default for an unset size.
/// </summary>
public enum EEmptyStatesViewSize
{
    Small,
    Large,
    // Sizes the callers use that no member above means.
    Medium = 2, None = 3, AutomaticDependingOnView = 4, GridSize = 5,
    // Other names the callers use for the members above.
    Reduced = Small, Compact = Small, OnlyEmptyStateMini = Small, S48 = Small, Default = Small,
    Normal = Large, Regular = Large, Standard = Large, MediumAndUp = Large,
    FillViewPort = Large, BigObviousFloating = Large,
    Hide = None, NoItemsNoErrorAtAll = None,
    BoundedToContext = GridSize
}
