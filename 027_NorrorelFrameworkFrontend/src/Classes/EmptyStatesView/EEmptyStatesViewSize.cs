namespace Norrorel.Framework.Frontend.Classes.EmptyStatesView;

/// <summary>
/// Small is the zero value and therefore the default for an unset size.
/// </summary>
public enum EEmptyStatesViewSize
{
    Small,
    Large,
}
