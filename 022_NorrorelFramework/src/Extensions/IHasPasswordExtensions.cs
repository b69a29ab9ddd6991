/*
 * Checks a candidate password against the one stored on an object by comparing their UTF-16 code
 * units as bytes with CryptographicOperations.FixedTimeEquals.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using static Norrorel.Framework.Extensions.ObjectExtensions;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Norrorel.Framework.Extensions
{
    public static class IHasPasswordExtensions
    {
        public static bool VerifyPassword(this IHasPassword hasPassword, string password)
        {
            // Unless the stored password passes IsNotNullOrEmpty, any candidate, even null, is
            // accepted; otherwise a null candidate fails.
            if (hasPassword.Password.IsNotNullOrEmpty())
                return password != null
                    && CryptographicOperations.FixedTimeEquals(
                        MemoryMarshal.AsBytes(hasPassword.Password.AsSpan()),
                        MemoryMarshal.AsBytes(password.AsSpan()));

            return true;
        }
    }
}
