/*
 * Dialog that renames one group code in a label definition's export XML structure. It shows the
 * current code read-only and the new code as editable, both bound to this view model through a
 * form. Confirm writes the new code into the node only after it passes the tag checks and the
 * overridable permission check. An unchanged code is accepted at once.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using AutoMapper;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;
using BestmixToken = Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public class EditGroupDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel, IHasValidity, IHasFieldErrors
{
	protected readonly INorrorelViewModel _parent;
	private NorrorelFieldErrors localFieldErrors = new NorrorelFieldErrors();
	public override NorrorelImage Image => NorrorelImage.Edit;
	protected virtual WindowUserSetting CodeDialogUserSetting { get; }

	private INorrorelFormContext _formContext;
	public INorrorelFormContext FormContext { get => _formContext; set { if (Equals(_formContext, value)) return; _formContext = value; OnPropertyChanged(); } }

	public override NorrorelTranslateToken DisplayToken { get; }
	public NorrorelFieldErrors FieldErrors { get => localFieldErrors; set { if (Equals(localFieldErrors, value)) return; localFieldErrors = value; OnPropertyChanged(); } }

	private string _oldCode;
	public string OldCode { get => _oldCode; set { if (string.Equals(_oldCode, value, StringComparison.Ordinal)) return; _oldCode = value; OnPropertyChanged(); } }

	private string _newCode;
	/// <summary>
	/// CanConfirm depends on NewCode, so its change is raised here as well.
	/// </summary>
	public string NewCode { get => _newCode; set { if (string.Equals(_newCode, value, StringComparison.Ordinal)) return; _newCode = value; OnPropertyChanged(nameof(CanConfirm)); OnPropertyChanged(); } }

	private LabelDefinition _entity;
	public LabelDefinition Entity { get => _entity; set { if (Equals(_entity, value)) return; _entity = value; OnPropertyChanged(); } }

	private ExportXmlItemNode _exportXmlItemNode;
	public ExportXmlItemNode ExportXmlItemNode { get => _exportXmlItemNode; set { if (Equals(_exportXmlItemNode, value)) return; _exportXmlItemNode = value; OnPropertyChanged(); } }



	public EditGroupDialogViewModel(INorrorelViewModel parent, ExportXmlItemNode exportXmlItemNode, LabelDefinition entity)
	{
		DisplayToken = BestmixToken.Button_EditGroup;
		this.Entity = entity;
		this.ExportXmlItemNode = exportXmlItemNode;
		// A setting supplied by a subclass is used if present. Otherwise the
		// LabelDefinition_EditGroup window setting is fetched or created with a size of 450 by
		// 100.
		WindowUserSetting = CodeDialogUserSetting ?? this.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.LabelDefinition_EditGroup, 450, 100);
		_parent = parent;
		UseModernStyle = false;
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// Both start as the node's current code, so confirming without an edit returns true at the
		// first check in Confirm.
		OldCode = ExportXmlItemNode.Code;
		NewCode = ExportXmlItemNode.Code;
		
		// The form's entity is the dialog itself, so the two fields edit OldCode and NewCode
		// directly.
		NorrorelFormContext<EditGroupDialogViewModel> form = new NorrorelFormContext<EditGroupDialogViewModel>(null) { Entity = this };
		form.AddFieldText(NorrorelToken.Field_OldCode, x => x.OldCode!, Norrorel.Framework.Enums.DisplayWidth.W150, null, null).WithIsReadOnly(true);
		form.AddFieldText(NorrorelToken.Field_NewCode, x => x.NewCode!, Norrorel.Framework.Enums.DisplayWidth.W150);
		FormContext = form;
	}

	protected bool ValidateTag()
	{
		// A blank or whitespace-only code is rejected without a message or a field error.
		if (string.IsNullOrWhiteSpace(NewCode))
		{
			return false;
		}

		// The check runs against every node in the structure and ignores case. Example: a new code
		// of "Group" is rejected when any node has the code "GROUP".
		if (Entity.ExportXMLStructure.Any(x => string.Equals(x.Code, NewCode, StringComparison.OrdinalIgnoreCase)))
		{
			DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_ThisGroupAlreadyExistsInTheStructureRenameTheGroup, BestmixToken.ErrMsg_DuplicateGroupTitle);
			return false;
		}

		// Only this failure also records a field error on NewCode.
		if (!NewCode.IsValidXmlTag())
		{
			DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_TheGroupNameContainsInvalidCharactersRenameTheGroup, BestmixToken.ErrMsg_WrongCharactersTitle);
			FieldErrors.AddError(this, nameof(NewCode), BestmixToken.ErrMsg_WrongCharactersTitle);
			return false;
		}

		// Passing validation removes any earlier field error, such as one left by an invalid tag.
		FieldErrors.Clear();
		return true;
	}

	protected virtual Task<bool> ValidateDataPermissions()
	{
		// Allows by default; subclasses can override it to refuse the rename.
		return Task.FromResult(true);
	}

	public override async Task<bool> Confirm()
	{
		// This comparison is ordinal, so a change that only alters case still goes through
		// validation.
		if (OldCode == NewCode)
		{
			return true;
		}

		if (!ValidateTag())
		{
			return false;
		}

		if (!await ValidateDataPermissions())
		{
			return false;
		}

		// The node is changed in place; nothing is saved from this dialog.
		ExportXmlItemNode.Code = NewCode;
		return true;
	}

	/// <summary>
	/// Only checks for a non-empty code, so a whitespace-only code enables OK but is then rejected
	/// by ValidateTag.
	/// </summary>
	public override bool CanConfirm => !string.IsNullOrEmpty(NewCode);
}
