/*
 * Finishes opening the declaration set editor. After the base initialization and a 25 ms pause, it
 * picks the start tab and then registers the linked-ingredients part. The part is added only after
 * the tab index and its previous-value field are set.
 */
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
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using DevExpress.Xpf.Grid;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;
using BestmixToken = Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
{
	/// <summary>
	/// Chooses the start tab, then registers the linked-ingredients part last.
	/// </summary>
	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		await Task.Delay(25);
		// A new entity always starts on tab 0, whatever the permission. An existing entity starts
		// on tab 1 only if the user holds the declaration-ingredients tab permission. Example: an
		// existing set with that permission opens on 1; the same set without it opens on 0.
		SelectedTabIndex = (IsNewlyCreatedEntity || !Permissions.HasFunctionPermission(BestmixFunctionPermission.DeclarationSet_TabDeclarationIngredients)) ? 0 : 1;
		// Records the chosen tab as the previous tab so both start with the same value.
		_previousSelectedTabIndex = SelectedTabIndex;
		// The part list is registered inside Task.Run, so the registration runs on a thread-pool
		// thread and is awaited before initialization completes.
		await Task.Run(() => AddEditViewModelParts(new List<IEditViewModelPart>
		{
			DeclarationSetLinkedIngredientsViewModel
		}));
	}
}
