/*
 * Gives scripts equality checks that do nothing when the values match and otherwise throw a
 * scripting NorrorelException naming the actual and expected values, with the optional description
 * appended.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Scripting.Wrappers;

namespace Norrorel.Framework.Scripting.Helpers
{
    public class NorrorelScriptAssert : NorrorelScriptFunctionExecutor
    {
        public void EnumsAreEqual(object actual, object expected, string description = "")
        {
            // Both arguments are unboxed to int, so they must be boxed ints or int-based enums; a
            // null or any other type fails with a cast or NullReferenceException instead of the
            // validation message.
            var actualEnum = (int)actual; var expectedEnum = (int)expected;
            var name = actual.ToString();

            if (actualEnum != expectedEnum)
            {
                throw new NorrorelException(NorrorelExceptionCode.Scripting, $"Validation error: {name}={actualEnum}, expected {expectedEnum} {description}"); ;
            }
        }

        public void IntegersAreEqual(int actual, int expected, string description = "")
        {
            if (actual != expected)
            {
                throw new NorrorelException(NorrorelExceptionCode.Scripting, $"Validation error: actual {actual}, expected {expected} {description}");
            }
        }

        public void StringsAreEqual(string actual, string expected, string description = "")
        {
            if (actual != expected)
            {
                throw new NorrorelException(NorrorelExceptionCode.Scripting, $"Validation error: actual {actual}, expected {expected} {description}"); ;
            }
        }
    }
}
