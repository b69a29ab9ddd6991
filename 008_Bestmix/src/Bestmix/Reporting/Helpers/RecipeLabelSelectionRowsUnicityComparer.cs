/*
 * Treats two label selection rows as equal when their label definition id, declaration set id and
 * optional alternative set id all match, for use in hash-based collections. It also checks a
 * stored ListIngredientsSettingValue against the same three values.
 */
using Bestmix.Domain.Blobs.Labels;
using System.Diagnostics.CodeAnalysis;

namespace Bestmix.Reporting.Helpers;

public class RecipeLabelSelectionRowsUnicityComparer : EqualityComparer<(int labelDefinitionId, int declarationSetId, int? alternativeSetId)>
{
	public override bool Equals(
		(int labelDefinitionId, int declarationSetId, int? alternativeSetId) row1,
		(int labelDefinitionId, int declarationSetId, int? alternativeSetId) row2) =>
		row1.labelDefinitionId == row2.labelDefinitionId &&
		row1.declarationSetId == row2.declarationSetId &&
		row1.alternativeSetId == row2.alternativeSetId;

	/// <summary>
	/// The hash comes from a joined string. For example, (3, 7, null) becomes "3|7|" while (3, 7,
	/// 0) becomes "3|7|0", so a null alternative set id stays distinct, consistent with Equals.
	/// </summary>
	public override int GetHashCode((int labelDefinitionId, int declarationSetId, int? alternativeSetId) row) =>
		$"{row.labelDefinitionId}|{row.declarationSetId}|{row.alternativeSetId}".GetHashCode();

	public bool UnicityPropertiesMatch(ListIngredientsSettingValue blobValue, (int labelDefinitionId, int declarationSetId, int? alternativeSetId) distinctionValue) =>
		blobValue.LabelDefinitionId == distinctionValue.labelDefinitionId &&
		blobValue.DeclarationSetId == distinctionValue.declarationSetId &&
		blobValue.AlternativeSetId == distinctionValue.alternativeSetId;
}
