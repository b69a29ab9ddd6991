/*
 * Extension methods that keep a copy-recipe row's folder, template, animal type and site within
 * the helper's permission lists. The Possible* lists are cleared and refilled from either the
 * general or the customer lists of the helper: the create lists when the row's Copy flag is set,
 * the read lists otherwise. CheckSecurityProperties then sets any selected id missing from its
 * list to 0 and keeps the first displaced value in the matching Original* property.
 * ResetToOriginalForeignKeys puts those kept values back wherever the id is still 0.
 * UpdateSecurityPropertySelections runs the refill and then the check.
 */
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Copy;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public static class CopyRecipeDtoExtensions
{
	/// <summary>
	/// Only refills the lists; unlike UpdateSecurityPropertySelections, it does not validate the
	/// current selections.
	/// </summary>
	public static void SetCollectionsForCopyItem(this CopyRecipeDto copyItem, CopyMethod copyMethod, CopyRecipesWithIncludesHelper helper)
	{
		copyItem.PossibleFolders.Clear();
		copyItem.PossibleTemplates.Clear();
		copyItem.PossibleAnimalTypes.Clear();
		copyItem.PossibleSites.Clear();

		// A main recipe copied to a new customer-specific recipe takes the customer lists whatever
		// its CustomerId; otherwise CustomerId -1 selects the general lists and any other value
		// the customer lists.
		if (copyItem.IsMainRecipe && copyMethod == CopyMethod.CopyToNewCustomerSpecific)
			AssignSelectionsAllowedForCustomer(copyItem, helper);
		else
		{
			if (copyItem.CustomerId == -1)
				AssignSelectionsAllowedForGeneral(copyItem, helper);
			else
				AssignSelectionsAllowedForCustomer(copyItem, helper);
		}
	}

	public static void CheckSecurityProperties(this CopyRecipeDto copyRecipeDto)
	{
		// Rows flagged BlockedBySecurity are left untouched.
		if (!copyRecipeDto.BlockedBySecurity)
		{
			// The id sets are built once, so each membership test below is a hash lookup.
			var possibleFolders = new HashSet<int>(copyRecipeDto.PossibleFolders.Select(f => f.Id));
			var possibleTemplates = new HashSet<int>(copyRecipeDto.PossibleTemplates.Select(t => t.Id));
			var possibleAnimalTypes = new HashSet<int>(copyRecipeDto.PossibleAnimalTypes.Select(a => a.Id));
			var possibleSites = new HashSet<int>(copyRecipeDto.PossibleSites.Select(s => s.Id));

			if (!possibleFolders.Contains(copyRecipeDto.FolderId))
			{
				// ??= keeps the first displaced id, so a second check, when FolderId is already 0,
				// does not overwrite it; e.g. FolderId 7 not allowed gives OriginalFolderId 7 and
				// FolderId 0. The notification names Folder, not FolderId.
				copyRecipeDto.OriginalFolderId ??= copyRecipeDto.FolderId;
				copyRecipeDto.FolderId = 0;
				copyRecipeDto.NotifyOfPropertyChange(nameof(CopyRecipeDto.Folder));
			}

			if (!possibleTemplates.Contains(copyRecipeDto.TemplateId))
			{
				copyRecipeDto.OriginalTemplateId ??= copyRecipeDto.TemplateId;
				copyRecipeDto.TemplateId = 0;
				copyRecipeDto.NotifyOfPropertyChange(nameof(CopyRecipeDto.Template));
			}

			if (!possibleAnimalTypes.Contains(copyRecipeDto.AnimalTypeId))
			{
				copyRecipeDto.OriginalAnimalTypeId ??= copyRecipeDto.AnimalTypeId;
				copyRecipeDto.AnimalTypeId = 0;
				copyRecipeDto.NotifyOfPropertyChange(nameof(CopyRecipeDto.AnimalType));
			}

			if (!possibleSites.Contains(copyRecipeDto.SiteId))
			{
				copyRecipeDto.OriginalSiteId ??= copyRecipeDto.SiteId;
				copyRecipeDto.SiteId = 0;
				copyRecipeDto.NotifyOfPropertyChange(nameof(CopyRecipeDto.Site));
			}
		}
	}

	public static void ResetToOriginalForeignKeys(this CopyRecipeDto copyRecipeDto)
	{
		// An id is restored only when an original was stored and the id is still 0; e.g.
		// OriginalFolderId 7 with FolderId 0 gives 7, but FolderId 3 stays 3. Original* values are
		// not cleared here.
		copyRecipeDto.FolderId = copyRecipeDto.OriginalFolderId.HasValue && copyRecipeDto.FolderId == 0 ? copyRecipeDto.OriginalFolderId.Value : copyRecipeDto.FolderId;
		copyRecipeDto.AnimalTypeId = copyRecipeDto.OriginalAnimalTypeId.HasValue && copyRecipeDto.AnimalTypeId == 0 ? copyRecipeDto.OriginalAnimalTypeId.Value : copyRecipeDto.AnimalTypeId;
		copyRecipeDto.SiteId = copyRecipeDto.OriginalSiteId.HasValue && copyRecipeDto.SiteId == 0 ? copyRecipeDto.OriginalSiteId.Value : copyRecipeDto.SiteId;
		copyRecipeDto.TemplateId = copyRecipeDto.OriginalTemplateId.HasValue && copyRecipeDto.TemplateId == 0 ? copyRecipeDto.OriginalTemplateId.Value : copyRecipeDto.TemplateId;
		// All four notifications are raised whether or not a value changed.
		copyRecipeDto.NotifyOfPropertyChange(nameof(CopyRecipeDto.Folder));
		copyRecipeDto.NotifyOfPropertyChange(nameof(CopyRecipeDto.AnimalType));
		copyRecipeDto.NotifyOfPropertyChange(nameof(CopyRecipeDto.Site));
		copyRecipeDto.NotifyOfPropertyChange(nameof(CopyRecipeDto.Template));
	}

	public static void UpdateSecurityPropertySelections(this CopyRecipeDto copyRecipeDto, CopyRecipesWithIncludesHelper helper)
	{
		copyRecipeDto.PossibleFolders.Clear();
		copyRecipeDto.PossibleTemplates.Clear();
		copyRecipeDto.PossibleAnimalTypes.Clear();
		copyRecipeDto.PossibleSites.Clear();

		// Only CustomerId decides here; the main-recipe customer-specific case of
		// SetCollectionsForCopyItem is not applied.
		if (copyRecipeDto.CustomerId == -1)
			AssignSelectionsAllowedForGeneral(copyRecipeDto, helper);
		else
			AssignSelectionsAllowedForCustomer(copyRecipeDto, helper);

		// Runs after the refill so selections are checked against the new lists.
		copyRecipeDto.CheckSecurityProperties();
	}

	/// <summary>
	/// Copies IsDomainKeyValid and Action from origin onto the given row; nothing else is copied.
	/// </summary>
	public static void AssignRowStateForMultipleIncluded(this CopyRecipeDto multipleIncluded, CopyRecipeDto origin)
	{
		multipleIncluded.IsDomainKeyValid = origin.IsDomainKeyValid;
		multipleIncluded.Action = origin.Action;
	}

	/// <summary>
	/// AddRange appends, so callers clear the lists first. Copy true picks the general create
	/// lists, false the read lists.
	/// </summary>
	private static void AssignSelectionsAllowedForGeneral(CopyRecipeDto copyItem, CopyRecipesWithIncludesHelper helper)
	{
		if (copyItem.Copy)
		{
			copyItem.PossibleFolders.AddRange(helper.GeneralCreateFolders);
			copyItem.PossibleTemplates.AddRange(helper.GeneralCreateTemplates);
			copyItem.PossibleAnimalTypes.AddRange(helper.GeneralCreateAnimalTypes);
			copyItem.PossibleSites.AddRange(helper.GeneralCreateSites);
		}
		else
		{
			copyItem.PossibleFolders.AddRange(helper.GeneralReadFolders);
			copyItem.PossibleTemplates.AddRange(helper.GeneralReadTemplates);
			copyItem.PossibleAnimalTypes.AddRange(helper.GeneralReadAnimalTypes);
			copyItem.PossibleSites.AddRange(helper.GeneralReadSites);
		}
	}

	/// <summary>
	/// Same pattern as the general variant, using the helper's customer lists.
	/// </summary>
	private static void AssignSelectionsAllowedForCustomer(CopyRecipeDto copyItem, CopyRecipesWithIncludesHelper helper)
	{
		if (copyItem.Copy)
		{
			copyItem.PossibleFolders.AddRange(helper.CustomerCreateFolders);
			copyItem.PossibleTemplates.AddRange(helper.CustomerCreateTemplates);
			copyItem.PossibleAnimalTypes.AddRange(helper.CustomerCreateAnimalTypes);
			copyItem.PossibleSites.AddRange(helper.CustomerCreateSites);
		}
		else
		{
			copyItem.PossibleFolders.AddRange(helper.CustomerReadFolders);
			copyItem.PossibleTemplates.AddRange(helper.CustomerReadTemplates);
			copyItem.PossibleAnimalTypes.AddRange(helper.CustomerReadAnimalTypes);
			copyItem.PossibleSites.AddRange(helper.CustomerReadSites);
		}
	}
}
