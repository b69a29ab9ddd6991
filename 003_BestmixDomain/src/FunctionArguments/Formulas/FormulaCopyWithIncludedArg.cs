/*
 * Gathers per-recipe copy settings for a copy that includes other recipes, keyed by recipe id.
 * AddCopyItem turns each CopyRecipeDto into a ChangedCopyFields entry. SetReasonForChange then
 * writes one reason into every entry already added. The selection items decide whether the copy is
 * selective.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Copy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaCopyWithIncludedArg : CustomFunctionArgument
	{
		/// <summary>
		/// Dictionary.Add throws ArgumentException if an entry with the same RecipeId was already
		/// added, so each recipe can be added once only.
		/// </summary>
		public void AddCopyItem(
			CopyRecipeDto copyItem,
			CodeOrigin codeOrigin,
			int? workingCopyId = null,
			bool isCopyToNewVersion = false)
		{
			ChangedCopyFieldsById.Add(copyItem.RecipeId, new ChangedCopyFields
			{
				IsMainFormula = copyItem.IsMainRecipe,
				Code = copyItem.Code,
				Description = copyItem.Description,
				ExtendedDescription = copyItem.ExtendedDescription,
				FolderId = copyItem.FolderId,
				TemplateId = copyItem.TemplateId,
				SiteId = copyItem.SiteId,
				StatusId = copyItem.StatusId,
				CustomerId = copyItem.CustomerId,
				AnimalTypeId = copyItem.AnimalTypeId,
				ParameterValues = copyItem.ParameterValues,
				CodeOrigin = codeOrigin,
				WorkingCopyId = workingCopyId,
				CustomerChanged = copyItem.CustomerChanged,
				Version = copyItem.Version,
				IsCopyToNewVersion = isCopyToNewVersion,
				FormulaMasterGuid = copyItem.FormulaMasterGuid
			});
		}

		public List<FormulaSelectionItem> SelectionItems { get; set; }

		public bool IsSelectiveCopy => CheckSelectiveCopy();

		/// <summary>
		/// Returns false when there are no selection items, or when the all-items entry is
		/// selected. Otherwise it returns true. For example, items with all-items unselected and
		/// one other item selected give a selective copy.
		/// </summary>
		private bool CheckSelectiveCopy()
		{
			if (SelectionItems.IsNullOrEmpty())
			{
				return false;
			}

			if (SelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.AllItems.Name).IsSelected == true)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Only entries already in the dictionary receive the reason, so call this after every
		/// AddCopyItem call.
		/// </summary>
		public void SetReasonForChange(AuditTrailReasonForChange reasonForChange)
		{
			ChangedCopyFieldsById.Values.ForEach(x => x.ReasonForChange = reasonForChange.ReasonForChange);
		}

		public bool IsCopyToNewCustomer { get; set; }

		/// <summary>
		/// Keyed by the recipe id from each added copy item.
		/// </summary>
		public Dictionary<int, ChangedCopyFields> ChangedCopyFieldsById { get; set; } = new Dictionary<int, ChangedCopyFields>();

		/// <summary>
		/// One entry per recipe. It holds the target values copied from the DTO plus the code
		/// origin, the working copy id, the new-version flag and the reason for change.
		/// </summary>
		public class ChangedCopyFields
		{
			public bool IsMainFormula { get; set; }
			public string Code { get; set; }
			public MultiLanguageText Description { get; set; }
			public MultiLanguageText ExtendedDescription { get; set; }
			public int FolderId { get; set; }
			public int SiteId { get; set; }
			public int? StatusId { get; set; }
			public int CustomerId { get; set; }
			public int AnimalTypeId { get; set; }
			public int TemplateId { get; set; }
			public ParameterValueCollection ParameterValues { get; set; }
			public CodeOrigin CodeOrigin { get; set; }
			public int? WorkingCopyId { get; set; }
			public bool CustomerChanged { get; set; }
			public int Version { get; set; }
			public bool IsCopyToNewVersion { get; set; }
			public Guid? FormulaMasterGuid { get; set; }
			public string ReasonForChange { get; set; }
		}
	}
}
