using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Interfaces.Builders;

namespace Norrorel.Framework.Frontend.Interfaces.Other;

/// <summary>
/// Builder classes for building up complex structures like button strips or grid fields, use at your own risk
/// </summary>
public interface IBuilderServices
{
    /// <summary>
    /// Builders for button strips, grid contexts, header forms, queries and commands.
    /// </summary>
    IButtonBuilder ButtonBuilder { get; }
    IGridContextBuilder GridContextBuilder { get; }
    IHeaderFormContextBuilder HeaderFormContextBuilder { get; }
    IDynamicQueryBuilder DynamicQueryBuilder { get; }
    ICommandBuilder CommandBuilder { get; }
}
