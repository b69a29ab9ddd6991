/*
 * Carries a copy method, the rows to copy and two display flags as one object. The constructor
 * only stores its arguments, and every property stays settable afterwards.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Copy;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class CopyRecipesWithIncludesHelperDto
{
	public CopyRecipesWithIncludesHelperDto(CopyMethod copyMethod, NorrorelObservableCollection<CopyRecipeDto> copyRecipeDtos, bool isCodePlaceholderFieldVisible, bool isCopyToNewVersionWithSubRecipes)
	{
		CopyMethod = copyMethod;
		CopyRecipeDtos = copyRecipeDtos;
		IsCodePlaceholderFieldVisible = isCodePlaceholderFieldVisible;
		IsCopyToNewVersionWithSubRecipes = isCopyToNewVersionWithSubRecipes;
	}

	public CopyMethod CopyMethod { get; set; }

	/// <summary>
	/// The collection is held by reference, so changes made to it elsewhere show through this
	/// property.
	/// </summary>
	public NorrorelObservableCollection<CopyRecipeDto> CopyRecipeDtos { get; set; }

	public bool IsCodePlaceholderFieldVisible { get; set; }

	public bool IsCopyToNewVersionWithSubRecipes { get; set; }
}
