/*
 * Builds the menu behind an add-filter button from a set of selection flags, a parameter list and
 * optional query definitions. Each menu entry holds a command that calls one of the filter-adding
 * methods on the FilterControlViewModel given to the constructor, so picking an entry adds that
 * kind of filter there. The whole menu is built once in the constructor, and the menu and enabled
 * flag are read-only afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl
{
	public class AddFilterButtonViewModel
	{
		public NorrorelMenuItemCollection MenuButtons { get; }

		private readonly FilterControlViewModel _filterControlViewModel;

		/// <summary>
		/// True when the menu has at least one top-level entry. It stays false when no selection
		/// flag is set, the parameter list is empty and the query definitions are null or empty.
		/// </summary>
		public bool AddButtonEnabled { get; }

		/// <summary>
		/// parameters must not be null because Any() is called on it. queryDefinitions may be null
		/// or empty, and then it adds no entry.
		/// </summary>
		public AddFilterButtonViewModel(FilterControlViewModel filterControlViewModel, List<ListParameter> parameters, FilterButtonSelection selection, List<ListQueryDefinition> queryDefinitions = null)
		{
			_filterControlViewModel = filterControlViewModel;

			var items = new List<NorrorelMenuItem>();

			// The four date and creator options share one dropdown. The dropdown is created only
			// when at least one of them is selected, so it never opens empty.
			if (selection.ValidNow || selection.ValidOn || selection.CreatedBy || selection.CreatedBeforeAndAfter)
			{
				// This button has no command of its own and only opens its Items. Every
				// can-execute predicate in this class returns true, so no entry is ever disabled.
				var attributesButton = new NorrorelMenuButton(NorrorelTranslateToken.Field_Property, null, null, () => true) { Type = NorrorelMenuButton.ButtonType.Dropdown, Items = new NorrorelMenuItemCollection() };
				if (selection.ValidNow)
				{
					attributesButton.Items.Add(new NorrorelMenuButton(NorrorelTranslateToken.Field_ValidNow, null, ViewModelBase.Builders!.CommandBuilder.Create(o => _filterControlViewModel.AddValidNowFilter()), () => true));
				}
				if (selection.ValidOn)
				{
					attributesButton.Items.Add(new NorrorelMenuButton(NorrorelTranslateToken.Field_ValidOn, null, ViewModelBase.Builders!.CommandBuilder.Create(o => _filterControlViewModel.AddValidOnFilter()), () => true));
				}

				if (selection.CreatedBy)
				{
					// Adds a created-by filter that starts as BestmixCreatedByFilter.Anyone.
					attributesButton.Items.Add(new NorrorelMenuButton(NorrorelTranslateToken.Field_CreatedBy, null, ViewModelBase.Builders!.CommandBuilder.Create(o => _filterControlViewModel.AddFilter(BestmixCreatedByFilter.Anyone)), () => true));
				}

				if (selection.CreatedBeforeAndAfter)
				{
					// This one flag yields two entries: created-before, then created-after.
					attributesButton.Items.Add(new NorrorelMenuButton(NorrorelTranslateToken.Field_CreatedBefore, null, ViewModelBase.Builders!.CommandBuilder.Create(o => _filterControlViewModel.AddCreatedBeforeFilter()), () => true));
					attributesButton.Items.Add(new NorrorelMenuButton(NorrorelTranslateToken.Field_CreatedAfter, null, ViewModelBase.Builders!.CommandBuilder.Create(o => _filterControlViewModel.AddCreatedAfterFilter()), () => true));
				}

				items.Add(attributesButton);
			}


			// The top-level order is fixed: attributes dropdown, parameters, query definitions,
			// status, customer, tag.
			if (parameters.Any())
			{
				items.Add(this.ParametersButton(parameters));
			}

			if (queryDefinitions != null && queryDefinitions.Any())
			{
				items.Add(this.QueryDefinitionButton(queryDefinitions));
			}

			if (selection.Status)
			{
				items.Add(new NorrorelMenuButton(BestmixDomainType.Status.TranslateToken, null, ViewModelBase.Builders!.CommandBuilder.Create(o => _filterControlViewModel.AddStatusFilter()), () => true) { Type = NorrorelMenuButton.ButtonType.Normal });
			}

			if (selection.Customer)
			{
				items.Add(new NorrorelMenuButton(BestmixDomainType.Customer.TranslateTokenPlural, null, ViewModelBase.Builders!.CommandBuilder.Create(o => _filterControlViewModel.AddCustomerFilter()), () => true) { Type = NorrorelMenuButton.ButtonType.Normal });
			}

			if (selection.Tag)
			{
				items.Add(new NorrorelMenuButton(BestmixDomainType.Tag.TranslateToken, null, ViewModelBase.Builders!.CommandBuilder.Create(o => _filterControlViewModel.AddTagFilter()), () => true) { Type = NorrorelMenuButton.ButtonType.Normal });
			}

			this.MenuButtons = new NorrorelMenuItemCollection(items);

			this.AddButtonEnabled = this.MenuButtons.Any();
		}

		/// <summary>
		/// Returns a dropdown holding one list entry with all parameters sorted by
		/// DescriptionOrNoDescription. Picking a row passes that ListParameter to AddFilter. An
		/// empty list gives null.
		/// </summary>
		private NorrorelMenuButton ParametersButton(List<ListParameter> parameters)
		{
			if (!parameters.Any())
			{
				return null;
			}

			var items = parameters.OrderBy(x => x.DescriptionOrNoDescription).ToList();

			var attributesButton = new NorrorelMenuButton(BestmixToken.Field_Parameters, null, null, () => true)
			{
				Type = NorrorelMenuButton.ButtonType.Dropdown
			};

			// The command receives the picked row as object and casts it. The rows come from the
			// ListParameter list above, so the cast holds.
			attributesButton.Items.Add(new NorrorelMenuButtonList(items, null, null, ViewModelBase.Builders!.CommandBuilder.Create(o => _filterControlViewModel.AddFilter((ListParameter)o)), () => true)
			{
				DisplayMemberPath = nameof(ListParameter.DescriptionOrNoDescription),
			});

			return attributesButton;
		}

		private NorrorelMenuButton QueryDefinitionButton(List<ListQueryDefinition> queryDefinitions)
		{
			if (!queryDefinitions.Any())
			{
				return null;
			}

			var items = queryDefinitions.OrderBy(x => x.DescriptionOrNoDescription).ToList();

			var attributesButton = new NorrorelMenuButton(BestmixToken.Field_QueryDefinition, null, null, () => true)
			{
				Type = NorrorelMenuButton.ButtonType.Dropdown
			};

			// This uses an async command because this AddFilter overload is awaited. The selected
			// row is cast to ListQueryDefinition.
			attributesButton.Items.Add(new NorrorelMenuButtonList(items, null, null, ViewModelBase.Builders!.CommandBuilder.CreateAsync(async o => await this._filterControlViewModel.AddFilter((ListQueryDefinition)o)), () => true)
			{
				// nameof yields only the member name, so this binds each ListQueryDefinition row's
				// own DescriptionOrNoDescription, the property the rows are sorted by.
				DisplayMemberPath = nameof(ListParameter.DescriptionOrNoDescription),
			});

			return attributesButton;
		}
	}
}
