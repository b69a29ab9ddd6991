/*
 * Captures the screen to disk and returns the result as a string.
 */
namespace Norrorel.Framework.Frontend.Interfaces.Other;

public interface IScreenshotProvider
{
    string CaptureScreenToDisk();
}
