/*
 * Carries a request to the id/code mapping service: the distinct domain types used in an equation,
 * the domain type the parser works for, an optional folder domain type override, the translation
 * direction and the equation-code flag. KeywordParser builds one for each mapping call, and all
 * values are fixed at construction.
 */
using Jaldatia.EquationKeywordParser.Enums;
using System.Collections.Generic;

namespace Jaldatia.EquationKeywordParser.Helpers
{
    public class IdCodeMappingModel
    {
        public IdCodeMappingModel(List<string> domainTypeNames, string forDomainTypeName, string foldersDomainTypeNameOverride, CodeMappingDirection codeMappingDirection, bool useEquationCode)
        {
            DomainTypeNames = domainTypeNames;
            ForDomainTypeName = forDomainTypeName;
            FoldersDomainTypeNameOverride = foldersDomainTypeNameOverride;
            CodeMappingDirection = codeMappingDirection;
            UseEquationCode = useEquationCode;
        }

        public List<string> DomainTypeNames { get; }
        public string ForDomainTypeName { get; }
        public string? FoldersDomainTypeNameOverride { get; }
        public CodeMappingDirection CodeMappingDirection { get; }
        public bool UseEquationCode { get; }
    }
}
