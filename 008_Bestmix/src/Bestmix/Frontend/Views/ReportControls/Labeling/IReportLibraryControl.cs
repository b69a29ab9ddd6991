/*
 * Lets a report control expose a settable library id.
 */
namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
  public interface IReportLibraryControl
  {
    int LibraryId { get; set; }
  }
}
