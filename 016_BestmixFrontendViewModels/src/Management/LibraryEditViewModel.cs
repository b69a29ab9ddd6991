/*
 * Edits a library entity whose sub-type name selects one of three editing modes: a single
 * multi-language text (plain or formatted), a single picture, or a field list of coded values that
 * each carry their own text or picture. OnAfterEntityOpened picks the mode, sets the visibility
 * flags and builds the matching form contexts. After that, the text properties and the file
 * callbacks write the user's input into the entity or into the selected list value. Field lists
 * are edited on a cloned collection, ListValuesCopyForEdit, and the rows that pass ValidateRow are
 * copied back into Entity.ListValues after each cell edit, selection change, add or remove, and
 * again before saving. OnBeforeEntitySave normalises empty languages and pre tags, then checks
 * embedded parameters, pictures and code uniqueness before handing over to the base save.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Management.Common;

namespace Bestmix.Frontend.ViewModels.Management
{
	/// <summary>
	/// Many members dereference Entity without a null check, so they assume an entity has been
	/// opened before they run.
	/// </summary>
	public class LibraryEditViewModel : EditViewModelBase<Library>
	{
		private NorrorelFormContext<Library>? _textFormContext;
		/// <summary>
		/// Set only when a save is attempted on an ImageTypeFieldList library. From then on,
		/// switching list rows re-runs picture validation so each row shows its missing-picture
		/// message. OnAfterEntitySaved clears it again.
		/// </summary>
		private bool _hasClickedSave;
		private NorrorelFormContext<Library>? _textContentFormContext;
		/// <summary>
		/// Visibility flags set by OnAfterEntityOpened and, for field lists, again by
		/// CreateFieldListContent. The text setters also read them to decide whether typed text is
		/// kept and where it is stored.
		/// </summary>
		private bool _showRegularTextContent;
		private bool _showFormattedTextContent;
		private bool _showFieldListRegularTextContent;
		private bool _showFieldListFormattedTextContent;
		/// <summary>
		/// False while no saved row is selected, for example on the grid's new-item row. This
		/// disables the language lookup and the file picker of the field-list value section.
		/// </summary>
		private bool _fieldListValueSectionIsEnabled;
		private bool _showFieldListPictureContent;
		private EmbeddedParametersViewModel? _embeddedParametersViewModel;
		private IControlUserSetting? _embeddedParametersGridUserSettings;
		private EmbeddedParametersViewModel? _fieldListEmbeddedParametersViewModel;
		private IControlUserSetting? _fieldListEmbeddedParametersGridUserSettings;
		/// <summary>
		/// Editor buffers. ContentText serves both the single regular text and the plain field-list
		/// text, while formatted text has separate buffers for the entity and for list values.
		/// </summary>
		private string? _contentText;
		private string? _contentFormattedText;
		private string? _contentFormattedTextFieldList;
		private LibraryListValue? _selectedListValue;
		/// <summary>
		/// Label of the selected list value, built as "Code - Description", or empty when there is
		/// no code.
		/// </summary>
		private NorrorelTranslateToken _previewSettingsToken;
		private NorrorelFormContext<LibraryListValue>? _fieldListTextContentFormContext;
		private NorrorelFormContext<LibraryEditViewModel>? _fieldListPictureFormContext;
		/// <summary>
		/// Working clone of Entity.ListValues that the grid edits directly. Entity.ListValues is
		/// rebuilt from it by CopyValidListValuesToEntity.
		/// </summary>
		private LibraryListValueCollection? _listValuesCopyForEdit;
		private NorrorelGridContext<LibraryListValue>? _listValuesGridContext;
		/// <summary>
		/// Raised around programmatic clearing of PicturePath; OnFieldListFileSelected returns at
		/// once while it is true.
		/// </summary>
		private bool _ignoreSetPicturePath;
		private NorrorelFormContext<LibraryEditViewModel>? _pictureFormContext;
		private string _picturePath;
		private bool _showPictureFields;
		/// <summary>
		/// File field of whichever picture form was built last. BuildPictureFormContext and
		/// BuildFieldListPictureFormContext each replace it, and validation writes its failure
		/// reason and IsRequired flag.
		/// </summary>
		private NorrorelFormField<string> _picturePathField;
		/// <summary>
		/// Picture read from a chosen file but not yet placed on the entity. OnBeforeEntitySave
		/// assigns it to Entity.Picture only when ValidatePicturePath passes.
		/// </summary>
		private Picture? _newPicture;
		/// <summary>
		/// Rendered image for display. It is null when there is no picture, or when
		/// PictureHelper.SetPicture returned null for the bytes.
		/// </summary>
		private ImageSource _picture;
		public NorrorelFormContext<Library>? TextFormContext
		{
			get
			{
				return _textFormContext;
			}
			set
			{
				// Setters in this class share one pattern: skip when the value is equal, otherwise
				// store it and raise PropertyChanged for this property and for any property
				// derived from it.
				if (object.Equals(_textFormContext, value))
				{
					return;
				}
				_textFormContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextFormContext)));
			}
		}
		/// <summary>
		/// Loads the saved grid settings of the two embedded-parameter grids during initialisation,
		/// before any entity has been opened.
		/// </summary>
		public override Task OnInitialized()
		{
			EmbeddedParametersGridUserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Library_Edit_EmbeddedParametersGrid);
			FieldListEmbeddedParametersGridUserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Library_Edit_EmbeddedParametersFieldListGrid);
			return base.OnInitialized();
		}
		public bool HasClickedSave
		{
			get
			{
				return _hasClickedSave;
			}
			set
			{
				if (_hasClickedSave == value)
				{
					return;
				}
				_hasClickedSave = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasClickedSave)));
			}
		}
		/// <summary>
		/// Runs after the base has loaded Entity. Each sub-type case sets its Show flags before
		/// building contexts and loading content, because ContentText and the related setters drop
		/// input while no matching flag is true.
		/// </summary>
		public override async Task OnAfterEntityOpened()
		{
			await base.OnAfterEntityOpened();
			// Both embedded-parameter view models wrap the same entity: one backs the single-text
			// editor, the other the field-list editor.
			EmbeddedParametersViewModel = new EmbeddedParametersViewModel(base.Entity);
			FieldListEmbeddedParametersViewModel = new EmbeddedParametersViewModel(base.Entity);
			base.Validator = new Bestmix.Business.Validators.LibraryValidator(this);
			// The pictogram, EuhStatement, HStatement, PStatement and SignalWord cases pass
			// showExessFields true, which adds the code-text and identifier fields.
			switch (base.Entity?.DomainSubTypeName)
			{
				case "Pictogram":
				{
					ShowPictureFields = true;
					TextFormContext = BuildFormContext(showExessFields: true);
					await PictureSectionInit();
					break;
				}
				case "EuhStatement":
				{
					ShowRegularTextContent = true;
					TextFormContext = BuildFormContext(showExessFields: true);
					await ContentSectionInit();
					break;
				}
				case "HStatement":
				{
					ShowRegularTextContent = true;
					TextFormContext = BuildFormContext(showExessFields: true);
					await ContentSectionInit();
					break;
				}
				case "PStatement":
				{
					ShowRegularTextContent = true;
					TextFormContext = BuildFormContext(showExessFields: true);
					await ContentSectionInit();
					break;
				}
				case "SignalWord":
				{
					ShowRegularTextContent = true;
					TextFormContext = BuildFormContext(showExessFields: true);
					await ContentSectionInit();
					break;
				}
				case "Text":
				{
					ShowRegularTextContent = true;
					TextFormContext = BuildFormContext(showExessFields: false);
					await ContentSectionInit();
					break;
				}
				case "TextFormatted":
				{
					ShowFormattedTextContent = true;
					TextFormContext = BuildFormContext(showExessFields: false);
					await ContentSectionInit();
					break;
				}
				case "ImageType":
				{
					ShowPictureFields = true;
					TextFormContext = BuildFormContext(showExessFields: false);
					await PictureSectionInit();
					break;
				}
				case "TextTypeFieldList":
				{
					ShowPictureFields = false;
					ShowFieldListRegularTextContent = true;
					TextFormContext = BuildFormContext(showExessFields: false);
					await FieldListInit();
					break;
				}
				case "TextFormattedTypeFieldList":
				{
					ShowPictureFields = false;
					ShowFieldListFormattedTextContent = true;
					TextFormContext = BuildFormContext(showExessFields: false);
					await FieldListInit();
					break;
				}
				case "ImageTypeFieldList":
				{
					ShowPictureFields = false;
					ShowFieldListPictureContent = true;
					TextFormContext = BuildFormContext(showExessFields: false);
					await FieldListInit();
					break;
				}
				case "Compendium":
				{
					ShowRegularTextContent = true;
					// Compendium is the only case that passes showCompendiumType, which adds the
					// compendium type lookup.
					TextFormContext = BuildFormContext(showExessFields: false, true);
					await ContentSectionInit();
					break;
				}
				// Any unlisted name throws. ReportLabelMultiLingual returns without setting any
				// flag or content, so TextFormContext stays null.
				default:
					throw new ApplicationException("Not yet supported LibraryType '" + base.Entity.DomainSubTypeName + "'");
				case "ReportLabelMultiLingual":
					break;
			}
		}
		/// <summary>
		/// True for TextFormatted and TextFormattedTypeFieldList, and false when Entity is null. It
		/// controls the preview button and the remove-line-spacing checkbox.
		/// </summary>
		public bool HasFormattedTextContent
		{
			get
			{
				if (!(base.Entity?.LibraryType.Name == BestmixLibraryType.TextFormattedTypeFieldList.Name))
				{
					return base.Entity?.LibraryType.Name == BestmixLibraryType.TextFormatted.Name;
				}
				return true;
			}
		}
		/// <summary>
		/// Adds a preview button to group 100. The button is enabled for users with read access and
		/// visible only while HasFormattedTextContent is true.
		/// </summary>
		public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
		{
			await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
			buttonGroupsCollection.AddToSpecificGroup(100, new NorrorelMenuItem[1]
			{
				new NorrorelMenuButton(BestmixToken.Button_GeneratePreview, NorrorelImage.PrintPreview, ((ViewModelBase)this).CommandBuilder.CreateAsync(Preview, null, Key.None, ModifierKeys.None, useFocusCleanerDuringCommand: true), () => HasAccessRead).WithDynamicIsVisible(() => HasFormattedTextContent)
			});
		}
		/// <summary>
		/// Opens the preview window for the entity and passes the selected list value's code, or
		/// null when no row is selected.
		/// </summary>
		private Task Preview()
		{
			return base.DialogProvider.ShowWindow((INorrorelViewModel)new LibraryPreviewViewModel(base.Entity, SelectedListValue?.Code));
		}
		/// <summary>
		/// Returning false cancels the save. The order matters: list values are synced first, so
		/// the embedded-parameter check sees the current rows in Entity.ListValues, and empty
		/// languages are blanked and pre tags added before that check runs.
		/// </summary>
		public override async Task<bool> OnBeforeEntitySave()
		{
			if (base.Entity?.IsFieldList ?? false)
			{
				await CopyValidListValuesToEntity();
			}
			CleanupEmptyLanguages();
			SurroundWithPreTagsIfNecessary();
			if (!ValidateEmbeddedParametersBeforeSave())
			{
				return false;
			}
			// For Pictogram and ImageType, a staged _newPicture replaces Entity.Picture only when
			// validation passes. Otherwise Entity.Picture keeps its value, the file field shows
			// the reason, and the method carries on.
			if (base.Entity?.DomainSubTypeName == BestmixLibraryType.Pictogram.Name || base.Entity?.DomainSubTypeName == BestmixLibraryType.ImageType.Name)
			{
				if (ValidatePicturePath())
				{
					base.Entity.Picture = ((_newPicture != null) ? _newPicture : base.Entity.Picture);
				}
			}
			else if (base.Entity?.DomainSubTypeName == BestmixLibraryType.ImageTypeFieldList.Name)
			{
				// For image field lists this marks the field when the selected row has no picture.
				// Setting HasClickedSave makes later row switches validate as well.
				ValidatePicturePath();
				HasClickedSave = true;
			}
			if (base.Entity?.IsFieldList ?? false)
			{
				await CopyValidListValuesToEntity();
				// Duplicates are searched in ListValuesCopyForEdit rather than in
				// Entity.ListValues, because rows with duplicated codes fail ValidateRow and are
				// never copied to the entity.
				foreach (LibraryListValue item in (Collection<LibraryListValue>)ListValuesCopyForEdit)
				{
					// Codes are compared with the invariant culture, ignoring case, so "a1" and
					// "A1" count as duplicates. The first duplicate found aborts with a message
					// box.
					if (ListValuesCopyForEdit.Count((LibraryListValue lv) => StringComparer.InvariantCultureIgnoreCase.Equals(lv.Code, item.Code)) > 1)
					{
						((ViewModelBase)this).DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CannotSaveLibraryWithDuplicatedCodes, NorrorelTranslateToken.MsgBox_SaveFailedTitle);
						return false;
					}
				}
			}
			// The base checks run only after every library-specific check has passed.
			return await base.OnBeforeEntitySave();
		}
		/// <summary>
		/// Normalises the text the same way a save would before the base compares, so the
		/// comparison sees the form that would be stored.
		/// </summary>
		public override Task<bool> HasPendingChanges()
		{
			CleanupEmptyLanguages();
			SurroundWithPreTagsIfNecessary();
			return base.HasPendingChanges();
		}
		/// <summary>
		/// Works only for sub-types that BestmixLibraryType.HasTextContent accepts. Any language
		/// whose text HtmlHelper.IsEmptyText judges empty is set to an empty string. Only
		/// Entity.TextContent is touched, not the list values.
		/// </summary>
		private void CleanupEmptyLanguages()
		{
			if (!BestmixLibraryType.HasTextContent(base.Entity.DomainSubTypeName))
			{
				return;
			}
			foreach (LocaleValue item in base.Entity.TextContent)
			{
				if (HtmlHelper.IsEmptyText(item.Text))
				{
					item.Text = "";
				}
			}
		}
		/// <summary>
		/// TextFormatted wraps the entity's own text, and TextFormattedTypeFieldList wraps every
		/// row in Entity.ListValues (not the working copy). Other sub-types are left unchanged.
		/// </summary>
		private void SurroundWithPreTagsIfNecessary()
		{
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.TextFormatted.Name)
			{
				base.Entity.TextContent.SurroundWithPreTags();
			}
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.TextFormattedTypeFieldList.Name)
			{
				base.Entity.ListValues.ForEach(delegate (LibraryListValue x)
				{
					x.TextContent.SurroundWithPreTags();
				});
			}
		}
		/// <summary>
		/// Clears the flag so that row switches validate the picture again only after a new save
		/// attempt.
		/// </summary>
		public override async Task OnAfterEntitySaved()
		{
			HasClickedSave = false;
			await base.OnAfterEntitySaved();
		}
		/// <summary>
		/// The header shows the multi-language description, the sub-type display value as read-only
		/// with one-way binding, and the remove-line-spacing checkbox for formatted types only.
		/// </summary>
		public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Library> formContext)
		{
			formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, (Library x) => x.Description, DisplayWidth._600, null, null, 1);
			formContext.AddFieldText(NorrorelTranslateToken.Field_Type, (Library x) => x.DomainSubType.DisplayValue, DisplayWidth._300).WithIsReadOnly(isreadonly: true).WithIsOneWayBinding(isonewaybinding: true);
            formContext.AddFieldCheckBox(BestmixToken.Field_RemoveLineSpacing, (Library x) => x.RemoveLineSpacing).WithDynamicIsVisible((Expression<Func<bool>>)(() => HasFormattedTextContent));
            await Task.FromResult(result: true);
		}
		/// <summary>
		/// showExessFields adds the CodeText and Identifier fields. showCompendiumType adds a
		/// non-nullable lookup over all BestmixCompendiumType values, whose change handler writes
		/// CompendiumTypeName. DynamicEntity is a lambda, so the form always follows the current
		/// Entity.
		/// </summary>
		private NorrorelFormContext<Library> BuildFormContext(bool showExessFields, bool showCompendiumType = false)
		{
			NorrorelFormContext<Library> norrorelFormContext = new NorrorelFormContext<Library>();
			if (showExessFields)
			{
				norrorelFormContext.AddFieldText(BestmixToken.Field_ExessCodeText, (Library x) => x.CodeText);
				norrorelFormContext.AddFieldText(BestmixToken.Field_ExessIdentifier, (Library x) => x.Identifier);
			}
			if (showCompendiumType)
			{
				norrorelFormContext.AddFieldEnumLookup(BestmixToken.Field_CompendiumType, (Library x) => x.CompendiumTypeName, BestmixCompendiumType.GetAll(), CompendiumTypeChanged, DisplayWidth._300, allowNullInput: false);
			}
			norrorelFormContext.DynamicEntity = () => Entity;
			return norrorelFormContext;
		}
		private Task CompendiumTypeChanged(string compendiumType)
		{
			base.Entity.CompendiumTypeName = compendiumType;
			return Task.CompletedTask;
		}
		public NorrorelFormContext<Library>? TextContentFormContext
		{
			get
			{
				return _textContentFormContext;
			}
			set
			{
				if (object.Equals(_textContentFormContext, value))
				{
					return;
				}
				_textContentFormContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextContentFormContext)));
			}
		}
		public bool ShowRegularTextContent
		{
			get
			{
				return _showRegularTextContent;
			}
			set
			{
				if (_showRegularTextContent != value)
				{
					_showRegularTextContent = value;
					// ShowTextContent is derived from this flag, so it is raised too.
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowTextContent)));
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowRegularTextContent)));
				}
			}
		}
		public bool ShowFormattedTextContent
		{
			get
			{
				return _showFormattedTextContent;
			}
			set
			{
				if (_showFormattedTextContent != value)
				{
					_showFormattedTextContent = value;
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowTextContent)));
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowFormattedTextContent)));
				}
			}
		}
		/// <summary>
		/// True when either single-entity text editor, regular or formatted, is shown.
		/// </summary>
		public bool ShowTextContent
		{
			get
			{
				if (!ShowRegularTextContent)
				{
					return ShowFormattedTextContent;
				}
				return true;
			}
		}
		public bool ShowFieldListRegularTextContent
		{
			get
			{
				return _showFieldListRegularTextContent;
			}
			set
			{
				if (_showFieldListRegularTextContent != value)
				{
					_showFieldListRegularTextContent = value;
					// Raises both derived properties, ShowFieldListTextContent and
					// ShowFieldListContent, because they combine this flag with the other
					// field-list flags.
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowFieldListTextContent)));
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowFieldListContent)));
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowFieldListRegularTextContent)));
				}
			}
		}
		public bool ShowFieldListFormattedTextContent
		{
			get
			{
				return _showFieldListFormattedTextContent;
			}
			set
			{
				if (_showFieldListFormattedTextContent != value)
				{
					_showFieldListFormattedTextContent = value;
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowFieldListTextContent)));
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowFieldListContent)));
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowFieldListFormattedTextContent)));
				}
			}
		}
		/// <summary>
		/// True for either field-list text mode.
		/// </summary>
		public bool ShowFieldListTextContent
		{
			get
			{
				if (!ShowFieldListRegularTextContent)
				{
					return ShowFieldListFormattedTextContent;
				}
				return true;
			}
		}
		public bool FieldListValueSectionIsEnabled
		{
			get
			{
				return _fieldListValueSectionIsEnabled;
			}
			set
			{
				if (_fieldListValueSectionIsEnabled != value)
				{
					_fieldListValueSectionIsEnabled = value;
					// FieldListValueSectionIsReadOnly is the negation of this flag, so it is
					// raised alongside.
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FieldListValueSectionIsReadOnly)));
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FieldListValueSectionIsEnabled)));
				}
			}
		}
		/// <summary>
		/// Negated form of FieldListValueSectionIsEnabled, for bindings that need a read-only flag.
		/// </summary>
		public bool FieldListValueSectionIsReadOnly => !FieldListValueSectionIsEnabled;
		public bool ShowFieldListPictureContent
		{
			get
			{
				return _showFieldListPictureContent;
			}
			set
			{
				if (_showFieldListPictureContent != value)
				{
					_showFieldListPictureContent = value;
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowFieldListContent)));
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowFieldListPictureContent)));
				}
			}
		}
		/// <summary>
		/// True once any of the three field-list content flags is set.
		/// </summary>
		public bool ShowFieldListContent
		{
			get
			{
				if (!ShowFieldListTextContent)
				{
					return ShowFieldListPictureContent;
				}
				return true;
			}
		}
		public EmbeddedParametersViewModel? EmbeddedParametersViewModel
		{
			get
			{
				return _embeddedParametersViewModel;
			}
			set
			{
				if (object.Equals(_embeddedParametersViewModel, value))
				{
					return;
				}
				_embeddedParametersViewModel = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(EmbeddedParametersViewModel)));
			}
		}
		public IControlUserSetting? EmbeddedParametersGridUserSettings
		{
			get
			{
				return _embeddedParametersGridUserSettings;
			}
			set
			{
				if (object.Equals(_embeddedParametersGridUserSettings, value))
				{
					return;
				}
				_embeddedParametersGridUserSettings = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(EmbeddedParametersGridUserSettings)));
			}
		}
		public EmbeddedParametersViewModel? FieldListEmbeddedParametersViewModel
		{
			get
			{
				return _fieldListEmbeddedParametersViewModel;
			}
			set
			{
				if (object.Equals(_fieldListEmbeddedParametersViewModel, value))
				{
					return;
				}
				_fieldListEmbeddedParametersViewModel = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FieldListEmbeddedParametersViewModel)));
			}
		}
		public IControlUserSetting? FieldListEmbeddedParametersGridUserSettings
		{
			get
			{
				return _fieldListEmbeddedParametersGridUserSettings;
			}
			set
			{
				if (object.Equals(_fieldListEmbeddedParametersGridUserSettings, value))
				{
					return;
				}
				_fieldListEmbeddedParametersGridUserSettings = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FieldListEmbeddedParametersGridUserSettings)));
			}
		}
		/// <summary>
		/// Shared by the single regular text editor and the plain field-list editor.
		/// </summary>
		public string? ContentText
		{
			get
			{
				return _contentText;
			}
			set
			{
				// Input is ignored unless one of those two editors is shown, so text cannot reach
				// the entity while another mode is active.
				if (string.Equals(_contentText, value, StringComparison.Ordinal) || (!ShowRegularTextContent && !ShowFieldListRegularTextContent))
				{
					return;
				}
				_contentText = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContentText)));
				// In single-text mode the value is written to Entity.TextContent in the entity's
				// current LanguageId, only when it differs from the stored text, and without
				// copying to other languages.
				if (base.Entity != null && value != base.Entity.TextContent.GetText(base.Entity.LanguageId) && ShowRegularTextContent)
				{
					base.Entity.TextContent.SetText(base.Entity.LanguageId, value, forceCopyToOthers: false);
				}
				// In field-list mode the value is written to the selected row in the row's own
				// language. A LanguageId of 0 is treated as not yet set, and the write is skipped.
				if (ShowFieldListRegularTextContent && SelectedListValue != null && SelectedListValue.LanguageId != 0)
				{
					SelectedListValue.TextContent.SetText(SelectedListValue.LanguageId, value, forceCopyToOthers: false);
				}
			}
		}
		/// <summary>
		/// The guard also admits field-list formatted mode, but only ShowFormattedTextContent leads
		/// to a write into Entity.TextContent.
		/// </summary>
		public string? ContentFormattedText
		{
			get
			{
				return _contentFormattedText;
			}
			set
			{
				if (string.Equals(_contentFormattedText, value, StringComparison.Ordinal) || (!ShowFormattedTextContent && !ShowFieldListFormattedTextContent))
				{
					return;
				}
				_contentFormattedText = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContentFormattedText)));
				if (base.Entity != null && value != base.Entity.TextContent.GetText(base.Entity.LanguageId) && ShowFormattedTextContent)
				{
					base.Entity.TextContent.SetText(base.Entity.LanguageId, value, forceCopyToOthers: false);
				}
			}
		}
		/// <summary>
		/// Formatted text of the selected list value. The guard matches ContentFormattedText's, so
		/// the buffer updates in either formatted mode.
		/// </summary>
		public string? ContentFormattedTextFieldList
		{
			get
			{
				return _contentFormattedTextFieldList;
			}
			set
			{
				if (string.Equals(_contentFormattedTextFieldList, value, StringComparison.Ordinal) || (!ShowFormattedTextContent && !ShowFieldListFormattedTextContent))
				{
					return;
				}
				_contentFormattedTextFieldList = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContentFormattedTextFieldList)));
				// This compares against the selected item's own text in its language.
				// When the two are equal, the item is not updated.
				if (base.Entity != null && ShowFieldListFormattedTextContent && SelectedListValue != null && SelectedListValue.LanguageId != 0 && value != SelectedListValue.TextContent.GetText(SelectedListValue.LanguageId))
				{
					SelectedListValue.TextContent.SetText(SelectedListValue.LanguageId, value, forceCopyToOthers: false);
				}
			}
		}
		/// <summary>
		/// Starts editing in the client's current data language and builds the language lookup
		/// form. It then passes Entity.Language to ContentLanguageSelected, the lookup's own change
		/// handler; if Entity.Language is null the handler does nothing and the editor stays empty.
		/// </summary>
		private async Task ContentSectionInit()
		{
			base.Entity.LanguageId = ((INorrorelContext)((ViewModelBase)this).ClientContext).CurrentDataLanguageId;
			TextContentFormContext = await BuildTextContentFormContext();
			await ContentLanguageSelected(base.Entity.Language);
		}
		/// <summary>
		/// All data languages are fetched from the API once, and the lookup grid reads the captured
		/// list. The field cannot be cleared or set to null.
		/// </summary>
		private async Task<NorrorelFormContext<Library>> BuildTextContentFormContext()
		{
			NorrorelFormContext<Library> ctx = new NorrorelFormContext<Library>();
            IList<ListDataLanguage> allLanguages = await ((ViewModelBase)this).ApiClient.GetListObjects<ListDataLanguage>(null);
            NorrorelGridContext<ListDataLanguage> gridContext = ((ViewModelBase)this).GridContextBuilder.CreateLookupEditContext(() => allLanguages);
			ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Language, (Library x) => x.Language, gridContext, DisplayWidth._300, ContentLanguageSelected).WithHideClear(hideClear: true).WithAllowNullInput(allowNullInput: false);
			ctx.DynamicEntity = () => Entity;
			return await Task.FromResult(ctx);
		}
		/// <summary>
		/// Updates LanguageId, then loads that language's text straight into the backing fields.
		/// Bypassing the setters keeps the load from being written back into the entity. Both
		/// properties are then notified. For formatted text, pre tags are added first, so the
		/// loaded text is already wrapped.
		/// </summary>
		private Task ContentLanguageSelected(ListDataLanguage? language)
		{
			if (language == null)
			{
				return Task.CompletedTask;
			}
			base.Entity.LanguageId = ((ListObject)language).Id;
			if (ShowRegularTextContent)
			{
				_contentText = base.Entity.TextContent.GetText(base.Entity.LanguageId);
			}
			else if (ShowFormattedTextContent)
			{
				SurroundWithPreTagsIfNecessary();
				_contentFormattedText = base.Entity.TextContent.GetText(base.Entity.LanguageId);
			}
			NotifyOfPropertyChange(() => ContentText);
			NotifyOfPropertyChange(() => ContentFormattedText);
			return Task.CompletedTask;
		}
		/// <summary>
		/// Text and TextFormatted check the entity text with enableGaps false. The two text
		/// field-list types check every row of Entity.ListValues with enableGaps true and name the
		/// first failing row's code. Any other sub-type passes. The first failure shows a message
		/// box and returns false.
		/// </summary>
		public bool ValidateEmbeddedParametersBeforeSave()
		{
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.Text.Name || base.Entity.DomainSubTypeName == BestmixLibraryType.TextFormatted.Name)
			{
				if (!EmbeddedParametersViewModel.ValidateEmbeddedParameters(base.Entity.TextContent, enableGaps: false))
				{
					base.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ParameterRestrictionsIncorrectMsg, BestmixToken.MsgBox_ParameterSetupIncorrect);
					return false;
				}
			}
			else if (base.Entity.DomainSubTypeName == BestmixLibraryType.TextTypeFieldList.Name || base.Entity.DomainSubTypeName == BestmixLibraryType.TextFormattedTypeFieldList.Name)
			{
				foreach (LibraryListValue item in (Collection<LibraryListValue>)base.Entity.ListValues)
				{
					if (!FieldListEmbeddedParametersViewModel.ValidateEmbeddedParameters(item.TextContent, enableGaps: true))
					{
						base.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ParameterRestrictionsIncorrectMsg, BestmixToken.MsgBox_ParameterSetupIncorrectInFieldListItem.WithParams(item.Code));
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Clones Entity.ListValues so that grid edits stay off the entity until they are synced.
		/// With rows present, the first cloned row is selected first, because
		/// CreateFieldListContent reads SelectedListValue; the content section is then built and
		/// the grid selection set to the same row. With no rows, the value section stays disabled
		/// until a row is added.
		/// </summary>
		private async Task FieldListInit()
		{
			ListValuesCopyForEdit = NorrorelCloner.Clone(base.Entity.ListValues);
			ListValuesGridContext = CreateListValuesGridContext();
			if (((IEnumerable<LibraryListValue>)base.Entity.ListValues).Any())
			{
				await SelectedLibraryListValueChanged(((IEnumerable<LibraryListValue>)ListValuesCopyForEdit).First());
				await CreateFieldListContent();
				ListValuesGridContext.SelectedItem = ((IEnumerable<LibraryListValue>)ListValuesCopyForEdit).First();
			}
		}
		public LibraryListValue? SelectedListValue
		{
			get
			{
				return _selectedListValue;
			}
			set
			{
				if (object.Equals(_selectedListValue, value))
				{
					return;
				}
				_selectedListValue = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedListValue)));
			}
		}
		public NorrorelTranslateToken PreviewSettingsToken
		{
			get
			{
				return _previewSettingsToken;
			}
			set
			{
				if (object.Equals(_previewSettingsToken, value))
				{
					return;
				}
				_previewSettingsToken = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PreviewSettingsToken)));
			}
		}
		public NorrorelFormContext<LibraryListValue>? FieldListTextContentFormContext
		{
			get
			{
				return _fieldListTextContentFormContext;
			}
			set
			{
				if (object.Equals(_fieldListTextContentFormContext, value))
				{
					return;
				}
				_fieldListTextContentFormContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FieldListTextContentFormContext)));
			}
		}
		public NorrorelFormContext<LibraryEditViewModel>? FieldListPictureFormContext
		{
			get
			{
				return _fieldListPictureFormContext;
			}
			set
			{
				if (object.Equals(_fieldListPictureFormContext, value))
				{
					return;
				}
				_fieldListPictureFormContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FieldListPictureFormContext)));
			}
		}
		/// <summary>
		/// Builds the value editor for the selected row. It sets the mode flag, enables the
		/// section, and either loads the row's text in its own language and builds the language
		/// form, or builds the file form and shows the stored picture. Rows still marked new get
		/// nothing.
		/// </summary>
		private async Task CreateFieldListContent()
		{
			if (SelectedListValue.IsNew)
			{
				return;
			}
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.TextTypeFieldList.Name)
			{
				// The flag comes first because the ContentText setter drops values while no
				// regular text editor is shown.
				ShowFieldListRegularTextContent = true;
				FieldListValueSectionIsEnabled = true;
				ContentText = ((SelectedListValue != null) ? SelectedListValue.TextContent.GetText(SelectedListValue.LanguageId) : ((IEnumerable<LibraryListValue>)ListValuesCopyForEdit).FirstOrDefault().TextContent.GetText(((INorrorelContext)((ViewModelBase)this).ClientContext).CurrentDataLanguageId));
				FieldListTextContentFormContext = await BuildFieldListTextContentFormContext();
			}
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.TextFormattedTypeFieldList.Name)
			{
				ShowFieldListFormattedTextContent = true;
				FieldListValueSectionIsEnabled = true;
				ContentFormattedTextFieldList = ((SelectedListValue != null) ? SelectedListValue.TextContent.GetText(SelectedListValue.LanguageId) : ((IEnumerable<LibraryListValue>)ListValuesCopyForEdit).FirstOrDefault().TextContent.GetText(((INorrorelContext)((ViewModelBase)this).ClientContext).CurrentDataLanguageId));
				FieldListTextContentFormContext = await BuildFieldListTextContentFormContext();
			}
			if (!(base.Entity.DomainSubTypeName == BestmixLibraryType.ImageTypeFieldList.Name))
			{
				return;
			}
			ShowFieldListPictureContent = true;
			FieldListValueSectionIsEnabled = true;
			// Rebuilding replaces _picturePathField and clears PicturePath. The new field starts
			// as required until a stored picture relaxes it.
			FieldListPictureFormContext = BuildFieldListPictureFormContext();
			if (SelectedListValue != null && SelectedListValue.Picture != null)
			{
				byte[] image = SelectedListValue.Picture.Image;
				Stream pictureStream = new MemoryStream(image);
				Picture = PictureHelper.SetPicture(pictureStream, image.IsSvg());
				_picturePathField.IsRequired = false;
			}
		}
		/// <summary>
		/// Same language lookup as for the entity, but bound to the selected row's Language and
		/// enabled only while a saved row is selected. DynamicEntity follows SelectedListValue, so
		/// the form shows whichever row is current.
		/// </summary>
		private async Task<NorrorelFormContext<LibraryListValue>> BuildFieldListTextContentFormContext()
		{
			NorrorelFormContext<LibraryListValue> ctx = new NorrorelFormContext<LibraryListValue>();
            IList<ListDataLanguage> allLanguages = await ((ViewModelBase)this).ApiClient.GetListObjects<ListDataLanguage>(null);
            NorrorelGridContext<ListDataLanguage> gridContext = ((ViewModelBase)this).GridContextBuilder.CreateLookupEditContext(() => allLanguages);
			ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Language, (LibraryListValue x) => x.Language, gridContext, DisplayWidth._300, ContentFieldListLanguageSelected).WithHideClear(hideClear: true).WithAllowNullInput(allowNullInput: false)
				.WithDynamicIsEnabled((Expression<Func<bool>>)(() => FieldListValueSectionIsEnabled));
			ctx.DynamicEntity = () => SelectedListValue;
			return await Task.FromResult(ctx);
		}
		/// <summary>
		/// The file picker is bound to this view model's PicturePath, not to a row, so the path is
		/// cleared on build and on each row switch. It is required by default, and callers lower
		/// IsRequired when the row already has a picture.
		/// </summary>
		private NorrorelFormContext<LibraryEditViewModel> BuildFieldListPictureFormContext()
		{
			PicturePath = null;
			NorrorelFormContext<LibraryEditViewModel> norrorelFormContext = new NorrorelFormContext<LibraryEditViewModel>();
			_picturePathField = norrorelFormContext.AddFieldFileEdit(BestmixToken.Field_Image, NorrorelTranslateToken.UILabel_SelectAFile, (LibraryEditViewModel x) => x.PicturePath, DisplayWidth._300, null, OnFieldListFileSelected, null, "Pictures|*.jpg;*.jpeg;*.png;*.gif;*.tif;*.svg;*.bmp").WithIsTextEditable(isTextEditable: false).WithIsRequired(isRequired: true)
				.WithDynamicIsEnabled((Expression<Func<bool>>)(() => FieldListValueSectionIsEnabled));
			norrorelFormContext.DynamicEntity = () => this;
			return norrorelFormContext;
		}
		/// <summary>
		/// A null or invalid path clears the display, the path and the selected row's picture. A
		/// valid path reads the file, stores a new Picture on the working-copy row with the
		/// selected row's domain key, and renders it. If rendering yields null, the row keeps the
		/// bytes and the field shows the invalid-type message.
		/// </summary>
		private async Task OnFieldListFileSelected(string? picturePath)
		{
			if (IgnoreSetPicturePath)
			{
				return;
			}
			if (!IsPathValid(picturePath))
			{
				Picture = null;
				PicturePath = null;
				SelectedListValue.Picture = null;
			}
			else
			{
				byte[] array = File.ReadAllBytes(picturePath);
				ListValuesCopyForEdit.GetByDomainKey(SelectedListValue.DomainKey).Picture = new Picture(array, picturePath);
				Stream pictureStream = new MemoryStream(array);
				Picture = PictureHelper.SetPicture(pictureStream, array.IsSvg());
				if (Picture == null)
				{
					_picturePathField?.SetFailureReason(BestmixToken.ErrMsg_OnlySelectValidPictureTypes);
				}
			}
			await Task.CompletedTask;
		}
		/// <summary>
		/// Null selections are ignored. The row's LanguageId changes first because the setters
		/// write to the row in that language. For formatted lists, pre tags are applied to
		/// Entity.ListValues before the text is read.
		/// </summary>
		private Task ContentFieldListLanguageSelected(ListDataLanguage? language)
		{
			if (language == null)
			{
				return Task.CompletedTask;
			}
			SelectedListValue.LanguageId = ((ListObject)language).Id;
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.TextTypeFieldList.Name)
			{
				ContentText = SelectedListValue.TextContent.GetText(SelectedListValue.LanguageId);
			}
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.TextFormattedTypeFieldList.Name)
			{
				SurroundWithPreTagsIfNecessary();
				ContentFormattedTextFieldList = SelectedListValue.TextContent.GetText(SelectedListValue.LanguageId);
			}
			return Task.CompletedTask;
		}
		public LibraryListValueCollection? ListValuesCopyForEdit
		{
			get
			{
				return _listValuesCopyForEdit;
			}
			set
			{
				if (object.Equals(_listValuesCopyForEdit, value))
				{
					return;
				}
				_listValuesCopyForEdit = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ListValuesCopyForEdit)));
			}
		}
		public NorrorelGridContext<LibraryListValue>? ListValuesGridContext
		{
			get
			{
				return _listValuesGridContext;
			}
			set
			{
				if (object.Equals(_listValuesGridContext, value))
				{
					return;
				}
				_listValuesGridContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ListValuesGridContext)));
			}
		}
		/// <summary>
		/// Single-select grid over ListValuesCopyForEdit. It has an editable Code column (at most
		/// 20 characters, decorated when empty or duplicated, read-only where the row says so) and
		/// a required description. Hooks: AddNewItem creates rows, CanAddNewRow requires a code,
		/// OnNewItemAdded commits them, ValidateRow blocks empty or duplicate codes, and selection
		/// changes go to SelectedLibraryListValueChanged.
		/// </summary>
		private NorrorelGridContext<LibraryListValue> CreateListValuesGridContext()
		{
			NorrorelGridContext<LibraryListValue> norrorelGridContext = new NorrorelGridContext<LibraryListValue>();
			norrorelGridContext.IsMultiSelect = false;
			norrorelGridContext.ShowAutoFilterRow = false;
			NorrorelGridField firstColumn = norrorelGridContext.AddFieldText(NorrorelTranslateToken.Field_Code, (LibraryListValue x) => x.Code, isEditable: true, OnCodeCellEdited).WithMaxLength(20).WithDecorator(CodeDecorator)
				.WithDynamicIsReadonly((LibraryListValue x) => x.IsCodeReadOnly);
			norrorelGridContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, (LibraryListValue x) => x.Description, isEditable: true, OnDescriptionCellEdited).WithIsRequired(isRequired: true).WithWidthInPixels(200).HorizontalAlignment = NorrorelGridFieldAlignment.Left;
			norrorelGridContext.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Library_ListValue_Grid);
			// Context-menu removal, also bound to the Delete key. It acts on the grid's current
			// item and requires read access.
			norrorelGridContext.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_RemoveListValue, NorrorelImage.Delete, base.CommandBuilder.CreateAsync(async delegate (object o)
			{
				await RemoveListValue(norrorelGridContext.CurrentItem);
			}, null, Key.Delete, ModifierKeys.None, useFocusCleanerDuringCommand: true), () => HasAccessRead));
			norrorelGridContext.DynamicItems = () => ListValuesCopyForEdit;
			norrorelGridContext.NewItemRowPosition = NorrorelNewItemRowPosition.Bottom;
			// New rows appear at the bottom with focus in the Code column, whose safe name is
			// derived from its binding path.
			norrorelGridContext.NewItemRowDefaultFocusedColumn = firstColumn.FieldBindingPath.ConvertToSafeName();
			norrorelGridContext.AddNewItem = AddNewItem;
			norrorelGridContext.EnableRowValidation = true;
			norrorelGridContext.ValidateRow += ValidateRowAsync;
			norrorelGridContext.CanAddNewItem = CanAddNewRow;
			norrorelGridContext.OnNewItemAdded = OnNewItemAdded;
			norrorelGridContext.SelectedItemChanged = SelectedLibraryListValueChanged;
			norrorelGridContext.EmptyStatesManager.ViewSize = EEmptyStatesViewSize.Default;
			return norrorelGridContext;
		}
		private bool IgnoreSetPicturePath
		{
			get
			{
				return _ignoreSetPicturePath;
			}
			set
			{
				if (_ignoreSetPicturePath != value)
				{
					_ignoreSetPicturePath = value;
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IgnoreSetPicturePath)));
				}
			}
		}
		/// <summary>
		/// The new-item row clears the selection and disables and empties the value section, so
		/// nothing can be entered for an uncommitted row. For a saved row, a LanguageId of 0 falls
		/// back to the client's data language, pending edits are synced into the entity, the
		/// preview label is built, PicturePath is cleared, and the row's text or picture is loaded.
		/// </summary>
		private async Task SelectedLibraryListValueChanged(LibraryListValue? arg)
		{
			if (arg == null)
			{
				return;
			}
			if (arg.IsNew)
			{
				SelectedListValue = null;
				FieldListValueSectionIsEnabled = false;
				Picture = null;
				PreviewSettingsToken = "".AsToken();
				ContentText = null;
				ContentFormattedTextFieldList = null;
				return;
			}
			FieldListValueSectionIsEnabled = true;
			if (arg.LanguageId == 0)
			{
				arg.LanguageId = ((INorrorelContext)((ViewModelBase)this).ClientContext).CurrentDataLanguageId;
			}
			await CopyValidListValuesToEntity();
			SelectedListValue = arg;
			// Example: code "A1" with description text "Red" gives the label "A1 - Red".
			if (SelectedListValue.Code.IsNotNullOrEmpty())
			{
				PreviewSettingsToken = (SelectedListValue.Code + " - " + SelectedListValue.Description.TextOrNoDescription).AsToken();
			}
			else
			{
				PreviewSettingsToken = "".AsToken();
			}
			// Set and reset around the clear, so OnFieldListFileSelected, which checks this flag,
			// returns at once.
			IgnoreSetPicturePath = true;
			PicturePath = null;
			IgnoreSetPicturePath = false;
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.TextTypeFieldList.Name)
			{
				ContentText = SelectedListValue.TextContent.GetText(SelectedListValue.LanguageId);
			}
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.TextFormattedTypeFieldList.Name)
			{
				ContentFormattedTextFieldList = SelectedListValue.TextContent.GetText(SelectedListValue.LanguageId);
			}
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.ImageTypeFieldList.Name)
			{
				// A row with a stored picture makes the file field optional; a row without one
				// makes it required again.
				if (SelectedListValue.Picture != null)
				{
					byte[] image = SelectedListValue.Picture.Image;
					Stream pictureStream = new MemoryStream(image);
					Picture = PictureHelper.SetPicture(pictureStream, image.IsSvg());
					if (_picturePathField != null)
					{
						_picturePathField.IsRequired = false;
					}
				}
				else
				{
					Picture = null;
					if (_picturePathField != null)
					{
						_picturePathField.IsRequired = true;
					}
				}
				if (HasClickedSave)
				{
					ValidatePicturePath();
				}
			}
		}
		/// <summary>
		/// Stores the trimmed code and syncs, then raises Code changes on every row. Example: when
		/// two rows share "A1" and one is renamed, the other row also gets a change notice.
		/// </summary>
		private async Task OnCodeCellEdited(RowCellValue arg)
		{
			if (arg.CurrentRow is LibraryListValue libraryListValue)
			{
				libraryListValue.Code = arg.CellValue?.ToString()?.Trim();
				await CopyValidListValuesToEntity();
				ListValuesCopyForEdit.ForEach(delegate (LibraryListValue r)
				{
					r.NotifyOfPropertyChange("Code");
				});
			}
		}
		/// <summary>
		/// Description edits only need a sync, since ValidateRow does not look at descriptions.
		/// </summary>
		private async Task OnDescriptionCellEdited(RowCellValue arg)
		{
			await CopyValidListValuesToEntity();
		}
		/// <summary>
		/// Rebuilds Entity.ListValues from the working-copy rows that pass ValidateRow, in
		/// working-copy order. A row whose Code equals the code of an existing entity row updates
		/// that object by assignment and re-adds it; other rows are added as clones with IsNew
		/// false. Entity rows without a valid counterpart are dropped. Example: entity [A1, B2]
		/// with copy [A1, C3, blank] gives [A1 updated, C3 cloned].
		/// </summary>
		private async Task CopyValidListValuesToEntity()
		{
			await Task.CompletedTask;
			LibraryListValue[] array = (from x in ListValuesCopyForEdit
				where ValidateRow(x).Item1
				select x).ToArray();
			// Snapshot taken before Clear so the existing objects can be reused.
			HashSet<LibraryListValue> hashSet = base.Entity.ListValues.ToHashSet();
			base.Entity.ListValues.Clear();
			LibraryListValue[] array2 = array;
			foreach (LibraryListValue listValue in array2)
			{
				LibraryListValue? libraryListValue = hashSet.FirstOrDefault((LibraryListValue l) => l.Code == listValue.Code);
				if (libraryListValue != null)
				{
					libraryListValue.Description = listValue.Description;
					libraryListValue.LanguageId = listValue.LanguageId;
					libraryListValue.TextContent = listValue.TextContent;
					libraryListValue.Picture = listValue.Picture;
					base.Entity.ListValues.Add(libraryListValue);
				}
				else
				{
					LibraryListValue item = NorrorelCloner.Clone(listValue);
					item.IsNew = false;
					base.Entity.ListValues.Add(item);
				}
			}
		}
		/// <summary>
		/// Async wrapper for the grid's ValidateRow event. The same synchronous check also filters
		/// rows in CopyValidListValuesToEntity.
		/// </summary>
		private async Task<ValueTuple<bool, string>> ValidateRowAsync(object arg)
		{
			await Task.CompletedTask;
			return ValidateRow(arg);
		}
		/// <summary>
		/// Returns a flag and a message. A blank code, or an argument that is not a list value,
		/// gives the required message. A code shared with another row, ignoring case, gives the
		/// not-unique message; both rows of the pair fail.
		/// </summary>
		private ValueTuple<bool, string> ValidateRow(object arg)
		{
			LibraryListValue? currentListValue = arg as LibraryListValue;
			if (currentListValue != null)
			{
				if (string.IsNullOrWhiteSpace(currentListValue.Code))
				{
					return new ValueTuple<bool, string>(item1: false, BestmixToken.Field_Required.TokenTranslatedValue);
				}
				if (ListValuesCopyForEdit.Count((LibraryListValue lv) => StringComparer.InvariantCultureIgnoreCase.Equals(lv.Code, currentListValue.Code)) > 1)
				{
					return new ValueTuple<bool, string>(item1: false, NorrorelTranslateToken.NotUnique.TokenTranslatedValue);
				}
				return new ValueTuple<bool, string>(item1: true, (string)null);
			}
			return new ValueTuple<bool, string>(item1: false, BestmixToken.Field_Required.TokenTranslatedValue);
		}
		/// <summary>
		/// Only asks for a non-blank code. Duplicates are left to OnNewItemAdded and to row
		/// validation.
		/// </summary>
		private async Task<ValueTuple<bool, string>> CanAddNewRow(object arg)
		{
			await Task.CompletedTask;
			if (arg is LibraryListValue listValue)
			{
				if (string.IsNullOrWhiteSpace(listValue.Code))
				{
					return new ValueTuple<bool, string>(item1: false, BestmixToken.Field_Required.TokenTranslatedValue);
				}
				return new ValueTuple<bool, string>(item1: true, (string)null);
			}
			return new ValueTuple<bool, string>(item1: false, BestmixToken.Field_Required.TokenTranslatedValue);
		}
		/// <summary>
		/// A duplicate code returns early, leaving the row with IsNew still true and no text.
		/// Otherwise the row is committed: code trimmed, language set to the current data language,
		/// IsNew cleared and text reset. It is then synced, selected, and its content section
		/// built.
		/// </summary>
		private async Task OnNewItemAdded(object arg)
		{
			if (arg is LibraryListValue newListValue)
			{
				if (ListValuesCopyForEdit.Count((LibraryListValue lv) => StringComparer.InvariantCultureIgnoreCase.Equals(lv.Code, newListValue.Code)) > 1)
				{
					return;
				}
				newListValue.Code = newListValue.Code.Trim();
				newListValue.LanguageId = ((INorrorelContext)((ViewModelBase)this).ClientContext).CurrentDataLanguageId;
				newListValue.IsNew = false;
				newListValue.TextContent = new MultiLanguageText();
				await CopyValidListValuesToEntity();
				SelectedListValue = newListValue;
				await CreateFieldListContent();
			}
		}
		/// <summary>
		/// Same rules as ValidateRow, shown on the Code cell as a cancel icon with the reason. Null
		/// means no decoration.
		/// </summary>
		private NorrorelGridCellDecoration? CodeDecorator(RowCellValue arg)
		{
			string code = (arg.CurrentRow as LibraryListValue)?.Code;
			if (string.IsNullOrWhiteSpace(code))
			{
				return new NorrorelGridCellDecoration(NorrorelImage.Cancel, BestmixToken.Field_Required);
			}
			if (ListValuesCopyForEdit.Count((LibraryListValue lv) => StringComparer.InvariantCultureIgnoreCase.Equals(lv.Code, code)) > 1)
			{
				return new NorrorelGridCellDecoration(NorrorelImage.Cancel, NorrorelTranslateToken.NotUnique);
			}
			return null;
		}
		/// <summary>
		/// New rows start with IsNew true and the library's id, which keeps them out of the value
		/// editor until OnNewItemAdded commits them.
		/// </summary>
		private async Task<object?> AddNewItem()
		{
			await Task.CompletedTask;
			LibraryListValue libraryListValue = new LibraryListValue();
			libraryListValue.LibraryId = base.Entity.Id;
			libraryListValue.IsNew = true;
			ListValuesCopyForEdit.ClearDomainKeyMap();
			return libraryListValue;
		}
		/// <summary>
		/// Asks for confirmation. On yes, the working copy is rebuilt without that row. If the
		/// row's domain key is in Entity.ListValues, the server function that removes it from the
		/// library runs under a busy indicator on the grid. A final sync rebuilds Entity.ListValues
		/// from the remaining rows.
		/// </summary>
		private async Task RemoveListValue(LibraryListValue? listvalueToRemove)
		{
			if (listvalueToRemove == null)
			{
				return;
			}
			if (((ViewModelBase)this).DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_LibraryRemoveListValue.WithParams(listvalueToRemove.DisplayValue), BestmixToken.MsgBox_LibraryRemoveListValueTitle, MsgBoxButton.YesNo, MsgBoxImage.Question) == false)
			{
				return;
			}
			List<LibraryListValue> collection = ListValuesCopyForEdit.Where((LibraryListValue x) => x != listvalueToRemove).ToList();
			ListValuesCopyForEdit.Clear();
			((NorrorelObservableCollection<LibraryListValue>)ListValuesCopyForEdit).AddRange(collection);
			if (base.Entity.ListValues.Select((LibraryListValue x) => x.DomainKey).Contains(listvalueToRemove.DomainKey))
			{
				using (new BusyIndicator(this, ListValuesGridContext))
				{
					await ((ViewModelBase)this).ExecuteFunction(ApiFunction.RemoveListValueFromLibrary, Entity, new FunctionArgument().WithStringList(new List<string> { listvalueToRemove.DomainKey }));
				}
			}
			await CopyValidListValuesToEntity();
		}
		public NorrorelFormContext<LibraryEditViewModel>? PictureFormContext
		{
			get
			{
				return _pictureFormContext;
			}
			set
			{
				if (object.Equals(_pictureFormContext, value))
				{
					return;
				}
				_pictureFormContext = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PictureFormContext)));
			}
		}
		/// <summary>
		/// Bound to the file fields of both picture forms. Selection is handled by their callbacks,
		/// not by this setter.
		/// </summary>
		public string? PicturePath
		{
			get
			{
				return _picturePath;
			}
			set
			{
				if (!string.Equals(_picturePath, value, StringComparison.Ordinal))
				{
					_picturePath = value;
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PicturePath)));
				}
			}
		}
		/// <summary>
		/// The setter is private, so the single-picture section's visibility is decided within this
		/// class.
		/// </summary>
		public bool ShowPictureFields
		{
			get
			{
				return _showPictureFields;
			}
			private set
			{
				if (_showPictureFields != value)
				{
					_showPictureFields = value;
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowPictureFields)));
				}
			}
		}
		public ImageSource? Picture
		{
			get
			{
				return _picture;
			}
			set
			{
				if (!object.Equals(_picture, value))
				{
					_picture = value;
					this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Picture)));
				}
			}
		}
		/// <summary>
		/// Display size is 100 for pictograms and 300 for every other sub-type, including when
		/// Entity is null.
		/// </summary>
		public int? PictureSize
		{
			get
			{
				if (!(base.Entity?.DomainSubTypeName == BestmixLibraryType.Pictogram.Name))
				{
					return 300;
				}
				return 100;
			}
		}
		/// <summary>
		/// The form is built first because it assigns _picturePathField, which the next step
		/// relaxes to optional when the entity already has an image.
		/// </summary>
		private async Task PictureSectionInit()
		{
			PictureFormContext = await BuildPictureFormContext();
			if (base.Entity.Picture?.Image != null)
			{
				byte[] image = base.Entity.Picture.Image;
				Stream pictureStream = new MemoryStream(image);
				Picture = PictureHelper.SetPicture(pictureStream, image.IsSvg());
				_picturePathField.IsRequired = false;
			}
		}
		/// <summary>
		/// Pictograms accept only SVG and the field starts required. Other types accept the listed
		/// raster and SVG formats and start optional. The clear button calls OnFileSelected(null),
		/// which removes the picture from the entity.
		/// </summary>
		private Task<NorrorelFormContext<LibraryEditViewModel>> BuildPictureFormContext()
		{
			PicturePath = null;
			NorrorelFormContext<LibraryEditViewModel> norrorelFormContext = new NorrorelFormContext<LibraryEditViewModel>();
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.Pictogram.Name)
			{
				_picturePathField = norrorelFormContext.AddFieldFileEdit(BestmixToken.Field_Pictogram, NorrorelTranslateToken.UILabel_SelectAFile, (LibraryEditViewModel x) => x.PicturePath, DisplayWidth._300, null, OnFileSelected, null, "Pictures (*.svg)|*.svg").WithIsRequired(isRequired: true).WithIsTextEditable(isTextEditable: false);
			}
			else
			{
				_picturePathField = norrorelFormContext.AddFieldFileEdit(BestmixToken.Field_Image, NorrorelTranslateToken.UILabel_SelectAFile, (LibraryEditViewModel x) => x.PicturePath, DisplayWidth._300, null, OnFileSelected, null, "Pictures|*.jpg;*.jpeg;*.png;*.gif;*.tif;*.svg;*.bmp").WithIsRequired(isRequired: false).WithIsTextEditable(isTextEditable: false);
			}
			_picturePathField.OnClearClicked = (INorrorelFormField _, string _) => OnFileSelected(null);
			norrorelFormContext.DynamicEntity = () => this;
			return Task.FromResult(norrorelFormContext);
		}
		/// <summary>
		/// A null or invalid path at once clears the display, the path, the staged picture and
		/// Entity.Picture. A valid path only stages the file as _newPicture and renders it;
		/// Entity.Picture is replaced later, in OnBeforeEntitySave.
		/// </summary>
		private async Task OnFileSelected(string? picturePath)
		{
			if (!IsPathValid(picturePath))
			{
				Picture = null;
				PicturePath = null;
				_newPicture = null;
				base.Entity.Picture = null;
			}
			else
			{
				_newPicture = new Picture(File.ReadAllBytes(picturePath), picturePath);
				Stream pictureStream = new MemoryStream(_newPicture.Image);
				Picture = PictureHelper.SetPicture(pictureStream, _newPicture.Image.IsSvg());
				if (Picture == null)
				{
					_picturePathField?.SetFailureReason(BestmixToken.ErrMsg_OnlySelectValidPictureTypes);
				}
			}
			await Task.CompletedTask;
		}
		/// <summary>
		/// Checks run in order: null (no message), file existence, the SVG extension for
		/// pictograms, then the allowed extensions for ImageType and ImageTypeFieldList. The first
		/// failure sets its message on the field. Extensions are upper-cased before the pictogram
		/// comparison, so "logo.Svg" passes. Success clears any message.
		/// </summary>
		private bool IsPathValid(string? picturePath)
		{
			if (picturePath == null)
			{
				return false;
			}
			if (!File.Exists(picturePath))
			{
				_picturePathField?.SetFailureReason(BestmixToken.ErrMsg_FileDoesNotExist);
				return false;
			}
			if (((NorrorelEnum)base.Entity.DomainSubType).Name == BestmixLibraryType.Pictogram.Name && Path.GetExtension(picturePath).ToUpper() != ".SVG")
			{
				_picturePathField?.SetFailureReason(BestmixToken.ErrMsg_OnlySelectSvgFile);
				return false;
			}
			if ((base.Entity.DomainSubTypeName == BestmixLibraryType.ImageType.Name || base.Entity.DomainSubTypeName == BestmixLibraryType.ImageTypeFieldList.Name) && !PictureHelper.ValidImagePictureExtensions.Contains(Path.GetExtension(picturePath).ToUpper()))
			{
				_picturePathField?.SetFailureReason(BestmixToken.ErrMsg_OnlySelectValidPictureTypes);
				return false;
			}
			_picturePathField?.SetFailureReason(null);
			return true;
		}
		/// <summary>
		/// A pictogram with no rendered picture, or an image field list whose selected row has no
		/// picture, fails with the required message. Otherwise the field becomes optional and its
		/// message is cleared, so ImageType without a picture passes.
		/// </summary>
		private bool ValidatePicturePath()
		{
			if (Picture == null && base.Entity.DomainSubTypeName == BestmixLibraryType.Pictogram.Name)
			{
				_picturePathField.SetFailureReason(NorrorelTranslateToken.RequiredValue);
				return false;
			}
			if (base.Entity.DomainSubTypeName == BestmixLibraryType.ImageTypeFieldList.Name && SelectedListValue != null && SelectedListValue.Picture == null)
			{
				_picturePathField?.SetFailureReason(NorrorelTranslateToken.RequiredValue);
				return false;
			}
			if (_picturePathField != null)
			{
				_picturePathField.IsRequired = false;
			}
			_picturePathField?.SetFailureReason(null);
			return true;
		}
	}
}
