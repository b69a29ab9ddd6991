/*
 * Checks, before recipes are copied, whether their product masters can be copied, and reports any
 * problems in an error dialog. Each public method asks the server through the owning view model's
 * ExecuteFunction. It returns true when nothing is reported, and false after it has shown a
 * message box. The single-copy check sends one source and target pair. Both multiple-copy checks
 * group new recipe data by source recipe id and build a lookup from domain key to recipe. They
 * then hand both to a shared private method, which turns the server's per-category lists of domain
 * keys into the message text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common;

public class ProductMasterCopyPermissionsViewModelHelper
{
	/// <summary>
	/// View model used both to call server functions and to show dialogs; it is the only state the
	/// helper holds.
	/// </summary>
	public readonly ViewModelBase _viewModelBase;

	public ProductMasterCopyPermissionsViewModelHelper(ViewModelBase viewModelBase)
	{
		_viewModelBase = viewModelBase;
	}
        
	/// <summary>
	/// The server answers with a list of translate tokens and their parameters, and any entry means
	/// the check failed. The boolean argument tells the server whether the copy goes to an existing
	/// recipe. The source is cast with as, so a source that is not a ListRecipe arrives as null.
	/// </summary>
	public async Task<bool> CheckProductMasterForCopy(CopyContext<Recipe> copyContext)
	{
		List<TokenWithParameters> productMasterIdentifierAlreadyExists = (await _viewModelBase.ExecuteFunction(
				ApiFunction.RecipeCheckProductMasterForCopy, copyContext.TargetEntity,
				new RecipeCheckProductMasterForCopyArg(copyContext.SourceEntity as ListRecipe, copyContext.CopyMethod == CopyMethod.CopyToExisting)))
			.Result.Json.FromJson<List<TokenWithParameters>>();

		if (productMasterIdentifierAlreadyExists.IsNotNullOrEmpty())
		{
			string message = string.Empty;
			// Each problem adds its translated text, then a "- " line with the target's display
			// value, then a blank line. For example, two problems for target "R1" give "text1\n-
			// R1\n\ntext2\n- R1\n\n".
			foreach (TokenWithParameters tokenWithParameters in productMasterIdentifierAlreadyExists)
			{
				message += NorrorelTranslateToken.FromCode(tokenWithParameters.Token).WithParams(tokenWithParameters.Parameters.ToArray()).TokenTranslatedValue + "\n- " +
				           copyContext.TargetEntity.DisplayValue + "\n\n";
			}
			
			_viewModelBase.DialogProvider.ShowMessageBox(_viewModelBase, message.AsToken(),
				BestmixToken.UiLabel_CopyEntity.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue),
				MsgBoxButton.OK, MsgBoxImage.Error);
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Rows that share a source id are collected under one key, so the request carries all new
	/// recipes for each source recipe together.
	/// </summary>
	public async Task<bool> CheckProductMastersPermissions(List<CopyMultipleRow<Recipe>> copiedEntities)
	{
		var recipesBySourceId = new Dictionary<int, List<Recipe>>();
		
		foreach (CopyMultipleRow<Recipe> row in copiedEntities)
		{
			var sourceId = row.SourceEntityId;

			if (!recipesBySourceId.ContainsKey(sourceId))
			{
				recipesBySourceId[sourceId] = new List<Recipe>();
			}

			Recipe r = row.Entity;
			// Only the key fields and the description are copied into a fresh Recipe, so the
			// request carries none of the row entity's other data.
			recipesBySourceId[sourceId].Add(new Recipe
			{
				Code = r.Code,
				SiteId = r.SiteId,
				CustomerId = r.CustomerId,
				Version = r.Version,
				Description = r.Description
			});
		}
		
		// Maps the rows' entities by domain key so that keys returned by the server can be turned
		// back into display values; ToDictionary throws if two rows share a domain key.
		Dictionary<string, Recipe> recipesByDomainKey = copiedEntities.Select(x => x.Entity).ToDictionary(y => y.DomainKey);
		// The id list keeps one entry per row, so a repeated source id appears repeatedly here but
		// only once in the dictionary.
		RecipeCheckMultipleProductMasterForCopyArg arg = new RecipeCheckMultipleProductMasterForCopyArg(copiedEntities.Select(x => x.SourceEntityId).ToList(), recipesBySourceId);
		return await CheckProductMasterPermissionsForMultipleRecipes(recipesByDomainKey, arg);
	}
	
	public async Task<bool> CheckProductMasterPermissions(IEnumerable<CopyRecipeDto> copyItems)
	{
		var recipesBySourceId = new Dictionary<int, List<Recipe>>();
		
		foreach (CopyRecipeDto row in copyItems)
		{
			// For DTO input, RecipeId plays the role of the source id.
			var sourceId = row.RecipeId;

			if (!recipesBySourceId.ContainsKey(sourceId))
			{
				recipesBySourceId[sourceId] = new List<Recipe>();
			}

			recipesBySourceId[sourceId].Add(new Recipe
			{
				Code = row.Code,
				SiteId = row.SiteId,
				CustomerId = row.CustomerId,
				Version = row.Version,
				Description = row.Description
			});
		}
		
		// The lookup recipes are built from Code, SiteId, CustomerId and Version only, without
		// Description; duplicate domain keys make ToDictionary throw.
		Dictionary<string, Recipe> recipesByDomainKey = copyItems.Select(x =>
		{
			Recipe r = new Recipe();
			r.Code = x.Code;
			r.SiteId = x.SiteId;
			r.CustomerId = x.CustomerId;
			r.Version = x.Version;
			return r;
		}).ToDictionary(y => y.DomainKey);

		RecipeCheckMultipleProductMasterForCopyArg arg = new RecipeCheckMultipleProductMasterForCopyArg(copyItems.Select(x => x.RecipeId), recipesBySourceId);

		return await CheckProductMasterPermissionsForMultipleRecipes(recipesByDomainKey, arg);
	}

	/// <summary>
	/// The server result holds three lists of domain keys. A false HasWarnings returns true at
	/// once, without any dialog.
	/// </summary>
	private async Task<bool> CheckProductMasterPermissionsForMultipleRecipes(Dictionary<string, Recipe> recipesByDomainKey, RecipeCheckMultipleProductMasterForCopyArg arg)
	{
		RecipeCheckMultipleProductMasterForCopyResult result = (await _viewModelBase.ExecuteFunction(
				ApiFunction.RecipeCheckMultipleProductMasterForCopy, new Recipe(),
				arg))
			.Result.Json.FromJson<RecipeCheckMultipleProductMasterForCopyResult>();

		if (result.HasWarnings == false)
		{
			return true;
		}

		StringBuilder messageBuilder = new StringBuilder();
		// Categories are appended in a fixed order: missing read permission, product master
		// already existing, then missing create permission. A category with no keys adds nothing.
		AppendRecipeCategoryIfAny(result.NoReadRecipes, BestmixToken.ErrMsg_NoCopyRecipeNoReadPermissionOnProductMaster.TokenTranslatedValue);
		AppendRecipeCategoryIfAny(result.NoUniqueRecipes, BestmixToken.ErrMsg_NoCopyRecipeProductMasterAlreadyExists.TokenTranslatedValue);
		AppendRecipeCategoryIfAny(result.NoCreateRecipes, BestmixToken.ErrMsg_NoCopyRecipeNoCreatePermissionOnProductMaster.TokenTranslatedValue);

		var title = BestmixToken.Field_CopyMultiple.WithParams(BestmixDomainType.Recipe.TranslateTokenPlural);

		_viewModelBase.DialogProvider.ShowMessageBox(_viewModelBase, messageBuilder.ToString().AsToken(), title, MsgBoxButton.OK, MsgBoxImage.Error);
		return false;

		// Local function that closes over messageBuilder and recipesByDomainKey. It writes a
		// heading line, one "- display value" line per key and then a blank line.
		void AppendRecipeCategoryIfAny(IEnumerable<string> recipeDomainKeys, string errorMessage)
		{
			if (recipeDomainKeys.Any())
			{
				messageBuilder.AppendLine(errorMessage);
				foreach (string recipeDomainKey in recipeDomainKeys)
				{
					Recipe? recipe = recipesByDomainKey.GetValueForKey(recipeDomainKey);
					messageBuilder.AppendLine($"- {recipe.DisplayValue}");
				}

				messageBuilder.AppendLine();
			}
		}
	}
}
