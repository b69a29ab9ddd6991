namespace Norrorel.Framework.DomainObjects.Common;

/// <summary>
/// A record that can be shared with users per record id.
/// </summary>
public interface IShareable
{
}
