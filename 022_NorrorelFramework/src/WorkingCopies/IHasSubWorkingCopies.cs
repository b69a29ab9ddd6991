/*
 * Exposes a type's sub working copies as a get-only sequence.
 */
namespace Norrorel.Framework.WorkingCopies;

public interface IHasSubWorkingCopies
{
    IEnumerable<SubWorkingCopy> SubWorkingCopies { get; }
}
