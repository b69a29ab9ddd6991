/*
 * Exposes one flag, CanFinishPreview, which both the implementer and callers may set.
 */
namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	public interface IWizardImportPreview
	{
		bool CanFinishPreview { get; set; }
	}
}
