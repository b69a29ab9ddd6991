using System.Text;
using System.Text.RegularExpressions;
using Bestmix.Domain.Dtos.DataMigration;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.DataMigration.Helpers
{
	public class ImportEquationInterpreter
	{
		public string InterpretEquationWithRegex(string equationText, IList<TranslationMappingRegex> translationMappingList, string domainTypeName, bool useInImport = true, bool useInSync = false)
		{
			// Mappings with no domain type name apply to every domain type, alongside those
			// matching the given one.
			var regexHelperInstructions = translationMappingList.Where(x => x.DomainTypeName == domainTypeName || x.DomainTypeName.IsNullOrEmpty());

			if (useInImport)
			{
				regexHelperInstructions = regexHelperInstructions.Where(x => x.UseInImport);
			}
			if (useInSync)
			{
				regexHelperInstructions = regexHelperInstructions.Where(x => x.UseInSync);
			}
			// Lines are regrouped into chunks of 1000 so each regex pass works on a bounded block
			// of text instead of the whole equation.
			var linesChunk = Regex.Split(equationText, "\r\n|\r|\n").ChunkList(1000);
			// The line break after a chunk is only appended when there are several chunks, so a
			// short equation comes back without a trailing newline.
			var multiLines = linesChunk.Count() > 1;
			string returnString = "";
			foreach (var item in linesChunk)
			{
				string currentString = string.Join("\r\n", item);
				// Instructions run in list order and each one sees the output of the previous one,
				// so reordering the mapping list can change the result.
				foreach (var instruction in regexHelperInstructions)
				{
					if (instruction.ToMatch.IsMatch(currentString))
					{
						currentString = instruction.ToMatch.Replace(currentString, instruction.ReplaceWith);
					}
				}

				returnString += currentString + (multiLines ? "\r\n" : "");
			}
			return returnString;
		}

		/// <summary>
		/// Rewrites Select Case blocks as If/ElseIf/Else/End If chains, repeating until a pass
		/// reports no nested blocks left.
		/// </summary>
		public string ConvertSelectCases(string equationText)
		{
			// This check is case-sensitive, while the line scanning below is not, so a lowercase
			// "select case" is returned unchanged.
			if (equationText.IndexOf("Select Case") == -1)
			{
				return equationText;
			}

			var equationLines = equationText.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).ToList();
			List<string> processedEquation = new List<string>();
			bool isSelectCase = false;
			do
			{
				isSelectCase = ProcessSelectCases(equationLines, processedEquation);
				if (isSelectCase)
				{
					// A pass only flattens the outermost Select Case and copies nested ones
					// verbatim, so its output is fed back in to convert the next level.
					equationLines = processedEquation.ToList(); //Verifier qu'il n'y a pas un select case dans le resultat
					processedEquation.Clear();
				}
			}
			while (isSelectCase);

			return string.Join("\r\n", processedEquation.ToList());
		}

		/// <summary>
		/// Returns true only when a nested Select Case was copied through unchanged, signalling
		/// that another pass is needed.
		/// </summary>
		private static bool ProcessSelectCases(List<string> equationLines, List<string> processedEquation)
		{
			var isSelectCase = false;
			var firstCase = true;
			var variableName = "";
			var tabIndentation = "";
			var nestedSelectCaseCount = 0;
			var logicFound = false;

			foreach (var line in equationLines)
			{
				//Contient un commentaire au début
				if (line.TrimStart().FirstOrDefault() == '\'')
				{
					processedEquation.Add(line);
					continue;
				}

				if (isSelectCase && line.IndexOf("Select Case ", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					nestedSelectCaseCount++;
				}

				//Juste skips les nested select cases
				if (nestedSelectCaseCount > 0)
				{
					if (line.IndexOf("End Select", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						nestedSelectCaseCount--;
					}
					processedEquation.Add(line);
					logicFound = true;
					continue;
				}

				if (!isSelectCase)
				{
					var selectCaseIndex = line.IndexOf("Select Case ", StringComparison.OrdinalIgnoreCase);

					if (selectCaseIndex >= 0)
					{
						isSelectCase = true;
						firstCase = true;
						// Everything after "Select Case " becomes the tested expression, e.g. "
						// Select Case x" gives variable "x" and indentation "  ".
						variableName = line.Substring(selectCaseIndex + "Select Case ".Length).Trim();
						tabIndentation = line.Substring(0, selectCaseIndex);
					}
					else
					{
						processedEquation.Add(line);
					}

				}
				else //Dans le Select Case
				{
					var caseIndex = line.IndexOf("Case ", StringComparison.OrdinalIgnoreCase);

					if (caseIndex >= 0)
					{
						if (line.IndexOf("Case Else", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							// Case Else becomes a bare Else at the indentation of the original
							// Select.
							processedEquation.Add($"{tabIndentation}Else");
							continue;
						}

						var equalSign = "=";
						var caseCondition = line.Substring(caseIndex + "Case ".Length);

						if (line.IndexOf("Case Is ", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							var match = new Regex(@"(<>|<=|>=|=|<|>)").Match(line);

							if (match.Success)
							{
								equalSign = match.Value;
							}

							// For "Case Is >= 5" the comparison becomes ">=" and the condition
							// becomes " 5".
							caseCondition = line.Substring(line.IndexOf(equalSign) + equalSign.Length);
						}

						var colonIndex = caseCondition.IndexOf(":");
						var rightSide = (colonIndex >= 0 ? caseCondition.Substring(0, colonIndex) : caseCondition).Trim();
						var ifLogic = $"{variableName} {equalSign} {rightSide}";

						//Présence du mot clé " To "
						if (rightSide.IndexOf(" To ", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							// "1 To 10" becomes "x >= 1 And x <= 10"; anything not splitting into
							// exactly two parts keeps the plain equality.
							var valueRange = rightSide.Replace(" To ", "|").Split('|');

							if (valueRange.Count() == 2)
							{
								ifLogic = $"{variableName} >= {valueRange[0]} And {variableName} <= {valueRange[1]}";
							}
						}

						// A comma list such as "1, 2" becomes "x = 1 Or x = 2"; the leading " Or "
						// (4 chars) is cut off afterwards.
						if (rightSide.IndexOf(",") >= 0)
						{
							var valueList = rightSide.SplitAndTrim(',');
							ifLogic = string.Empty;
							foreach (var value in valueList)
							{
								ifLogic += " Or " + variableName + " = " + value;
							}
							ifLogic = ifLogic.Substring(4);
						}

						var ifString = firstCase ? "If" : "ElseIf";

						var commentLogic = "";
						var commentStart = ifLogic.IndexOf("'");
						// A trailing apostrophe comment is moved after Then, unless a quote
						// follows it, in which case the apostrophe may belong to a string.
						if (commentStart >= 0 && ifLogic.Substring(commentStart).IndexOf("\"") == -1)
						{
							commentLogic = " " + ifLogic.Substring(commentStart);
							ifLogic = ifLogic.Substring(0, commentStart - 1).TrimEnd();
						}

						processedEquation.Add($"{tabIndentation}{ifString} {ifLogic} Then{commentLogic}");

						
						// Statements written after a colon on the Case line, as in "Case 1: y =
						// 2", are moved to their own indented line under the If.
						if (colonIndex >= 0) //Logique direct dans le Case s'il y a un colon
						{
							var preLogic = caseCondition.Substring(colonIndex + 1).Trim();
							if (preLogic.Length > 0)
							{
								processedEquation.Add(tabIndentation + "\t" + preLogic);
							}
						}

						firstCase = false;
						continue;
					}

					if (line.IndexOf("End Select", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						isSelectCase = false;
						processedEquation.Add(tabIndentation + "End If");
						continue;
					}

					processedEquation.Add(line);
				}
			}
			return logicFound;
		}

		/// <summary>
		/// Wraps each regex match in CDbl, line by line, leaving any assignment target on the left
		/// of '=' unwrapped.
		/// </summary>
		public string AddCDbl(string equationText, string regex)
		{
			if (string.IsNullOrEmpty(equationText)) return equationText;

			var cdblRegex = new Regex(regex, RegexOptions.IgnoreCase);
			// Splitting on '\n' alone keeps any '\r' at the end of each line, and the join below
			// restores the original line endings.
			var lines = equationText.Split('\n');

			for (int i = 0; i < lines.Length; i++)
			{
				var originalLine = lines[i];
				var trimmedLine = originalLine.TrimStart();
				// Only leading characters removed by TrimStart are counted, and they are written
				// back as spaces, so leading tabs become spaces.
				int leadingSpaces = originalLine.Length - trimmedLine.Length;

				// 1. Détection rapide du contexte "If"
				bool isIfLine = trimmedLine.StartsWith("If", StringComparison.OrdinalIgnoreCase) ||
								trimmedLine.StartsWith("ElseIf", StringComparison.OrdinalIgnoreCase) ||
								trimmedLine.StartsWith("While", StringComparison.OrdinalIgnoreCase) ||
								trimmedLine.StartsWith("Do", StringComparison.OrdinalIgnoreCase) ||
								trimmedLine.StartsWith("For", StringComparison.OrdinalIgnoreCase);

				// This is the first '=' on the line, so on a line like "a = b = c" only matches
				// before the first '=' are left unwrapped.
				int equalSignIndex = trimmedLine.IndexOf('=');

				var matches = cdblRegex.Matches(trimmedLine);

				if (matches.Count == 0)
				{
					lines[i] = originalLine;
					continue;
				}

				int lastProcessedIndex = 0;
				var sb = new StringBuilder();

				foreach (Match match in matches)
				{
					// On ajoute le texte avant le match
					sb.Append(trimmedLine.Substring(lastProcessedIndex, match.Index - lastProcessedIndex));

					// 2. Logique de condition ultra-légère
					// On ajoute CDbl si :
					// - C'est une ligne de condition ou de boucle (If, While, Do, For)
					// - Ou la ligne n'a pas de signe '='
					// - Ou on est après le signe '=' (on évite CDbl(DA42) = DA42)
					if (isIfLine || equalSignIndex == -1 || match.Index >= equalSignIndex)
					{
						sb.Append($"CDbl({match.Value})");
					}
					else
					{
						sb.Append(match.Value);
					}

					lastProcessedIndex = match.Index + match.Length;
				}

				// On ajoute le reste de la ligne
				sb.Append(trimmedLine.Substring(lastProcessedIndex));

				// On reconstruit la ligne avec son indentation d'origine
				lines[i] = new string(' ', leadingSpaces) + sb.ToString();
			}

			return string.Join("\n", lines);
		}

		/// <summary>
		/// Inserts a space before a line-ending underscore that has none, so it reads as a line
		/// continuation; unchanged input returns the same string.
		/// </summary>
		public string FixLineSplit(string equation)
		{
			// 1. Early Escape: If no underscore, return immediately.
			if (string.IsNullOrWhiteSpace(equation) || equation.IndexOf('_') == -1)
			{
				return equation;
			}

			int length = equation.Length;

			// 2. Allocation-free scanning
			// We use a List to store the *indices* where spaces need to be inserted.
			List<int> insertionIndices = null;

			int start = 0;
			while (start < length)
			{
				// Walk to the end of the current line (handles \r, \n, \r\n)
				int end = start;
				while (end < length && equation[end] != '\r' && equation[end] != '\n')
				{
					end++;
				}

				// Check if this specific line needs fixing
				int insertPos = FindMissingSpace(equation, start, end);
				if (insertPos != -1)
				{
					(insertionIndices ??= new List<int>()).Add(insertPos);
				}

				// Move to next line
				start = end;
				if (start < length)
				{
					// Handle Windows \r\n (2 chars) vs Unix \n (1 char)
					start += (equation[start] == '\r' && start + 1 < length && equation[start + 1] == '\n') ? 2 : 1;
				}
			}

			// 3. If no fixes were needed, return the original string reference.
			if (insertionIndices == null)
			{
				return equation;
			}

			// 4. Reconstruct the string using StringBuilder
			// Capacity is pre-allocated to avoid resizing
			var sb = new StringBuilder(length + insertionIndices.Count);
			int lastCopiedIndex = 0;

			// Positions are collected in ascending line order, which the forward copy relies on.
			foreach (int pos in insertionIndices)
			{
				// Copy the chunk up to the insertion point
				sb.Append(equation, lastCopiedIndex, pos - lastCopiedIndex);

				// Insert the fix (single space)
				sb.Append(' ');

				// Update tracker
				lastCopiedIndex = pos;
			}

			// Copy the rest of the string
			sb.Append(equation, lastCopiedIndex, length - lastCopiedIndex);

			return sb.ToString();
		}

		/// <summary>
		/// Returns the index of the underscore to prefix with a space, or -1 when the line needs no
		/// change.
		/// </summary>
		private int FindMissingSpace(string s, int start, int end)
		{
			// 1. Trim trailing whitespace manually (pointer logic)
			// We look for an underscore not preceded by a space, BEFORE any newline or comment.
			int trimEnd = end;
			while (trimEnd > start && (s[trimEnd - 1] == ' ' || s[trimEnd - 1] == '\t'))
			{
				trimEnd--;
			}

			// Empty line or doesn't end in underscore?
			if (trimEnd == start || s[trimEnd - 1] != '_')
			{
				return -1;
			}

			// 2. We are looking at the line end. Is the underscore preceded by a space?
			// index of underscore
			int underscoreIdx = trimEnd - 1;

			// If there is already a space, we are good (-1)
			if (underscoreIdx == start || s[underscoreIdx - 1] == ' ' || s[underscoreIdx - 1] == '\t')
			{
				return -1;
			}

			// 3. Verify it's not a comment or string (The "Safety Check")
			// This flag tracks if we are inside a string literal "like_this"
			bool inString = false;

			for (int i = start; i < underscoreIdx; i++)
			{
				char c = s[i];

				// Quote toggling means a doubled quote "" counts as closing and reopening, which
				// leaves the state unchanged.
				if (c == '"')
				{
					inString = !inString;
				}
				else if (c == '\'')
				{
					// If we hit a comment start (and not in string), 
					// this underscore is inside a comment. Ignore it.
					if (!inString) return -1;
				}
			}

			// If we finished the loop and are not inside a string, it's a valid candidate.
			if (!inString)
			{
				return underscoreIdx;
			}

			// If inString is still true, the underscore sits inside an unclosed string literal. Ignore.
			return -1;
		}
	}
}
