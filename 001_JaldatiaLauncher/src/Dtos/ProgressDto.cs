/*
 * Holds the progress the download window shows, a whole percentage and a step text, and raises
 * PropertyChanged with the property's name so a bound view can redraw.
 */
using System.ComponentModel;

namespace Jaldatia.Launcher.Dtos;

/// <summary>
/// Progress shown by the download window: a percentage and the text of the current step.
/// </summary>
public class ProgressDto : INotifyPropertyChanged
{
    private int _progressPercentage;
    private string _displayText = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    public int ProgressPercentage
    {
        get => _progressPercentage;
        set { _progressPercentage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressPercentage))); }
    }

    public string DisplayText
    {
        get => _displayText;
        set { _displayText = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayText))); }
    }

    /// <summary>
    /// Sets the percentage before the text, so listeners get two notifications in that order, one
    /// for each assignment even when a value is unchanged.
    /// </summary>
    public void SetProgress(int percentage, string displayText)
    {
        ProgressPercentage = percentage;
        DisplayText = displayText;
    }
}
