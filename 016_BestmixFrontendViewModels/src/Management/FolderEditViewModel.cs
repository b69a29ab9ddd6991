/*
 * Folder edit view model; all behaviour comes from the generic edit base.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Management;

public class FolderEditViewModel : EditViewModelBase<Folder>
{
}
