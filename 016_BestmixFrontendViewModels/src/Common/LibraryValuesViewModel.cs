/*
 * Shows an entity's library values in a grid and, for the selected value, a content panel that
 * matches its library type: plain or formatted text, text picked from a field list, a picture, or
 * a picture picked from a field list. Build reads the splitter setting, adds the add-library
 * button and builds the grid, then loads pictures and selects the first value not marked absent
 * from the template. A row selection goes through OnLibraryItemChanged, which hides every section
 * and lets SetContent turn on one and fill ContentText, ContentFormattedText or Picture. Text
 * edits go back into the selected value's TextContent for its LanguageId. Pictures are cached in
 * PicturesById and are fetched or saved through ExecuteFunction calls.
 */
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Common;

/// <summary>
/// Each selection change clears the Show* flags through SetAllInvisible before SetContent turns on
/// the ones for the selected library type.
/// </summary>
public class LibraryValuesViewModel : ViewModelBase
{
	private bool showButton;
	private bool showTextContentSection;
	private bool showFieldListTextContentSection;
	private bool showFormattedTextContentSection;
	private bool showFormattedFieldListTextContentSection;
	private bool showFieldListPictureFields;
	private bool showPictureFields;
	private bool showEmptyState;
	private NorrorelFormField<string>? pictureFilePathField;
	private string? picturePath;
	/// <summary>
	/// OnFileSelected returns at once while this is true. SetContent raises it only around its
	/// reset of PicturePath.
	/// </summary>
	private bool _ignoreSetPicturePath;
	/// <summary>
	/// Backs both ContentText and ContentFormattedText, so the two properties always read the same
	/// string.
	/// </summary>
	private string? _contentText;
	private ImageSource? _picture;
	/// <summary>
	/// Key for the library values grid's own user settings. The splitter setting uses a fixed key
	/// instead.
	/// </summary>
	private readonly NorrorelUserSettingKey _userSettingKey;
	/// <summary>
	/// Product makes the view read-only, and FromTemplate adds the delete context menu to the grid.
	/// </summary>
	private readonly ViewModelOrigin _origin;
	private IHasLibraryValues entity;
	private NorrorelMenuItemCollection buttons;
	private NorrorelFormContext<LibraryValue>? textContentFormContext;
	private NorrorelGridContext<LibraryValue> libraryValuesContext;
	private NorrorelFormContext<LibraryValuesViewModel>? pictureFormContext;
	private NorrorelTranslateToken contentToken;
	/// <summary>
	/// Cache of picture data keyed by picture id. FetchPictures, OnLibrariesSelected and
	/// OnFileSelected fill it, and SetContent reads it for both image types.
	/// </summary>
	private Dictionary<int, Picture> picturesById = new Dictionary<int, Picture>();
	private IControlUserSetting libraryValuesContentGridSplitter;
	private LibraryValue? selectedLibraryValue;
	private LibraryListValue? selectedLibraryListValue;
	private NorrorelGridContext<object> emptyStateContext;
	/// <summary>
	/// Item source for the empty-state grid. This class never adds to it, so that grid only shows
	/// its empty-state message.
	/// </summary>
	private List<object> emptyList = new List<object>();

	/// <summary>
	/// Sets only the fields and the entity. The grid, buttons, splitter and pictures come from
	/// Build, and the grid and pictures also come from Initialize.
	/// </summary>
	public LibraryValuesViewModel(IHasLibraryValues hasLibraryValues, NorrorelUserSettingKey userSettingKey, ViewModelOrigin origin)
	{
		_userSettingKey = userSettingKey;
		_origin = origin;
		Entity = hasLibraryValues;
	}

	public bool ShowButton
	{
		get => showButton;
		set
		{
			if (showButton == value)
			{
				return;
			}
			showButton = value;
			OnPropertyChanged();
		}
	}

	public bool ShowTextContentSection
	{
		get => showTextContentSection;
		set
		{
			if (showTextContentSection == value)
			{
				return;
			}
			showTextContentSection = value;
			OnPropertyChanged();
		}
	}

	public bool ShowFieldListTextContentSection
	{
		get => showFieldListTextContentSection;
		set
		{
			if (showFieldListTextContentSection == value)
			{
				return;
			}
			showFieldListTextContentSection = value;
			OnPropertyChanged();
		}
	}

	public bool ShowFormattedTextContentSection
	{
		get => showFormattedTextContentSection;
		set
		{
			if (showFormattedTextContentSection == value)
			{
				return;
			}
			showFormattedTextContentSection = value;
			OnPropertyChanged();
		}
	}

	public bool ShowFormattedFieldListTextContentSection
	{
		get => showFormattedFieldListTextContentSection;
		set
		{
			if (showFormattedFieldListTextContentSection == value)
			{
				return;
			}
			showFormattedFieldListTextContentSection = value;
			OnPropertyChanged();
		}
	}

	public bool ShowFieldListPictureFields
	{
		get => showFieldListPictureFields;
		set
		{
			if (showFieldListPictureFields == value)
			{
				return;
			}
			showFieldListPictureFields = value;
			OnPropertyChanged();
		}
	}

	public bool ShowPictureFields
	{
		get => showPictureFields;
		set
		{
			if (showPictureFields == value)
			{
				return;
			}
			showPictureFields = value;
			OnPropertyChanged();
		}
	}

	public bool ShowEmptyState
	{
		get => showEmptyState;
		set
		{
			if (showEmptyState == value)
			{
				return;
			}
			showEmptyState = value;
			OnPropertyChanged();
		}
	}

	public string? PicturePath
	{
		get => picturePath;
		set
		{
			if (string.Equals(picturePath, value, StringComparison.Ordinal))
			{
				return;
			}
			picturePath = value;
			OnPropertyChanged();
		}
	}

	public string? ContentText
	{
		get => _contentText;
		set
		{
			if (string.Equals(_contentText, value, StringComparison.Ordinal))
			{
				return;
			}
			// A set is dropped unless a plain text section is visible. A value bound while a
			// formatted section is shown therefore does not change _contentText.
			if (ShowTextContentSection || ShowFieldListTextContentSection)
			{
				_contentText = value;
				OnPropertyChanged();
				// The formatted property reads the same field, so its binding is refreshed as
				// well.
				this.NotifyOfPropertyChange(nameof(ContentFormattedText));
				// The write-back happens only in the plain Text section. In the field-list section
				// the text comes from a LibraryListValue, and this setter leaves that value
				// untouched. Comparing with the stored text first avoids a write when SetContent
				// only loads the existing text.
				if (Entity != null && value != SelectedLibraryValue.TextContent.GetText(SelectedLibraryValue.LanguageId) && ShowTextContentSection)
				{
					SelectedLibraryValue.TextContent.SetText(SelectedLibraryValue.LanguageId, value, false);
				}
			}
		}
	}

	public string? ContentFormattedText
	{
		get => _contentText;
		set
		{
			if (string.Equals(_contentText, value, StringComparison.Ordinal))
			{
				return;
			}
			// Mirrors ContentText for the two formatted sections. Only the formatted Text section
			// writes back to the library value.
			if (ShowFormattedTextContentSection || ShowFormattedFieldListTextContentSection)
			{
				_contentText = value;
				OnPropertyChanged();
				this.NotifyOfPropertyChange(nameof(ContentText));
				if (Entity != null && value != SelectedLibraryValue.TextContent.GetText(SelectedLibraryValue.LanguageId) && ShowFormattedTextContentSection)
				{
					SelectedLibraryValue.TextContent.SetText(SelectedLibraryValue.LanguageId, value, false);
				}
			}
		}
	}

	public ImageSource? Picture
	{
		get => _picture;
		set
		{
			if (Equals(_picture, value))
			{
				return;
			}
			_picture = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Only the Product origin is read-only. This hides the field-list lookup in the grid and the
	/// picture file field.
	/// </summary>
	public bool IsReadOnly => _origin == ViewModelOrigin.Product;

	public IHasLibraryValues Entity
	{
		get => entity;
		set
		{
			if (Equals(entity, value))
			{
				return;
			}
			entity = value;
			OnPropertyChanged();
		}
	}

	public NorrorelMenuItemCollection Buttons
	{
		get => buttons;
		set
		{
			if (Equals(buttons, value))
			{
				return;
			}
			buttons = value;
			OnPropertyChanged();
		}
	}

	public NorrorelFormContext<LibraryValue>? TextContentFormContext
	{
		get => textContentFormContext;
		set
		{
			if (Equals(textContentFormContext, value))
			{
				return;
			}
			textContentFormContext = value;
			OnPropertyChanged();
		}
	}

	public NorrorelGridContext<LibraryValue> LibraryValuesContext
	{
		get => libraryValuesContext;
		private set
		{
			if (Equals(libraryValuesContext, value))
			{
				return;
			}
			libraryValuesContext = value;
			OnPropertyChanged();
		}
	}

	public NorrorelFormContext<LibraryValuesViewModel>? PictureFormContext
	{
		get => pictureFormContext;
		set
		{
			if (Equals(pictureFormContext, value))
			{
				return;
			}
			pictureFormContext = value;
			OnPropertyChanged();
		}
	}

	public NorrorelTranslateToken ContentToken
	{
		get => contentToken;
		set
		{
			if (Equals(contentToken, value))
			{
				return;
			}
			contentToken = value;
			OnPropertyChanged();
		}
	}

	public Dictionary<int, Picture> PicturesById
	{
		get => picturesById;
		set
		{
			if (Equals(picturesById, value))
			{
				return;
			}
			picturesById = value;
			OnPropertyChanged();
		}
	}

	public IControlUserSetting LibraryValuesContentGridSplitter
	{
		get => libraryValuesContentGridSplitter;
		set
		{
			if (Equals(libraryValuesContentGridSplitter, value))
			{
				return;
			}
			libraryValuesContentGridSplitter = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// The grid must exist before SelectDefaultLibraryValue assigns
	/// LibraryValuesContext.SelectedItem. FetchPictures runs before the selection so that an image
	/// value can be drawn from PicturesById.
	/// </summary>
	public static async Task<LibraryValuesViewModel> Build(IHasLibraryValues hasLibraryValues, NorrorelUserSettingKey userSettingKey, ViewModelOrigin origin)
	{
		var vm = new LibraryValuesViewModel(hasLibraryValues, userSettingKey, origin);
		// This uses a fixed key, so every origin shares one splitter setting, while the grid uses
		// the passed userSettingKey.
		vm.LibraryValuesContentGridSplitter = vm.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.FormulaTemplate_LibraryValuesContentGridSplitter);
		vm.CreateButtons(origin);
		vm.CreateLibraryValuesGridContext(origin);
		await vm.FetchPictures();
		await vm.SelectDefaultLibraryValue();

		return vm;
	}

	/// <summary>
	/// Rebuilds the grid, fetches pictures again and selects the default value. The buttons and
	/// splitter setting from Build are kept, and TryAdd keeps pictures that are already cached.
	/// </summary>
	public async Task Initialize()
	{
		CreateLibraryValuesGridContext(_origin);
		await FetchPictures();
		await SelectDefaultLibraryValue();
	}

	/// <summary>
	/// The grid reads Entity.LibraryValues live through DynamicItems, so replacing Entity is enough
	/// for it to show the new list. An empty or null list leaves the selection and the content
	/// panel as they were.
	/// </summary>
	public async Task OnAfterEntityRefresh(IHasLibraryValues entity)
	{
		this.Entity = entity;

		if (Entity.LibraryValues.IsNotNullOrEmpty())
		{
			// The earlier selection is kept across a refresh by matching LibraryId, because the
			// refreshed entity holds new LibraryValue instances. If that library is gone from the
			// refreshed list, the first visible value is selected instead, or none when every
			// value is marked not present in the template.
			var selectedLibraryValue = SelectedLibraryValue ?? Entity.LibraryValues.FirstOrDefault(x => x.IsNotPresentInTemplate == false);
			SelectedLibraryValue = Entity.LibraryValues.FirstOrDefault(x => x.LibraryId == selectedLibraryValue?.LibraryId) ?? Entity.LibraryValues.FirstOrDefault(x => x.IsNotPresentInTemplate == false);
			// Sets up the content for the chosen value first, then moves the grid selection to the
			// same instance.
			await OnLibraryItemChanged(SelectedLibraryValue);
			LibraryValuesContext.SelectedItem = SelectedLibraryValue;
		}
	}

	/// <summary>
	/// Picks the first value not marked absent from the template. If every value is marked absent,
	/// defaultValue is null and OnLibraryItemChanged hides every section.
	/// </summary>
	private async Task SelectDefaultLibraryValue()
	{
		if (Entity.LibraryValues.IsNotNullOrEmpty())
		{
			var defaultValue = Entity.LibraryValues.FirstOrDefault(x => x.IsNotPresentInTemplate == false);
			await OnLibraryItemChanged(defaultValue);
			SelectedLibraryValue = defaultValue;
			LibraryValuesContext.SelectedItem = defaultValue;
		}
	}

	/// <summary>
	/// The button is shown for every origin, including the read-only Product origin.
	/// </summary>
	private void CreateButtons(ViewModelOrigin origin)
	{
		ShowButton = true;
		var collection = new NorrorelMenuItemCollection();
		collection.Add(CreatePlusButton(origin));
		this.Buttons = collection;
	}

	/// <summary>
	/// The flyout offers libraries filtered for formula libraries. The chosen entities are passed
	/// on to OnLibrariesSelected.
	/// </summary>
	private NorrorelMenuFlyoutButton CreatePlusButton(ViewModelOrigin origin)
	{
		var header = BestmixToken.UiLabel_AddLibrary;
		var flyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListLibrary>(null, null, null, false, false, null, true, null);
		flyout.Filter = LibraryFilterHelper.LibraryFilterForFormulaLibrary();
		flyout.EntitiesSelected += async (sender, args) =>
		{
			await OnLibrariesSelected(args);
		};
		return NorrorelPlusButtonBuilder.Create(header, flyout);
	}

	/// <summary>
	/// Collects picture ids from every list value and from the library values themselves. Union
	/// drops duplicates: list ids 3, 5, 3 and library ids 5, 9 give 3, 5, 9. The call is made even
	/// when no ids are found. On failure nothing is cached. On success, ids already present are
	/// skipped by TryAdd.
	/// </summary>
	private async Task FetchPictures()
	{
		var pictureIds = new List<int>();
		var transferFormulaLevelPictureIds = Entity.LibraryValues.SelectMany(x => x.ListValues).Where(x => x.PictureId.HasValue).Select(x => x.PictureId.Value);
		pictureIds.AddRange(transferFormulaLevelPictureIds);
		var libraryLevelPictureIds = Entity.LibraryValues.Where(x => x.PictureId.HasValue).Select(x => x.PictureId.Value);
		var allPictureIds = pictureIds.Union(libraryLevelPictureIds);

		var response = await ExecuteFunction(ApiFunction.GetAllLibraryValuesPictures, Entity, new FunctionArgument().WithIntList(allPictureIds));
		if (response.Success)
		{
			var pictures = response.Result.Json.FromJson<List<Picture>>();

			foreach (var picture in pictures)
			{
				PicturesById.TryAdd(picture.Id, picture);
			}
		}
	}

	/// <summary>
	/// Sends the chosen library ids with the entity and reads the response as pictures for the
	/// cache. This method does not change Entity.LibraryValues or the selection itself.
	/// </summary>
	private async Task OnLibrariesSelected(EntitiesSelectedEventArgs args)
	{
		var libraryIds = args.Entities.Select(x => x.Id);

		var response = await ExecuteFunction(ApiFunction.AddLibrariesToLibraryValueCollection, this.Entity, new FunctionArgument().WithIntList(libraryIds));
		if (response.Success)
		{
			var pictures = response.Result.Json.FromJson<List<Picture>>();
			foreach (var picture in pictures)
			{
				PicturesById.TryAdd(picture.Id, picture);
			}
		}
	}

	public LibraryValue? SelectedLibraryValue
	{
		get => selectedLibraryValue;
		set
		{
			if (Equals(selectedLibraryValue, value))
			{
				return;
			}
			selectedLibraryValue = value;
			OnPropertyChanged();
		}
	}

	public LibraryListValue? SelectedLibraryListValue
	{
		get => selectedLibraryListValue;
		set
		{
			if (Equals(selectedLibraryListValue, value))
			{
				return;
			}
			selectedLibraryListValue = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Builds four label columns from the row's Library and one value column. When the view is
	/// editable, the value column is a field-list lookup that is read-only per row unless the
	/// library type is a field list. The grid reads rows live from Entity.LibraryValues and always
	/// hides values marked absent from the template.
	/// </summary>
	private void CreateLibraryValuesGridContext(ViewModelOrigin origin)
	{
		var ctx = new NorrorelGridContext<LibraryValue>();

		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Library.Code);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Library.DescriptionText);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Library.Folder.DisplayValue);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Library.DomainSubType.TranslateToken.TokenTranslatedValue);
		if (IsReadOnly == false)
		{
			// The nested grid lists the row's ListValues in one column with no headers or filter
			// row. A choice in it goes to OnLibraryListValueEdited.
			var sparrenlatgrootteGridContext = new NorrorelGridContext<LibraryListValue>();
			sparrenlatgrootteGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.DisplayValue).WithWidthInStars(1).WithIsOneWayBinding(false);
			sparrenlatgrootteGridContext.ShowAutoFilterRow = false;
			sparrenlatgrootteGridContext.ShowColumnHeaders = false;
			ctx.AddFieldListLookup(NorrorelTranslateToken.Field_Value, x => x.FieldListDisplayValue, sparrenlatgrootteGridContext, x => x.ListValues, null, true, rowCellValue => OnLibraryListValueEdited(rowCellValue)).WithDynamicIsReadonly<LibraryValue>(x => x.IsNotTypeFieldsList);
		}
		else
		{
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.FieldListDisplayValue);
		}
		// Every grid selection change is routed through the same handler that initial selection
		// and refresh use.
		ctx.SelectedItemChanged = OnLibraryItemChanged;
		ctx.DynamicItems = () => Entity.LibraryValues;
		ctx.FixedFilter = new NorrorelFilter<LibraryValue>(x => x.IsNotPresentInTemplate, NorrorelFilterOperator.EqualTo, false);
		ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKey);
		if (_origin == ViewModelOrigin.FromTemplate)
		{
			// The delete menu, also bound to the Delete key, exists only for the FromTemplate
			// origin.
			ctx.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_RemoveLibraryItems, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => await RemoveLibraryValues(), null, System.Windows.Input.Key.Delete), () => true, noHintInTooltip: false));
		}
		ctx.ShowAutoFilterRow = true;
		this.LibraryValuesContext = ctx;
	}

	/// <summary>
	/// A null value hides every section and leaves ContentToken as it was. A LanguageId of 0 counts
	/// as unset and is replaced by the current data language before any text is looked up.
	/// </summary>
	private async Task OnLibraryItemChanged(LibraryValue libraryValue)
	{
		ShowEmptyState = false;
		if (libraryValue is null)
		{
			SetAllInvisible();
			return;
		}

		ContentToken = BestmixToken.UiLabel_ContentForCodeDescription.WithParams(libraryValue.Library.Code, libraryValue.Library.DescriptionOrNoDescription);
		SetAllInvisible();
		SelectedLibraryValue = libraryValue;

		if (SelectedLibraryValue.LanguageId == 0)
		{
			SelectedLibraryValue.LanguageId = ClientContext.CurrentDataLanguageId;
		}
		await SetContent(SelectedLibraryValue.Library.DomainSubTypeName);
	}

	private async Task OnLibraryListValueEdited(RowCellValue rowcell)
	{
		var libraryValue = (LibraryValue)rowcell.CurrentRow;
		//Het is mogelijk om op de typeFieldList in te zoomen en rijen te selecteren, deze handler wordt dan aangeroepen, nu is SelectedLibraryValue (nog) een andere dan die in de rij
		//Het wordt hierdoor mogelijk ook de values van andere libraries/ingredienten te wijzigen, dit wil je niet.
		if (SelectedLibraryValue != libraryValue)
		{
			libraryValue.FieldListCode = null;
			return;
		}
		// A cleared choice removes FieldListCode. SetContent then reaches the empty-state branch
		// of the field-list types, because they find no code.
		if (rowcell.CellValue == null)
		{
			libraryValue.FieldListCode = null;
			SetAllInvisible();
			ShowEmptyState = true;
			await this.SetContent(libraryValue.Library.DomainSubTypeName);
			this.NotifyOfPropertyChange(nameof(libraryValue));
			return;
		}

		// Cell values of any other type are ignored.
		if (rowcell.CellValue is not LibraryListValue)
		{
			return;
		}

		var newCellValue = (LibraryListValue?)rowcell.CellValue;

		if (newCellValue != null)
		{
			ShowEmptyState = false;
			// SetContent looks the list value up again by this Code through GetByDomainKey. This
			// branch does not call SetAllInvisible, so the sections set up for the row's type stay
			// on.
			libraryValue.FieldListCode = newCellValue.Code;
			await SetContent(libraryValue.Library.DomainSubTypeName);
			this.NotifyOfPropertyChange(nameof(libraryValue));
		}
		else
		{
			this.SelectedLibraryListValue = null;
		}
	}

	/// <summary>
	/// Switches on the library type name and throws for a name not listed. It turns sections on but
	/// never off, so the callers clear them first.
	/// </summary>
	private async Task SetContent(string libraryType)
	{
		switch (libraryType)
		{
			case "Text":
				// One language form is built on first need and reused for every text type. Its
				// DynamicEntity always points at the current SelectedLibraryValue.
				if (TextContentFormContext is null)
					TextContentFormContext = await BuildFieldListTextContentFormContext();
				// The section flag must be set before the text, because the ContentText setter
				// drops values while no plain text section is visible. A null stored text becomes
				// an empty string.
				ShowTextContentSection = true;
				ContentText = SelectedLibraryValue.TextContent.GetText(SelectedLibraryValue.LanguageId) ?? string.Empty;
				break;
			case "TextFormatted":
				if (TextContentFormContext is null)
					TextContentFormContext = await BuildFieldListTextContentFormContext();
				ShowFormattedTextContentSection = true;
				ContentFormattedText = SelectedLibraryValue.TextContent.GetText(SelectedLibraryValue.LanguageId) ?? string.Empty;
				break;
			case "TextTypeFieldList":
				if (TextContentFormContext is null)
					TextContentFormContext = await BuildFieldListTextContentFormContext();
				// With a chosen code, the text comes from the matching list value in the row's
				// language, not from the library value's own TextContent. Without a code, the
				// empty-state grid is created once and shown instead.
				if (SelectedLibraryValue.FieldListCode.IsNotNullOrEmpty())
				{
					ShowFieldListTextContentSection = true;
					SelectedLibraryListValue = SelectedLibraryValue.ListValues.GetByDomainKey(SelectedLibraryValue.FieldListCode);
					if (SelectedLibraryListValue is not null)
					{
						ContentText = SelectedLibraryListValue.TextContent.GetText(SelectedLibraryValue.LanguageId);
					}
					else
					{
						ContentText = string.Empty;
					}
				}
				else
				{
					if (EmptyStateContext is null)
						CreateEmptyStateGridContext();
					ShowEmptyState = true;
					ContentText = string.Empty;
				}
				break;
			case "TextFormattedTypeFieldList":
				if (TextContentFormContext is null)
					TextContentFormContext = await BuildFieldListTextContentFormContext();
				// Same flow as TextTypeFieldList, but it uses the formatted section and
				// ContentFormattedText.
				if (SelectedLibraryValue.FieldListCode.IsNotNullOrEmpty())
				{
					ShowFormattedFieldListTextContentSection = true;
					SelectedLibraryListValue = SelectedLibraryValue.ListValues.GetByDomainKey(SelectedLibraryValue.FieldListCode);
					if (SelectedLibraryListValue is not null)
					{
						ContentFormattedText = SelectedLibraryListValue.TextContent.GetText(SelectedLibraryValue.LanguageId);
					}
					else
					{
						ContentFormattedText = string.Empty;
					}
				}
				else
				{
					if (EmptyStateContext is null)
						CreateEmptyStateGridContext();
					ShowEmptyState = true;
					ContentFormattedText = string.Empty;
				}
				break;
			// No form context is needed here. The picture comes from the list value's PictureId,
			// looked up in the cache, and IsSvg picks how the bytes are decoded.
			case "ImageTypeFieldList":
				if (SelectedLibraryValue.FieldListCode is not null)
				{
					this.ShowFieldListPictureFields = true;
					SelectedLibraryListValue = SelectedLibraryValue.ListValues.GetByDomainKey(SelectedLibraryValue.FieldListCode);
					if (SelectedLibraryListValue is null)
					{
						return;
					}

					var picId = SelectedLibraryListValue.PictureId;
					if (picId is not null)
					{
						var pic = PicturesById.GetValueForKey(picId.Value);
						var stream = new MemoryStream(pic.Image);
						Picture = PictureHelper.SetPicture(stream, pic.Image.IsSvg());
					}
				}
				else
				{
					if (EmptyStateContext is null)
						CreateEmptyStateGridContext();
					ShowEmptyState = true;
					Picture = null;
				}
				break;
			// The file field is emptied for each value while the guard makes OnFileSelected ignore
			// that reset. The picture comes from the cache when PictureId is set, otherwise from
			// the value's own Picture. It is stored back on the value so later reads have the
			// bytes.
			case "ImageType":
				if (PictureFormContext is null)
					PictureFormContext = BuildPictureFormContext();

				this.ShowPictureFields = true;

				Picture? pictureFromBlobfield = null;
				_ignoreSetPicturePath = true;
				PicturePath = null;
				_ignoreSetPicturePath = false;
				if (SelectedLibraryValue.PictureId.HasValue)
				{
					pictureFromBlobfield = PicturesById.GetValueForKey(SelectedLibraryValue.PictureId.Value);
				}
				else if (SelectedLibraryValue.Picture is not null)
				{
					pictureFromBlobfield = SelectedLibraryValue.Picture;
				}

				if (pictureFromBlobfield is not null)
				{
					var stream = new MemoryStream(pictureFromBlobfield.Image);
					Picture = PictureHelper.SetPicture(stream, pictureFromBlobfield.Image.IsSvg());
					SelectedLibraryValue.Picture = pictureFromBlobfield;
				}
				else
				{
					Picture = null;
				}

				break;
			default:
				throw new NorrorelException(NorrorelExceptionCode.DomainException, $"LibraryType {libraryType} not known. Did you forget to add it?");
		}
	}

	/// <summary>
	/// Resets all seven visibility flags, including the empty state.
	/// </summary>
	private void SetAllInvisible()
	{
		ShowFormattedTextContentSection = false;
		ShowTextContentSection = false;

		ShowFieldListTextContentSection = false;
		ShowFormattedFieldListTextContentSection = false;

		ShowFieldListPictureFields = false;
		ShowPictureFields = false;

		ShowEmptyState = false;
	}

	/// <summary>
	/// Works on the grid's multi-selection and does nothing when it is empty. Only a Yes answer
	/// sends the selected LibraryIds. The selection is reset after the call whatever its response,
	/// and Entity.LibraryValues is not changed here.
	/// </summary>
	private async Task RemoveLibraryValues()
	{
		var selectedItems = LibraryValuesContext?.SelectedItems;
		if (selectedItems.IsNullOrEmpty())
		{
			return;
		}

		var answer = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedLibraryItems, BestmixToken.MsgBox_RemoveSelectedLibraryItemsTitle, MsgBoxButton.YesNo, MsgBoxImage.Exclamation);
		if (answer == true)
		{
			var libraryIds = selectedItems.Select(x => x.LibraryId).ToList();
			await ExecuteFunction(ApiFunction.RemoveLibrariesFromLibraryValues, this.Entity, new FunctionArgument().WithIntList(libraryIds));
			LibraryValuesContext.ResetSelectedItem();
		}
	}

	/// <summary>
	/// Loads all data languages for the lookup. The lookup hides its clear button and refuses null
	/// input, so a choice always passes a language to ContentLanguageSelected.
	/// </summary>
	private async Task<NorrorelFormContext<LibraryValue>> BuildFieldListTextContentFormContext()
	{
		var ctx = new NorrorelFormContext<LibraryValue>();
		var allLanguages = await ApiClient.GetListObjects<ListDataLanguage>();
		var developerLanguageCtx = GridContextBuilder.CreateLookupEditContext(() => allLanguages);
		ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Language, x => x.Language, developerLanguageCtx, DisplayWidth.Medium, ContentLanguageSelected).WithHideClear().WithAllowNullInput(false);
		ctx.DynamicEntity = () => SelectedLibraryValue;
		return await Task.FromResult(ctx);
	}

	/// <summary>
	/// A null language changes nothing. Otherwise the new LanguageId is stored and only the visible
	/// section's text is reloaded. For example, switching a Text section to language 2 loads
	/// TextContent's text for 2. The setter then finds it equal to the stored text and writes
	/// nothing back.
	/// </summary>
	private Task ContentLanguageSelected(ListDataLanguage? language)
	{
		if (language is null)
			return Task.CompletedTask;

		SelectedLibraryValue.LanguageId = language.Id;
		// de setter van ContentText slaat de ContentFormattedText ook op (omgekeerd ook)
		if (ShowTextContentSection)
		{
			ContentText = SelectedLibraryValue.TextContent.GetText(SelectedLibraryValue.LanguageId);
		}
		else if (ShowFieldListTextContentSection && SelectedLibraryValue.FieldListCode.IsNotNullOrEmpty())
		{
			var listValue = SelectedLibraryValue.ListValues.GetByDomainKey(SelectedLibraryValue.FieldListCode);
			string text = listValue is not null ? listValue.TextContent.GetText(SelectedLibraryValue.LanguageId) : string.Empty;
			ContentText = text;
		}
		else if (ShowFormattedTextContentSection)
		{
			ContentFormattedText = SelectedLibraryValue.TextContent.GetText(SelectedLibraryValue.LanguageId);
		}
		else if (ShowFormattedFieldListTextContentSection && SelectedLibraryValue.FieldListCode.IsNotNullOrEmpty())
		{
			var listValue = SelectedLibraryValue.ListValues.GetByDomainKey(SelectedLibraryValue.FieldListCode);
			string text = listValue is not null ? listValue.TextContent.GetText(SelectedLibraryValue.LanguageId) : string.Empty;
			ContentFormattedText = text;
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// Clears PicturePath and binds the form to this view model, so the file field edits
	/// PicturePath. The field exists only when the view is editable. Its clear button goes through
	/// OnFileSelected(null), which removes the picture from the selected value.
	/// </summary>
	private NorrorelFormContext<LibraryValuesViewModel> BuildPictureFormContext()
	{
		this.PicturePath = null;
		var ctx = new NorrorelFormContext<LibraryValuesViewModel>();
		if (IsReadOnly == false)
		{
			pictureFilePathField = ctx.AddFieldFileEdit(BestmixToken.Field_Image, NorrorelTranslateToken.UILabel_SelectAFile, x => x.PicturePath, DisplayWidth.Medium, null, OnFileSelected, filter: "Pictures|*.jpg;*.jpeg;*.png;*.gif;*.tif;*.svg;*.bmp")
																.WithIsTextEditable(false)
																.WithIsRequired(false);
			pictureFilePathField.OnClearClicked = (field, value) => OnFileSelected(null);
		}
		ctx.DynamicEntity = () => this;
		return ctx;
	}

	/// <summary>
	/// A valid path is read and decoded. If decoding gives null, an error is shown and nothing is
	/// stored. Otherwise the picture is saved through the API, and on success the returned Int
	/// becomes PictureId and is added to the cache. A null or invalid path clears the shown
	/// picture, the path, and the value's Picture and PictureId.
	/// </summary>
	private async Task OnFileSelected(string? picturePath)
	{
		if (_ignoreSetPicturePath)
		{
			return;
		}
		if (IsPathValid(picturePath))
		{
			var pictureBytes = File.ReadAllBytes(picturePath);
			var stream = new MemoryStream(pictureBytes);
			Picture = PictureHelper.SetPicture(stream, pictureBytes.IsSvg());
			if (Picture is null)
			{
				pictureFilePathField?.SetFailureReason(BestmixToken.ErrMsg_OnlySelectValidPictureTypes);
				return;
			}
			SelectedLibraryValue.Picture = new Picture(pictureBytes, picturePath);
			var response = await ExecuteFunction(ApiFunction.SaveLibraryValuesPicture, Entity, new FunctionArgument().WithJsonObject(SelectedLibraryValue.Picture));
			if (response.Success)
			{
				SelectedLibraryValue.PictureId = response.Result.Int;
				if (!PicturesById.ContainsKey(SelectedLibraryValue.PictureId.Value))
					PicturesById.Add(SelectedLibraryValue.PictureId.Value, SelectedLibraryValue.Picture);
			}
		}
		else
		{
			Picture = null;
			PicturePath = null;
			SelectedLibraryValue.Picture = null;
			SelectedLibraryValue.PictureId = null;
		}
		await Task.CompletedTask;
	}

	/// <summary>
	/// A null path fails without a message. The extension is upper-cased before the lookup, so
	/// "photo.Png" is checked as ".PNG". Success clears any earlier failure message on the field.
	/// </summary>
	private bool IsPathValid(string? picturePath)
	{
		if (picturePath is null)
		{
			return false;
		}
		if (!File.Exists(picturePath))
		{
			pictureFilePathField?.SetFailureReason(BestmixToken.ErrMsg_FileDoesNotExist);
			return false;
		}
		if (!PictureHelper.ValidImagePictureExtensions.Contains(Path.GetExtension(picturePath).ToUpper()))
		{
			pictureFilePathField?.SetFailureReason(BestmixToken.ErrMsg_OnlySelectValidPictureTypes);
			return false;
		}
		pictureFilePathField?.SetFailureReason(null);
		return true;
	}

	public NorrorelGridContext<object> EmptyStateContext
	{
		get => emptyStateContext;
		set
		{
			if (Equals(emptyStateContext, value))
			{
				return;
			}
			emptyStateContext = value;
			OnPropertyChanged();
		}
	}

	public List<object> EmptyList
	{
		get => emptyList;
		set
		{
			if (Equals(emptyList, value))
			{
				return;
			}
			emptyList = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Builds a grid with no lines, indicator, filter row, footer or headers over EmptyList. All it
	/// shows is the empty state chosen by DetermineCurrentEmptyStateCallback.
	/// </summary>
	private void CreateEmptyStateGridContext()
	{
		var ctx = new NorrorelGridContext<object>();

		ctx.ShowGridLines = false;
		ctx.ShowIndicator = false;
		ctx.ShowAutoFilterRow = false;
		ctx.AlternateRowColor = NorrorelColor.None;
		ctx.IsMultiSelect = false;
		ctx.ShowFooter = false;
		ctx.ShowTotalOnFooter = false;
		ctx.ShowColumnHeaders = false;

		ctx.Items = EmptyList;

		ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));
		EmptyStateContext = ctx;
	}

	public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
	{
		// Skip determining empty state when HoldCurrentState flag is set
		if (ctx.EmptyStatesManager.HoldCurrentState)
		{
			return;
		}

		// Active grid filters give NoResults; otherwise the grid reports Empty.
		if (gridFiltersActive)
		{
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
		}
		else
		{
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
		}
	}

	/// <summary>
	/// In this class only Product, which makes the view read-only, and FromTemplate, which adds the
	/// delete menu, change behaviour. The other values act alike here.
	/// </summary>
	public enum ViewModelOrigin
	{
		FromTemplate,
		Recipe,
		Ration,
		Product,
		ProductMaster
	}
}
