/*
 * Wraps an equation keyword parser error and turns it into a translatable message. ErrorToken maps
 * the parser's raw format string to one of three translate tokens and caches the result.
 * CreateTokenWithParameters fills that token with the error's occurrence, line number, invalid
 * argument and optional extra text. An unrecognised format string leaves ErrorToken null, and
 * building a token then throws.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.TranslateTokens;
using Jaldatia.EquationKeywordParser.Interfaces;

namespace Bestmix.Domain.Equations.Keywords
{
    public class DomainEquationKeywordError
    {
        /// <summary>
        /// Null means the token is not resolved yet, so an unmatched error is looked up again on
        /// every read.
        /// </summary>
        private NorrorelTranslateToken _errorToken;

        public IEquationKeywordError EquationKeywordError { get; }

        public DomainEquationKeywordError(IEquationKeywordError equationKeywordError)
        {
            EquationKeywordError = equationKeywordError;
        }

        /// <summary>
        ///     Translate token that should be used for GUI visualization to the end user of this equation error.
        /// </summary>
        public NorrorelTranslateToken ErrorToken
        {
            get
            {
                if (_errorToken != null)
                {
                    return _errorToken;
                }

                // Matches the parser's raw message format exactly, placeholders included; any
                // other wording falls to the default case.
                switch (EquationKeywordError.Error)
                {
                    case "Invalid instruction: {0}":
                        _errorToken = BestmixToken.ErrMsg_Equation_Invalid_Instruction;
                        break;

                    case "Invalid {0} code: {1}":
                        _errorToken = BestmixToken.ErrMsg_Equation_Invalid_Code;
                        break;

                    case "Unexisting {0} code: \"{1}\"":
                        _errorToken = BestmixToken.ErrMsg_Equation_Unexisting_Code;
                        break;
                    default:
                        _errorToken = null;
                        break;
                }

                return _errorToken;
            }

            // A set token is returned as is, without the lookup; setting null makes the next read
            // resolve it from the error text again.
            set { _errorToken = value; }
        }

        /// <summary>
        ///     Create a token with the needed parameters to translate this error.
        /// </summary>
        /// <param name="extraInfo">The extra info.</param>
        /// <returns></returns>
        /// <exception cref="System.ApplicationException">Unknown ErrorToken '{ErrorToken}' for EquationKeywordError on ocurrence '{EquationKeywordError.Occurrence}' </exception>
        public TokenWithParameters CreateTokenWithParameters(string extraInfo = null)
        {
            // The instruction token gets one parameter, the quoted occurrence followed by its line
            // number and the extra text, for example "'X' Line:3 info".
            if (ErrorToken == BestmixToken.ErrMsg_Equation_Invalid_Instruction)
            {
                return new TokenWithParameters(ErrorToken)
                    .WithParameter($"'{EquationKeywordError.Occurrence}'"
                                   + $" Line:{EquationKeywordError.Occurrence.LineNumber}"
                                   + $" {extraInfo}");
            }

            if (ErrorToken == BestmixToken.ErrMsg_Equation_Invalid_Code)
            {
                // Two parameters: the keyword's domain type name (empty when null), then the
                // quoted invalid argument with its occurrence and line.
                return new TokenWithParameters(ErrorToken)
                    .WithParameter(EquationKeywordError.Occurrence.Keyword.DomainTypeName ?? "")
                    .WithParameter($"'{EquationKeywordError.InvalidArgument}' in"
                                   + $" '{EquationKeywordError.Occurrence}' Line:{EquationKeywordError.Occurrence.LineNumber}"
                                   + $" {extraInfo}");
            }

            // Built the same way as the invalid-code case; only the token differs.
            if (ErrorToken == BestmixToken.ErrMsg_Equation_Unexisting_Code)
            {
                return new TokenWithParameters(ErrorToken)
                    .WithParameter(EquationKeywordError.Occurrence.Keyword.DomainTypeName ?? "")
                    .WithParameter($"'{EquationKeywordError.InvalidArgument}' in"
                                   + $" '{EquationKeywordError.Occurrence}' Line:{EquationKeywordError.Occurrence.LineNumber}"
                                   + $" {extraInfo}");
            }

            // Reached when ErrorToken is null, or when the setter stored a token other than these
            // three.
            throw new ApplicationException($"Unknown ErrorToken '{ErrorToken}' for EquationKeywordError on ocurrence '{EquationKeywordError.Occurrence}' ");
        }
    }
}
