/*
 * Holds one pending-changes flag shared by wizard pages, starting as true.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
	public class SharedPendingChanges : ISharedPendingChanges
	{
		public SharedPendingChanges()
		{
			HasPendingChanges = true;
		}

		public bool HasPendingChanges { get; set; }
	}
}
