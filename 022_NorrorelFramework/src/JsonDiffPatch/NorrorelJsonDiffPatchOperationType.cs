/*
 * Names the patch operations add, replace, remove, move and swap.
 */
namespace Norrorel.Framework.JsonDiffPatch
{
  public enum NorrorelJsonDiffPatchOperationType
  {
    add,
    replace,
    remove,
    move,
    swap
  }
}
