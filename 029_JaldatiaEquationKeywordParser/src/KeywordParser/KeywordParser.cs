/*
 * Finds keyword calls of the form name(args) in an equation script, skipping text inside
 * single-quote comments. It then either validates their code arguments, rewrites them between
 * codes and numeric ids, or lists the ids they reference. Every path goes through
 * GetKeywordOccurrences. That method needs a comment bitmap and newline offsets built from the
 * same string, because it indexes the bitmap by match position and binary-searches the offsets to
 * get line numbers. Validation and translation ask an IIdCodeMapping once for all domain types
 * present and then apply the returned maps to each occurrence. The keyword table used depends on
 * ForDomainTypeName.
 */
using Jaldatia.EquationKeywordParser.Enums;
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;
using Jaldatia.EquationKeywordParser.Keywords;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Jaldatia.EquationKeywordParser.KeywordParser
{
    public class KeywordParser
    {
        /// <summary>
        /// foldersDomainTypeNameOverride and useEquationCode are not read by the parser itself;
        /// they are copied into each IdCodeMappingModel sent to the mapping service.
        /// </summary>
        public KeywordParser(string forDomainTypeName, string foldersDomainTypeNameOverride = null, bool useEquationCode = true)
        {
            ForDomainTypeName = forDomainTypeName;
            FoldersDomainTypeNameOverride = foldersDomainTypeNameOverride;
            UseEquationCode = useEquationCode;
        }

        public string ForDomainTypeName { get; }
        public string? FoldersDomainTypeNameOverride { get; }
        public bool UseEquationCode { get; }
        /// <summary>
        /// Derives the comment bitmap and line-break offsets from the equation itself before
        /// searching.
        /// </summary>
        public List<EquationKeywordOccurrence> GetKeywordOccurrences(string equation)
        {
            var commentPositions = GetCommentPositions(equation);
            var linebreaks = GetLinebreakIndexPositions(equation);
            return GetKeywordOccurrences(equation, commentPositions, linebreaks);
        }
        /// <summary>
        /// Uses the keyword table for ForDomainTypeName, so an unsupported domain type throws here.
        /// </summary>
        public List<EquationKeywordOccurrence> GetKeywordOccurrences(string equation, BitArray commentPositions, List<int> linebreaks)
        {
            var keywords = GetPossibleKeywords();
            return GetKeywordOccurrences(equation, keywords, commentPositions, linebreaks);
        }
        public List<EquationKeywordOccurrence> GetKeywordOccurrences(string equation, IEnumerable<IEquationKeyword> keywords, BitArray commentPositions, List<int> linebreaks)
        {
            var result = new List<EquationKeywordOccurrence>();
            foreach (var keyword in keywords)
            {
                // Each pattern is followed by optional whitespace and "(", so the match value ends
                // with "(" and the argument list begins right after it.
                var regex = @"(" + keyword.KeywordRegex + @"\s*\()";
                var matches = Regex.Matches(equation, regex, RegexOptions.IgnoreCase);
                foreach (Match match in matches)
                {
                    // A match whose first character lies in a comment is ignored. The bitmap must
                    // be built from this same equation, or this indexing can go out of range or
                    // test the wrong character.
                    if (commentPositions[match.Index])
                        continue;
                    var argList = ExtractArgList(equation, match.Index + match.Length);
                    var args = ExtractArguments(argList);
                    var lineNumber = GetLineNumberForCharacterPosition(linebreaks, match.Index);
                    // WARN: points to keywordMatch beginning, before argList begins
                    result.Add(new EquationKeywordOccurrence(match.Index, match.Value, argList, keyword, lineNumber, args.ToArray()));
                }
            }
            // Matches from all keywords are merged into text order, which translation relies on
            // when copying the text between calls. OrderBy is stable, so two keywords matching at
            // the same offset keep keyword-table order.
            result = result.OrderBy(x => x.OriginalKeywordPosition).ToList();
            return result;
        }

        /// <summary>
        /// Handles keywords written without parentheses: the match is the pattern plus any trailing
        /// whitespace, and the occurrence gets an empty argument list and no arguments.
        /// </summary>
        public List<EquationKeywordOccurrence> GetPropertyOccurrences(string equation, IEnumerable<IEquationKeyword> propertyKeywords, BitArray commentPositions, List<int> linebreaks)
        {
            var result = new List<EquationKeywordOccurrence>();
            foreach (var keyword in propertyKeywords)
            {
                var regex = @"(" + keyword.KeywordRegex + @"\s*)";
                var matches = Regex.Matches(equation, regex, RegexOptions.IgnoreCase);
                foreach (Match match in matches)
                {
                    if (commentPositions[match.Index])
                        continue;
                    var lineNumber = GetLineNumberForCharacterPosition(linebreaks, match.Index);
                    // WARN: points to keywordMatch beginning, before argList begins
                    result.Add(new EquationKeywordOccurrence(match.Index, match.Value, string.Empty, keyword, lineNumber));
                }
            }
            result = result.OrderBy(x => x.OriginalKeywordPosition).ToList();
            return result;
        }

        /// <summary>
        /// Returns at most one error per occurrence, in text order. An equation with no keyword
        /// calls returns an empty list without calling the mapping service.
        /// </summary>
        public async Task<List<IEquationKeywordError>> ValidateKeywords(string equation, IIdCodeMapping idCodeMapping)
        {
            var result = new List<IEquationKeywordError>();
            var occurrences = GetKeywordOccurrences(equation);
            if (!occurrences.Any()) return result;
            var domainTypeIdCodeMapping = await GetUsedTypesMappingForOccurrences(occurrences, CodeMappingDirection.FromCodeToId, idCodeMapping);
            foreach (var occurrence in occurrences)
            {
                // In this direction each map goes from code to id, so a code is valid exactly when
                // it is a key of its domain type's map.
                domainTypeIdCodeMapping.TryGetValue(occurrence.Keyword.DomainTypeName, out var codeToIdMap);
                var error = occurrence.Validate(codeToIdMap);
                if (error != null) result.Add(error);
            }
            return result;
        }

        /// <summary>
        /// Loads the maps for every domain type present in a single call. It then translates
        /// through a lookup that throws when a domain type has no map, and yields null for an
        /// unknown value, which leaves that argument as written.
        /// </summary>
        public async Task<string> GetTranslatedEquation(string equation, CodeMappingDirection direction, IIdCodeMapping idCodeMapping)
        {
            var occurrences = GetKeywordOccurrences(equation).OrderBy(x => x.OriginalKeywordPosition).ToList();
            if (!occurrences.Any()) return equation;
            var domainTypeIdCodeMapping = await GetUsedTypesMappingForOccurrences(occurrences, direction, idCodeMapping);
            return await GetTranslatedEquation(equation, direction, (domainTypeName, code) =>
            {
                domainTypeIdCodeMapping.TryGetValue(domainTypeName, out var mappingForTypeName);
                if (mappingForTypeName == null)
                    throw new Exception($"IdCodeMapping not provided for domainType '{domainTypeName}'");
                mappingForTypeName.TryGetValue(code, out var value);
                return Task.FromResult(value);
            });
        }
        /// <summary>
        /// Rebuilds the text by copying everything between calls verbatim and substituting each
        /// call with its mapped form, so comments and other text are preserved.
        /// </summary>
        public async Task<string> GetTranslatedEquation(string equation, CodeMappingDirection direction, Func<string, string, Task<string>> getMappedValue)
        {
            var occurrences = GetKeywordOccurrences(equation).OrderBy(x => x.OriginalKeywordPosition).ToList();
            // With nothing to translate, the input is returned unchanged.
            if (!occurrences.Any()) return equation;
            var result = new StringBuilder();
            var currentPosition = 0;
            foreach (var occurrence in occurrences)
            {
                // An unterminated call (its list runs to the end of the text) is left as written
                // with the rest of the text, so running the script reports the missing ")".
                if (occurrence.OriginalKeywordPosition + occurrence.OriginalKeywordMatch.Length + occurrence.OriginalArgList.Length == equation.Length)
                    break;
                // Copies the unchanged text from the end of the previous call up to this keyword.
                result.Append(equation.Substring(currentPosition, occurrence.OriginalKeywordPosition - currentPosition));
                var mapped = await occurrence.CreateCodeMappedKeyword(direction, getMappedValue);
                result.Append(mapped);
                // Skips keyword, "(", arguments and the closing ")". For "Ing(" at 10 with arg
                // list "\"A\"" (3 chars) the next copy starts at 10 + 4 + 3 + 1 = 18.
                currentPosition = occurrence.OriginalKeywordPosition + occurrence.OriginalKeywordMatch.Length + occurrence.OriginalArgList.Length + 1;
            }
            // Appends the tail after the last translated call, or, when the loop broke, everything
            // from the unterminated call onward.
            result.Append(equation.Substring(currentPosition));
            return result.ToString();
        }

        /// <summary>
        /// Translates codes to ids first, so that arguments written as codes become numeric and the
        /// id-based scan can collect them.
        /// </summary>
        public async Task<List<(string, int)>> GetUsedEntitiesFromEquationWithCodes(string equation, IIdCodeMapping idCodeMapping)
        {
            equation = await GetTranslatedEquation(equation, CodeMappingDirection.FromCodeToId, idCodeMapping);
            return GetUsedEntitiesFromEquationWithIds(equation);
        }
        public List<(string, int)> GetUsedEntitiesFromEquationWithIds(string equation)
        {
            var commentPositions = GetCommentPositions(equation);
            var linebreaks = GetLinebreakIndexPositions(equation);
            return GetUsedEntitiesFromEquationWithIds(equation, commentPositions, linebreaks);
        }
        /// <summary>
        /// Collects a (domain type, id) pair from each numeric code argument, quoted or not, since
        /// GetArgument strips quotes. The result keeps first-seen order and drops repeats, and
        /// non-numeric arguments are skipped. For three calls of one keyword with code arguments 7,
        /// 7 and "x", the result is a single pair holding 7.
        /// </summary>
        public List<(string, int)> GetUsedEntitiesFromEquationWithIds(string equation, BitArray commentPositions, List<int> linebreaks)
        {
            // item is a value tuple, so each Add stores a copy, and reusing the variable across
            // iterations leaves stored entries unchanged.
            var item = default(ValueTuple<string, int>);
            var result = new List<(string, int)>();
            var resultSet = new HashSet<(string, int)>();
            var allKeywords = GetKeywordOccurrences(equation, commentPositions, linebreaks);
            foreach (var occurrence in allKeywords)
            {
                for (var i = 0; i < occurrence.Keyword.NumberOfCodeArgs; i++)
                {
                    item.Item1 = occurrence.Keyword.DomainTypeName;
                    if (int.TryParse(occurrence.GetArgument(i), out var id)) item.Item2 = id; else continue;
                    if (resultSet.Add(item)) result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the same scan as GetUsedEntitiesFromEquationWithIds, but limited to the given
        /// function keywords and grouped by each keyword's regex text. Every keyword that matches
        /// at least once gets an entry, even when none of its arguments is numeric.
        /// </summary>
        public Dictionary<string, HashSet<(string, int)>> GetUsedFunctionsFromEquationWithIds(string equation, List<IEquationKeyword> functionKeywords, BitArray commentPositions, List<int> linebreaks)
        {
            var item = default(ValueTuple<string, int>);
            var result = new Dictionary<string, HashSet<(string, int)>>();
            var resultSet = new Dictionary<string, HashSet<(string, int)>>();
            var allKeywords = GetKeywordOccurrences(equation, functionKeywords, commentPositions, linebreaks);
            foreach (var occurrence in allKeywords)
            {
                var key = occurrence.Keyword.KeywordRegex;
                if (!result.TryGetValue(key, out var groupResult))
                {
                    groupResult = new HashSet<(string, int)>();
                    result[key] = groupResult;
                }
                if (!resultSet.TryGetValue(key, out var groupResultSet))
                {
                    groupResultSet = new HashSet<(string, int)>();
                    resultSet[key] = groupResultSet;
                }
                for (var i = 0; i < occurrence.Keyword.NumberOfCodeArgs; i++)
                {
                    item.Item1 = occurrence.Keyword.DomainTypeName;
                    if (int.TryParse(occurrence.GetArgument(i), out var id)) item.Item2 = id; else continue;
                    if (groupResultSet.Add(item)) groupResult.Add(item);
                }
            }
            return result;
        }
        /// <summary>
        /// Sends the distinct domain types found among the occurrences, in first-seen order,
        /// together with this parser's settings, to the mapping service. The result is keyed by
        /// domain type name, and each inner map is keyed by the argument text being translated.
        /// </summary>
        async Task<Dictionary<string, Dictionary<string, string>>> GetUsedTypesMappingForOccurrences(IEnumerable<EquationKeywordOccurrence> occurrences, CodeMappingDirection direction, IIdCodeMapping idCodeMapping)
        {
            var occurenceNames = occurrences.GroupBy(x => x.Keyword.DomainTypeName).Select(x => x.Key).ToList();
            var idCodeMappingModel = new IdCodeMappingModel(occurenceNames, ForDomainTypeName, FoldersDomainTypeNameOverride, direction, UseEquationCode);
            var mappedOccurences = await idCodeMapping.CreateIdCodeMapping(idCodeMappingModel);
            return mappedOccurences;
        }
        /// <summary>
        /// Picks the keyword table by exact, case-sensitive name. Recipe and Ration share one
        /// table, as do RecipeProject and RationProject; any other name throws.
        /// </summary>
        IEnumerable<IEquationKeyword> GetPossibleKeywords()
        {
            if (ForDomainTypeName == "Ingredient") return IngredientEquationKeywords.Keywords;
            if (ForDomainTypeName == "Recipe") return FormulaEquationKeywords.Keywords;
            if (ForDomainTypeName == "Ration") return FormulaEquationKeywords.Keywords;
            if (ForDomainTypeName == "RecipeProject") return FormulaProjectEquationKeywords.Keywords;
            if (ForDomainTypeName == "RationProject") return FormulaProjectEquationKeywords.Keywords;
            if (ForDomainTypeName == "ProductionOrder") return ProductionOrderEquationKeywords.Keywords;
            if (ForDomainTypeName == "Product") return LabelEquationKeywords.Keywords;
            throw new Exception($"Unsupported EquationKeywordParser DomainType : '{ForDomainTypeName}'");
        }

        int GetLineNumberForCharacterPosition(List<int> linebreakPositions, int charPosition)
        {
            var first = -1;
            var last = linebreakPositions.Count;
            while (last - first > 1)
            {
                var mid = (first + last) / 2;
                if (charPosition > linebreakPositions[mid])
                    first = mid;
                else
                    last = mid;
            }
            return last + 1;
        }

        /// <summary>
        /// Records the offset of every '\n', so a "\r\n" pair counts once, at its '\n'.
        /// </summary>
        public List<int> GetLinebreakIndexPositions(string equation)
        {
            var result = new List<int>();
            for (var i = 0; i < equation.Length; i++)
            {
                if (equation[i] == '\n')
                    result.Add(i);
            }
            return result;
        }

        /// <summary>
        /// Returns the text after the opening "(" up to, but not including, the first ")" outside
        /// double quotes, or up to the end of the text if there is none. A ")" inside a quoted code
        /// therefore does not end the list.
        /// </summary>
        string ExtractArgList(string equation, int startPosition)
        {
            var result = new StringBuilder();
            var i = startPosition;
            var isBetweenQuotes = false;
            while (i < equation.Length && !(equation[i] == ')' && !isBetweenQuotes))
            {
                result.Append(equation[i]);
                if (equation[i] == '"')
                    isBetweenQuotes = !isBetweenQuotes;
                i++;
            }
            return result.ToString();
        }

        /// <summary>
        /// Splits on commas, then rejoins pieces so that a comma inside a quoted argument stays
        /// part of it. A list holding a quoted A,B followed by 3 splits into three pieces. The
        /// first piece opens a quote without closing it, so the second piece is appended with its
        /// comma restored, giving the quoted A,B and then 3. An empty list yields one empty
        /// argument.
        /// </summary>
        List<string> ExtractArguments(string argList)
        {
            var result = new List<string>();
            var args = argList.Split(',');
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg.TrimStart().StartsWith("\"") && !arg.TrimEnd().EndsWith("\""))
                {
                    // Stops at the piece that closes the quote, or at the last piece if none does.
                    while (!args[i].TrimEnd().EndsWith("\"") && i + 1 < args.Length)
                        arg += "," + args[++i];
                }
                result.Add(arg.Trim());
            }
            return result;
        }

        /// <summary>
        /// Marks each character that belongs to a comment. A single quote outside a double-quoted
        /// string starts a comment that runs to the end of the line, and double quotes inside a
        /// comment do not change string state.
        /// </summary>
        public BitArray GetCommentPositions(string equation)
        {
            BitArray commentPositions = new BitArray(equation.Length);
            var isInMultilineComment = false;
            var isBetweenQuotes = false;
            for (var i = 0; i < equation.Length; i++)
            {
                var c = equation[i];
                if (c == '\'' && !isBetweenQuotes)
                    isInMultilineComment = true;
                if (c == '"' && !isInMultilineComment)
                    isBetweenQuotes = !isBetweenQuotes;
                // A newline ends both a comment and an unclosed string, so the newline itself is
                // never marked and each line starts outside both.
                if (c == '\n')
                    isInMultilineComment = isBetweenQuotes = false;
                commentPositions[i] = isInMultilineComment;
            }
            return commentPositions;
        }
    }
}
