#pragma warning disable

namespace System.Text.RegularExpressions.Generated
{
    /// <summary>
    /// Custom <see cref="Regex"/>-derived type for the expiration date regex.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.RegularExpressions.Generator", "10.0.15.3008")]
    internal sealed class ExpirationDateRegex : global::System.Text.RegularExpressions.Regex
    {
        internal static readonly ExpirationDateRegex Instance = new();

        /// <summary>Initializes the instance.</summary>
        private ExpirationDateRegex()
        {
            pattern = "ExpirationDate=(?<date>\\d{4}-\\d{2}-\\d{2})";
            roptions = global::System.Text.RegularExpressions.RegexOptions.CultureInvariant;
            Regex.ValidateMatchTimeout(RegexDefaults.s_defaultTimeout);
            internalMatchTimeout = RegexDefaults.s_defaultTimeout;
            factory = new RunnerFactory();
            CapNames = new global::System.Collections.Hashtable { { @"0", 0 }, { @"date", 1 } };
            capslist = new string[] { "0", "date" };
            capsize = 2;
        }

        /// <summary>Provides the runner that contains the custom logic implementing the specified regular expression.</summary>
        private sealed class RunnerFactory : global::System.Text.RegularExpressions.RegexRunnerFactory
        {
            /// <summary>Creates an instance of a runner based on this factory.</summary>
            protected override global::System.Text.RegularExpressions.RegexRunner CreateInstance() => new Runner();

            /// <summary>Provides the runner that contains the custom logic implementing the specified regular expression.</summary>
            private sealed class Runner : global::System.Text.RegularExpressions.RegexRunner
            {
                /// <summary>Scan the <paramref name="inputSpan"/> starting from base.runtextstart for the next match.</summary>
                /// <param name="inputSpan">The text being scanned by the regular expression.</param>
                protected override void Scan(global::System.ReadOnlySpan<char> inputSpan)
                {
                    while (TryFindNextPossibleStartingPosition(inputSpan) &&
                           !TryMatchAtCurrentPosition(inputSpan) &&
                           runtextpos != inputSpan.Length)
                    {
                        runtextpos++;
                        if (RegexDefaults.s_hasTimeout)
                        {
                            CheckTimeout();
                        }
                    }
                }

                /// <summary>Search <paramref name="inputSpan"/> starting from base.runtextpos for the next location a match could possibly start.</summary>
                /// <param name="inputSpan">The text being scanned by the regular expression.</param>
                /// <returns>true if a possible match was found; false if no more matches are possible.</returns>
                private bool TryFindNextPossibleStartingPosition(global::System.ReadOnlySpan<char> inputSpan)
                {
                    int pos = runtextpos;
                    if (pos <= inputSpan.Length - 25 &&
                        inputSpan.Slice(pos).IndexOfAny(RegexDefaults.s_indexOfString_95D4B30A16B036961A7511A0C1199D97AA861298E9F2166A97DC7D928CAB2AB9) is int i and >= 0)
                    {
                        runtextpos = pos + i;
                        return true;
                    }

                    // No match found.
                    runtextpos = inputSpan.Length;
                    return false;
                }

                /// <summary>Determine whether <paramref name="inputSpan"/> at base.runtextpos is a match for the regular expression.</summary>
                /// <param name="inputSpan">The text being scanned by the regular expression.</param>
                /// <returns>true if the regular expression matches at the current position; otherwise, false.</returns>
                private bool TryMatchAtCurrentPosition(global::System.ReadOnlySpan<char> inputSpan)
                {
                    int pos = runtextpos;
                    int original_pos = pos;

                    global::System.ReadOnlySpan<char> slice = inputSpan.Slice(pos);
                    if (!slice.StartsWith("ExpirationDate=".AsSpan()))
                    {
                        Uncapture(capturePosition: 0);
                        return false;
                    }

                    // Match a date in the format 2026-07-27
                    pos += 15;
                    slice = inputSpan.Slice(pos);
                    int dateStart = pos;
                    if ((uint)(slice.Length) < 10 ||
                        !char.IsDigit(slice[0]) ||
                        !char.IsDigit(slice[1]) ||
                        !char.IsDigit(slice[2]) ||
                        !char.IsDigit(slice[3]) ||
                        slice[4] != '-' ||
                        !char.IsDigit(slice[5]) ||
                        !char.IsDigit(slice[6]) ||
                        slice[7] != '-' ||
                        !char.IsDigit(slice[8]) ||
                        !char.IsDigit(slice[9]))
                    {
                        Uncapture(capturePosition: 0);
                        return false;
                    }

                    pos += 10;
                    slice = inputSpan.Slice(pos);
                    // Capture the value of the "date" capture.
                    Capture(1, dateStart, pos);

                    // The input matched.
                    runtextpos = pos;
                    // Capture the overall regular expression match.
                    Capture(0, original_pos, pos);
                    return true;
                }

                /// <summary>Unwind the stack to the specified <paramref name="capturePosition"/> by performing uncaptures.</summary>
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                private void Uncapture(int capturePosition)
                {
                    while (Crawlpos() > capturePosition)
                    {
                        Uncapture();
                    }
                }
            }
        }
    }

    /// <summary>Helper methods used by generated <see cref="Regex"/>-derived implementations.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.RegularExpressions.Generator", "10.0.15.3008")]
    internal static class RegexDefaults
    {
        /// <summary>Default timeout value set in <see cref="Regex.InternalMatchTimeout"/>, used when no other timeout is specified.</summary>
        internal static readonly global::System.TimeSpan s_defaultTimeout = global::System.AppContext.GetData("REGEX_DEFAULT_MATCH_TIMEOUT") is TimeSpan defaultMatchTimeout ? defaultMatchTimeout : global::System.Text.RegularExpressions.Regex.InfiniteMatchTimeout;

        /// <summary>Whether a timeout has been specified in <see cref="s_defaultTimeout"/>.</summary>
        internal static readonly bool s_hasTimeout = s_defaultTimeout != global::System.Text.RegularExpressions.Regex.InfiniteMatchTimeout;

        /// <summary>Cached, thread-safe store of the search values.</summary>
        internal static readonly global::System.Buffers.SearchValues<string> s_indexOfString_95D4B30A16B036961A7511A0C1199D97AA861298E9F2166A97DC7D928CAB2AB9 =
            global::System.Buffers.SearchValues.Create(["ExpirationDate="], global::System.StringComparison.Ordinal);
    }
}
