/*
 * Base framework exception that carries an exception code, translation tokens for the message and
 * description, and diagnostic data. The plain-string constructor wraps its strings in tokens and
 * hands off to the token constructor. The NorrorelWebError constructor rebuilds an exception from
 * its serialized form, including the server stack trace, which then replaces the local one in
 * StackTrace.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Exceptions
{
    public class NorrorelException : ApplicationException
    {
        public NorrorelException(NorrorelExceptionCode code, string message = null, string description = null, Exception innerException = null, string extrainfo = null)
            : this(code, new TokenWithParameters(message), new TokenWithParameters(description), innerException, extrainfo)
        { }

        public NorrorelException(NorrorelExceptionCode code, TokenWithParameters messageToken, TokenWithParameters descriptionToken = null, Exception innerException = null, string extrainfo = null)
            : base(messageToken.Token, innerException)
        {
            Code = code;
            ExtraInfo = extrainfo;
            MessageToken = messageToken;
            // A missing description becomes an empty token, so this constructor never leaves
            // DescriptionToken null.
            DescriptionToken = descriptionToken ?? new TokenWithParameters();
        }

        public NorrorelException(NorrorelWebError err)
            : base($"{err.MessageToken} {err.ExceptionMessage}")
        {
            // If GetByName finds no code for the serialized name, Code falls back to NoCode
            // instead of staying null.
            Code = NorrorelExceptionCode.GetByName(err.Code) ?? NorrorelExceptionCode.NoCode;
            ExtraInfo = err.ExtraInfo;
            MessageToken = err.MessageToken;
            DescriptionToken = err.DescriptionToken;
            ServerStackTrace = err.StackTrace;
            Url = err.Url;
            OperationId = err.OperationId;
            SessionId = err.SessionId;
        }

        public NorrorelExceptionCode Code { get; set; }
        public string ExtraInfo { get; set; }
        public bool Handled { get; set; }
        public string ServerStackTrace { get; set; }
        public string OperationId { get; set; }
        public string SessionId { get; set; }
        public TokenWithParameters MessageToken { get; set; }
        public TokenWithParameters DescriptionToken { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// A server stack trace, when present, is reported in place of the local trace, so logs
        /// show where the error was first thrown.
        /// </summary>
        public override string StackTrace => ServerStackTrace != null ? ServerStackTrace : base.StackTrace;
    }
}
