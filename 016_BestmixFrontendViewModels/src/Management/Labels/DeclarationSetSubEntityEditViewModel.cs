/*
 * Base for dialogs that edit one child entity of a declaration set. Every access right is taken
 * from the parent declaration set editor. Confirm serializes the entity to JSON and runs
 * ActionForConfirm against the parent's declaration set. It then lets the subclass refresh its
 * sub-entities and closes the dialog. A new entity gets Save-and-close and Close buttons; an
 * existing one gets OK and Cancel.
 */
using System.Collections.Concurrent;
using System.Linq.Dynamic.Core;
using System.Windows.Controls;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using AutoMapper;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using DevExpress.Xpf.Grid;
using Microsoft.VisualBasic;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;
using BestmixToken = Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public abstract class DeclarationSetSubEntityEditViewModel<TEntity> : EditViewModelBase<TEntity>
	where TEntity : class, IDomainObject, new()
{
	private NorrorelFormContext<TEntity> _formContext;
	public NorrorelFormContext<TEntity> FormContext { get => _formContext; protected set { if (Equals(_formContext, value)) return; _formContext = value; OnPropertyChanged(); } }

	public override bool ShouldBuildEntityHeaderForm => false;

	private bool _isThresholdNotNull;
	public bool IsThresholdNotNull { get => _isThresholdNotNull; set { if (_isThresholdNotNull == value) return; _isThresholdNotNull = value; OnPropertyChanged(); } }


	public bool CanConfirm => Entity.IsValid && HasAccessUpdate;
	public bool CanCancel => true;
	public bool IsAuditFooterVisible => !IsNewlyCreatedEntity;

	private DeclarationSetEditViewModel? _parentViewModel;
	protected DeclarationSetEditViewModel? ParentViewModel
	{
		get => _parentViewModel;
		set
		{
			// Every access flag and CanConfirm read through the parent. Swapping the parent
			// therefore raises change notification for all of them, and not just for
			// ParentViewModel.
			if (Equals(_parentViewModel, value)) return;
			_parentViewModel = value;
			OnPropertyChanged(nameof(HasAccessCreate));
			OnPropertyChanged(nameof(HasAccessDelete));
			OnPropertyChanged(nameof(HasAccessRead));
			OnPropertyChanged(nameof(HasAccessSave));
			OnPropertyChanged(nameof(HasAccessUpdate));
			OnPropertyChanged(nameof(CanConfirm));
			OnPropertyChanged(nameof(ParentViewModel));
		}
	}


	private DeclarationSet? _parentEntity;
	protected DeclarationSet? ParentEntity
	{
		get => _parentEntity;
		set { if (Equals(_parentEntity, value)) return; _parentEntity = value; OnPropertyChanged(); }
	}


	public override bool HasAccessCreate => ParentViewModel.HasAccessCreate;
	public override bool HasAccessDelete => ParentViewModel.HasAccessDelete;
	public override bool HasAccessRead => ParentViewModel.HasAccessRead;
	public override bool HasAccessSave => ParentViewModel.HasAccessSave;
	public override bool HasAccessUpdate => ParentViewModel.HasAccessUpdate;



	public DeclarationSetSubEntityEditViewModel(DeclarationSetEditViewModel parentViewModel)
	{
		ParentViewModel = parentViewModel;
		// The parent's entity is captured once here; a later change to the parent's Entity does
		// not update ParentEntity.
		ParentEntity = ParentViewModel.Entity;
	}




	public override Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
	{
		// The collection is emptied first, so the buttons added below replace whatever it held on
		// entry.
		buttonGroupsCollection.Clear();
		if (Entity.IsNew)
		{
			// For a new entity, both buttons go in group 10. Save-and-close has priority 10 and
			// needs update access; Close has priority 50 and needs read access.
			buttonGroupsCollection.AddToSpecificGroup(10, ButtonBuilder.CreateSaveCloseButton(this, () => HasAccessUpdate, priority: 10));
			buttonGroupsCollection.AddToSpecificGroup(10, ButtonBuilder.CreateCloseButton(this, () => HasAccessRead, priority: 50));
		}
		else
		{
			// OK runs Confirm and is enabled only while the entity is valid and the parent grants
			// update access. Cancel is always enabled.
			buttonGroupsCollection.AddToSpecificGroup(10, new NorrorelMenuButton(NorrorelToken.Ok, NorrorelImage.Ok, CommandBuilder.CreateAsync(async o => await Confirm()), () => CanConfirm, noHintInTooltip: false));
			buttonGroupsCollection.AddToSpecificGroup(10, new NorrorelMenuButton(NorrorelToken.Cancel, NorrorelImage.Cancel, CommandBuilder.CreateAsync(async o => await Cancel()), () => CanCancel));
		}

		return base.CustomizeGroupedButtonBar(buttonGroupsCollection);
	}

	protected override void ShowSaveFailedMessage(IDomainObject entity, FunctionResponse? response = null)
	{
		// The same no-valid-state message is shown whatever entity or response is passed in.
		DialogProvider.ShowMessageBox(this, NorrorelToken.MsgBox_SaveFailedNoValidState, NorrorelToken.MsgBox_SaveFailedTitle);
	}


	public override async Task<bool> CanClose()
	{
		// Close the unsaved entity
		if (!KeepEntityOpenAfterClose && IsNewlyCreatedEntity)
			await ApiClient.Close(Entity);

		// Closing is never blocked. An unsaved new entity is closed through the API first, unless
		// KeepEntityOpenAfterClose is set.
		return true;
	}

	private NorrorelApiFunction _actionForConfirm;
	protected virtual NorrorelApiFunction ActionForConfirm { get => _actionForConfirm; set { if (Equals(_actionForConfirm, value)) return; _actionForConfirm = value; OnPropertyChanged(); } }

	private bool _keepEntityOpenAfterClose;
	protected bool KeepEntityOpenAfterClose { get => _keepEntityOpenAfterClose; set { if (_keepEntityOpenAfterClose == value) return; _keepEntityOpenAfterClose = value; OnPropertyChanged(); } }

	public virtual async Task Confirm()
	{
		// An entity with a folder but a FolderId of 0 makes Confirm return without doing anything.
		// An entity that does not implement IHasFolder gives null, which is not 0, so it goes on.
		if ((Entity as IHasFolder)?.FolderId == 0)
			return;

		// The entity goes in as JSON, and ParentEntity tells the API function which declaration
		// set it belongs to. Refresh runs after the call and before closing.
		FunctionArgument functionArgument = new FunctionArgument().WithJsonObject(Entity);
		await ExecuteFunction(ActionForConfirm, ParentEntity, functionArgument);
		RefreshSubEntities();
		await TryCloseAsync();
	}

	protected abstract void RefreshSubEntities();

	public Task Cancel()
	{
		// Cancel only closes; no API function is called.
		return TryCloseAsync();
	}

	protected Task FolderChanged(ListFolder arg)
	{
		((Entity as IHasFolder)!).FolderId = arg?.Id ?? 0;
		// A null folder stores 0, which then makes Confirm return early until a folder is chosen.
		return Task.CompletedTask;
	}
}
