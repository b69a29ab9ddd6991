/*
 * Static factory helpers that build form contexts for view models: a lookup field with an extra
 * select-from-list dialog, a block of supplier address and contact text fields, and a single text
 * input with an add command. The service properties at the top are read again from the application
 * on every access, so they need the application to be set up before any helper runs. In the lookup
 * helper, picks from the lookup and picks from the dialog both end in one local handler. That
 * handler runs the caller's callback, shows any error on the field and may clear the field
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Builders
{
	/// <summary>
	/// Holds no state of its own; every member either reads a shared service or returns a newly
	/// built form context.
	/// </summary>
	public static class CommonFormContexts
	{
		/// <summary>
		/// Each accessor goes back to ViewModelBase or NorrorelApplication each time it is read, so
		/// the current instance is always returned and nothing is cached here.
		/// </summary>
		public static ICommandBuilder CommandBuilder => ViewModelBase.Builders.CommandBuilder;
		public static IGridContextBuilder GridContextBuilder => ViewModelBase.Builders.GridContextBuilder;
		public static IHeaderFormContextBuilder FormContextBuilder => ViewModelBase.Builders.HeaderFormContextBuilder;
		public static IDialogProvider DialogProvider => ViewModelBase.ApplicationServices.DialogProvider;
		public static IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices.UserSettingsService;
		public static INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;
		public static INorrorelClientContext ClientContext => ViewModelBase.ApplicationServices.ClientContext;

		/// <summary>
		/// Returns a label-less form context with one lookup field bound through valueBinding. A
		/// pick from the lookup or from the dialog goes to onSelectItemChanged, unless
		/// single-select synchronisation routes the dialog result back into the lookup.
		/// </summary>
		public static async Task<NorrorelFormContext2<TViewModel>> CreateFormContextForLookupWithSelect<TViewModel, TList>(TViewModel viewModel, NorrorelTranslateToken label,
			Expression<Func<TViewModel, TList>> valueBinding, bool multiSelectMode, bool clearOnSelect, Func<IEnumerable<TList>, Task> onSelectItemChanged, NorrorelFilter<TList> filter = null,
			bool showFailureIndicator = true, bool synchronizeSingleSelectFromListWithLookupSelectedItem = false, DisplayWidth displayWidth = DisplayWidth.Width300,
			NorrorelGridContextItemsInvalidator<TList> itemsInvalidator = null, IList<TList> listItemsOverride = null,
			bool isIntegratedLookup = false, bool allowNullInput = false, bool hideClear = false)
			where TViewModel : class, INorrorelViewModel
			where TList : class, IListObject, new()
		{
			Ensure.NotNull(viewModel, "viewmodel != null");
			var ctx = new NorrorelFormContext2<TViewModel>(viewModel);
			ctx.ShowLabels = false;

			var allItems = listItemsOverride ?? await ApiClient.GetListObjects<TList>();//we need it all because filtering is done not on server, but in memory!
			var lookupCtx = GridContextBuilder.CreateLookupEditContext(
				allItems, null, itemsInvalidator);

			lookupCtx.WatermarkToken = label;
			lookupCtx.SynchronizeSingleSelectFromListWithLookupSelectedItem = synchronizeSingleSelectFromListWithLookupSelectedItem;
			var lookupField = ctx.AddFieldLookupedit(label, valueBinding, lookupCtx, displayWidth, false)
				.WithShowFailureIndicator(showFailureIndicator)
				.WithShowPostFixLabel(!isIntegratedLookup)
				.WithHideBorder(isIntegratedLookup)
				.WithHideClear(isIntegratedLookup || hideClear)
				.WithAllowNullInput(allowNullInput);
			lookupCtx.FixedFilter = filter;

			// on select from lookup, handle the value selected from the lookup
			lookupCtx.SelectedItemChanged = async fkObj => {
				// && binds tighter than ||, so each clause is a separate reason to ignore the
				// change. For example, with allowNullInput false a null fkObj returns before
				// Handler, and so does any change while an entity-bearing view model has no
				// entity.
				if (viewModel is IHasEntity e && e.Entity == null || fkObj == null && !allowNullInput || fkObj == new TList() && !allowNullInput)
					return;

				// The single lookup item is wrapped in a list so the same Handler also serves the
				// dialog's multi-selection.
				await Handler(new List<TList> { fkObj });
			};

			async Task Handler(IEnumerable<TList> fkObjs) {
				// The busy indicator covers the whole callback and is disposed when the using
				// block ends, even after an exception.
				using (new BusyIndicator(viewModel, lookupCtx)) {
					// An exception from the callback is not rethrown; its message becomes the
					// field's failure reason.
					try {
						if (onSelectItemChanged != null)
							await onSelectItemChanged(fkObjs);
					} catch (Exception ex) {
						lookupField.SetFailureReason(ex.Message);
					} finally {
						// This sits in finally so the field is cleared whether the callback
						// succeeded, failed or was null.
						if (clearOnSelect)
							lookupField.Clear();
					}
				}
			}

			//command for advanced select via dialog
			lookupCtx.SelectFromListCommand = CommandBuilder.CreateAsync(async () => {
				// add a selection query definition, containing the rights of the user
				var domainType = NorrorelDomainType.GetByType<TList>();
				// A list type that represents another domain type is matched through that type, so
				// saved selections and queries stored for it are found.
				if (domainType.RepresentedDomainType != null)
					domainType = NorrorelDomainType.GetByType(domainType.RepresentedDomainType);
				// Only saved selections and query definitions for this domain type that the user
				// may read are offered.
				var selections = (await ApiClient.GetListObjects<ListSelection>()).Where(x => x.DomainType == domainType && x.HasReadPermission).ToList();
				var queryDefs = (await ApiClient.GetListObjects<ListQueryDefinition>()).Where(x => x.DomainType == domainType && x.HasReadPermission).ToList();
				// Empty results become null, so the dialog gets null rather than an empty list
				// when nothing is available.
				if (selections.IsNullOrEmpty())
					selections = null;
				if (queryDefs.IsNullOrEmpty())
					queryDefs = null;
				// The helper's QueryExecutor is handed to the dialog to run the chosen selection
				// or query.
				var selHelper = new QueryDefinitionSelectionHelper(ApiClient);
				// The filter lambda returns the filter parameter captured here, not
				// lookupCtx.FixedFilter, though both start as the same object.
				var dlg = new SelectFromListDialogViewModel<TList>(multiSelectMode, () => filter, itemsInvalidator, listItemsOverride, selections, queryDefs, selHelper.QueryExecutor);
				// The dialog is shown with viewModel as its owner.
				var dlgRes = await DialogProvider.ShowDialog(dlg, viewModel);
				// A cancelled dialog returns false and changes nothing.
				if (dlgRes) {
					// In single-select synchronised mode the choice is written to the lookup's
					// SelectedItem instead of going straight to Handler.
					if (!multiSelectMode && lookupCtx.SynchronizeSingleSelectFromListWithLookupSelectedItem) {
						// With null input not allowed, an empty dialog choice leaves the current
						// lookup value as it is.
						if (!allowNullInput && dlg.SelectedItem == null)
							return;

						lookupCtx.SelectedItem = dlg.SelectedItem;
					} else
						await Handler(dlg.SelectedItems);
				}
			});

			if (isIntegratedLookup) {
				// An integrated lookup gets default focus, since it has no border or postfix label
				// of its own.
				ctx.SetDefaultFocus(lookupField);
			}

			return ctx;
		}

		/// <summary>
		/// Builds a supplier form context. DynamicEntity is set to the entity expression only after
		/// all fields have been added.
		/// </summary>
		public static NorrorelFormContext<IHasSupplier> CreateFormContextForSupplier(
			Expression<Func<IHasSupplier>> entity,
			Expression<Func<bool>> isReadOnly,
			Func<string, Task> onEmailEdited = null,
			Func<string, Task> onRepresentativeEmailEdited = null)
		{
			var formContext = new NorrorelFormContext<IHasSupplier>();
			ExtendFormContextForSupplier(formContext, entity, isReadOnly, onEmailEdited, onRepresentativeEmailEdited);
			formContext.DynamicEntity = entity;
			return formContext;
		}

		/// <summary>
		/// Adds the supplier fields in display order, all sharing the isReadOnly expression. Most
		/// fields allow 60 characters, the zip code 16 and the two email fields 255.
		/// </summary>
		public static void ExtendFormContextForSupplier<T>(
			NorrorelFormContext<T> formContext,
			Expression<Func<IHasSupplier>> entity,
			Expression<Func<bool>> isReadOnly,
			Func<string, Task> onEmailEdited = null,
			Func<string, Task> onRepresentativeEmailEdited = null)
			where T : IHasSupplier
		{

			formContext.AddFieldText(BestmixToken.Field_Address, (T entity) => entity.Address1,
					displayWidth: DisplayWidth.Width300).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(NorrorelTranslateToken.NullToken, (T entity) => entity.Address2,
					displayWidth: DisplayWidth.Width300).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(NorrorelTranslateToken.NullToken, (T entity) => entity.Address3,
					displayWidth: DisplayWidth.Width300).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(NorrorelTranslateToken.NullToken, (T entity) => entity.Address4,
					displayWidth: DisplayWidth.Width300).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(BestmixToken.Field_ZipCode, (T entity) => entity.ZipCode,
					displayWidth: DisplayWidth.Width150).WithMaxLength(16)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(BestmixToken.Field_City, (T entity) => entity.City,
					displayWidth: DisplayWidth.Width300).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(BestmixToken.Field_State, (T entity) => entity.State,
					displayWidth: DisplayWidth.Width300).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(BestmixToken.Field_Country, (T entity) => entity.Country,
					displayWidth: DisplayWidth.Width300).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(BestmixToken.Field_PhoneNumber, (T entity) => entity.PhoneNumber,
					displayWidth: DisplayWidth.Width150).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(BestmixToken.Field_MobilePhoneNumber, (T entity) => entity.MobilePhoneNumber,
					displayWidth: DisplayWidth.Width150).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			// The email field takes the onEmailEdited callback, so it is set up through properties
			// rather than the With chain.
			var emailField =
				formContext.AddFieldText(BestmixToken.Field_Email, (T entity) => entity.Email,
					displayWidth: DisplayWidth.Width300, onEmailEdited);
			emailField.MaxLength = 255;
			emailField.DynamicIsReadOnly = isReadOnly;
			// A 500 ms binding delay postpones pushing typed text until after a short pause.
			emailField.BindingDelayInMilliseconds = 500;

			formContext.AddFieldText(BestmixToken.Field_Website, (T entity) => entity.Website,
					displayWidth: DisplayWidth.Width300).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			formContext.AddFieldText(BestmixToken.Field_RepresentativeName, (T entity) => entity.RepresentativeName,
					displayWidth: DisplayWidth.Width300).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);

			// Same setup as the first email field, but it reports changes to
			// onRepresentativeEmailEdited.
			var emailField2 =
				formContext.AddFieldText(BestmixToken.Field_RepresentativeEmail, (T entity) => entity.RepresentativeEmail,
					displayWidth: DisplayWidth.Width300, onRepresentativeEmailEdited);
			emailField2.MaxLength = 255;
			emailField2.DynamicIsReadOnly = isReadOnly;
			emailField2.BindingDelayInMilliseconds = 500;

			formContext.AddFieldText(BestmixToken.Field_RepresentativePhoneNumber, (T entity) => entity.RepresentativePhoneNumber,
					displayWidth: DisplayWidth.Width150).WithMaxLength(60)
				.WithDynamicIsReadOnly(isReadOnly);
		}

		/// <summary>
		/// Builds a label-less form with one text input and an Add command; the entered string goes
		/// to executor.
		/// </summary>
		public static NorrorelFormContext<T> CreateFormContextForAddToBlob<T>(NorrorelTranslateToken label, Func<string, Task> executor) where T : class, IDomainObject, new()
		{
			var formContext = new NorrorelFormContext<T>();

			// After executor runs, the input is cleared and any earlier failure reason is removed;
			// if executor throws, these steps are skipped.
			var inputField = formContext.AddFieldCommand(label, NorrorelTranslateToken.Add, DisplayWidth.Width300, async (f, s) => {
				if (executor != null)
					await executor(s);
				// Clear runs even when executor is null, so pressing Add with no executor just
				// empties the input.
				f.Clear();
				if (f.FailureReason != null)
					f.SetFailureReason((NorrorelTranslateToken)null);
			});
			inputField.WatermarkToken = label;
			// Input is limited to 20 characters.
			inputField.MaxLength = 20;

			formContext.ShowLabels = false;
			// A new T is assigned as the entity, so the form has something to bind to.
			formContext.Entity = new T();
			return formContext;
		}
	}
}
