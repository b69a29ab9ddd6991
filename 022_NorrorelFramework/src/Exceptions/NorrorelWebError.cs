using Norrorel.Framework.Core;

namespace Norrorel.Framework.Exceptions
{
    /// <summary>
    /// Serializable form of an exception. Code holds the code's name, resolved back by
    /// NorrorelExceptionCode.GetByName.
    /// </summary>
    public class NorrorelWebError
    {
        public string Code { get; set; }
        public TokenWithParameters MessageToken { get; set; }
        public TokenWithParameters DescriptionToken { get; set; }
        public string ExtraInfo { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionType { get; set; }
        public string StackTrace { get; set; }
        public string OperationId { get; set; }
        public string SessionId { get; set; }
        public string Url { get; set; }
    }
}
