/*
 * Holds a settable ExceptionCodeType: error, information, question or warning.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasExceptionCodeType
  {
    ExceptionCodeType ExceptionCodeType { get; set; }
  }
}
