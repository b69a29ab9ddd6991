/*
 * Exception type for corrupted data that adds no members of its own. Its three constructors pass
 * plain text, translation tokens, or a deserialized web error straight on to NorrorelException, so
 * catch blocks can tell this case apart by its type.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Exceptions
{
    public class CorruptedDataException : NorrorelException
    {
        public CorruptedDataException(NorrorelExceptionCode code, string message = null, string description = null, Exception innerException = null, string extrainfo = null)
            : base(code, message, description, innerException, extrainfo)
        {
        }

        public CorruptedDataException(NorrorelExceptionCode code, TokenWithParameters messageToken, TokenWithParameters descriptionToken = null, Exception innerException = null, string extrainfo = null)
            : base(code, messageToken, descriptionToken, innerException, extrainfo)
        {
        }

        public CorruptedDataException(NorrorelWebError err) : base(err)
        {
        }
    }
}
