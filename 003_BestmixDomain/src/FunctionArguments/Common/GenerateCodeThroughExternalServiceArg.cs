/*
 * Holds the result of generating codes through an external service: an overall error, plus a
 * per-id result that carries the generated code, its own error message and key/value parameters.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Common
{
    public class GenerateCodeThroughExternalServiceArg
    {
        public ErrorType ErrorType { get; set; }
        public string ErrorMessage { get; set; }
        public IDictionary<string, CodeGenerationResult> CodeGenerationResultsById { get; set; }
        /// <summary>
        /// Only ErrorMessage decides this. ErrorType is ignored, and a message of "" or "   "
        /// counts as no error.
        /// </summary>
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

    }

    public class CodeGenerationResult
    {
        public CodeGenerationResult()
        {
            // GeneratedCode starts empty and Parameters starts as an empty list, so a new result
            // reports GeneratedCorrectly as false and callers can add parameters without a null
            // check.
            GeneratedCode = "";
            Parameters = new List<CodeGenerationParameter>();
        }

        public string Id { get; set; }
        public string GeneratedCode { get; set; }
        public string ErrorMessage { get; set; }
        public List<CodeGenerationParameter> Parameters { get; set; }

        /// <summary>
        /// Depends only on GeneratedCode. A result with code and an ErrorMessage still counts as
        /// generated correctly.
        /// </summary>
        public bool GeneratedCorrectly => !string.IsNullOrWhiteSpace(GeneratedCode);
    }

    public class CodeGenerationParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
