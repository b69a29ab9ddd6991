/*
 * Declares an interface with no members to implement.
 */
namespace Norrorel.Framework.DynamicQueries
{
    public interface IDynamicQueryBuilder
    {
    }
}
