/*
 * Reports whether an operation succeeded and gives its error as a string.
 */
namespace Norrorel.Framework.Helpers
{
  public interface IOperationResult
  {
    string Error { get; }
    bool IsSuccess { get; }
  }
}
