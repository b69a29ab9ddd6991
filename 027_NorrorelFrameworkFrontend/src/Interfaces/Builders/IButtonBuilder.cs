using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Ribbon;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Norrorel.Framework.Frontend.Interfaces.Builders
{
    /// <summary>
    /// Builds the standard ribbon buttons. The priority defaults order them as: New, Save+Close and
    /// Save+Open at 10; Save at 20; Copy at 30; Edit and SaveAs at 40; Close and ViewMode at 50;
    /// Delete at 60; Refresh at 70. Where defaults are equal, the relative order is left to the
    /// implementation. Each hasAccess expression is optional, and passing null leaves access
    /// unrestricted by that argument. CreateSaveOpenButton takes ICanSaveAndClose, the same
    /// interface as Save+Close, so one view model can serve both buttons. CreateNewButton accepts a
    /// null possibleSubtypes list.
    /// </summary>
    public interface IButtonBuilder
    {
        /// <summary>
        /// Erstellt die Menupunkte für Datenaktualisierung, Kopieren, Editieren, ... usw.
        /// </summary>
        /// <param name="vm">Der entsprechende ViewModel für welchen die Menueinträge erstellt werden sollen</param>
        NorrorelRibbonItemCollection CreateRibbonItems(INorrorelViewModel vm);

        /// <summary>
        /// Erstellt einen Refresh Button
        /// </summary>
        /// <param name="vm">Das entsprechende ViewModel</param>
        NorrorelMenuButton CreateRefreshButton(ICanRefreshData vm, Expression<Func<bool>> hasAccess = null, int priority = 70);
      
		/// <summary>
		/// Erstellen einen Copy-Button
		/// </summary>
		/// <param name="vm">Das entsprechende ViewModel</param>
		NorrorelMenuButton CreateCopyButton(ICanCopy vm, Expression<Func<bool>> hasAccess = null, int priority = 30);

		/// <summary>
		/// Erstellt einen Edit-Button
		/// </summary>
		/// <param name="vm">Der entsprechende ViewModel</param>
		NorrorelMenuButton CreateEditbutton(ICanEdit vm, Expression<Func<bool>> hasAccess = null, int priority = 40);

		/// <summary>
		/// Erstellt einen Delete-Button
		/// </summary>
		/// <param name="vm">Der entsprechende ViewModel</param>
		NorrorelMenuButton CreateDeleteButton(ICanDelete vm, Expression<Func<bool>> hasAccess = null, int priority = 60);

		/// <summary>
		/// Erstellt einen NewButton für eine oder mehrere SubTypen
		/// </summary>
		/// <param name="vm">Der ViewModel welcher neue Items erstellen kann</param>
		/// <param name="possibleSubtypes">Die passenden Sub-Typen, welche auf diesem ViewModel möglich ist</param>
		NorrorelMenuButton CreateNewButton(ICanCreateNew vm, List<NorrorelDomainSubType> possibleSubtypes = null, Expression<Func<bool>> hasAccess = null, int priority = 10);

		/// <summary>
		/// Erstellt ein Save+Close Button
		/// </summary>
		/// <param name="vm">Der ViewModel welcher gespeichert und anschliessend geschlossen werden kann</param>
		NorrorelMenuButton CreateSaveCloseButton(ICanSaveAndClose vm, Expression<Func<bool>> hasAccess = null, int priority = 10);

		/// <summary>
		/// Erstellt einen Save+Open Button
		/// </summary>
		/// <param name="vm">Der ViewModel welcher gespeichert und anschliessend geöffnet werden kann</param>
		NorrorelMenuButton CreateSaveOpenButton(ICanSaveAndClose vm, Expression<Func<bool>> hasAccess = null, int priority = 10);

		/// <summary>
		/// Erstellt einen Close Button
		/// </summary>
		/// <param name="vm">Der viewModel welcher geschlossen werden kann</param>
		NorrorelMenuButton CreateCloseButton(INorrorelViewModel vm, Expression<Func<bool>> hasAccess = null, int priority = 50);

		/// <summary>
		/// Erstellt den Save-Button
		/// </summary>
		NorrorelMenuButton CreateSaveButton(ICanSave vm, Expression<Func<bool>> hasAccess = null, int priority = 20);

		/// <summary>
		/// Erstellt einen SaveAs Button
		/// </summary>
		/// <param name="vm">Der viewModel welcher unter neuem Namen gespeichert werden kann</param>
		NorrorelMenuButton CreateSaveAsButton(ICanSaveAs vm, Expression<Func<bool>> hasAccess = null, int priority = 40);

		/// <summary>
		/// Erstellt einen ViewMode-Button
		/// </summary>
		/// <param name="vm">Der viewModel welcher geöffnet werden kann</param>
		NorrorelMenuButton CreateViewModeButton(ICanOpenViewMode vm, Expression<Func<bool>> hasAccess = null, int priority = 50);
      } 
}
