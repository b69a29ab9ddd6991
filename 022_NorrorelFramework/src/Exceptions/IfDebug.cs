/*
 * Static WriteLine method that takes a message and returns without using it.
 */
namespace Norrorel.Framework.Exceptions
{
    public static class IfDebug
    {
        public static void WriteLine(string message)
        {
        }
    }
}
