/*
 * Numbers the message kinds: error 0, information 1, question 2, warning 3.
 */
namespace Norrorel.Framework.Enums;

public enum ExceptionCodeType
{
  Error = 0,
  Information = 1,
  Question = 2,
  Warning = 3,
}
