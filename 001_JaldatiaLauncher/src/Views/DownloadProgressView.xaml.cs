/*
 * Window that binds to its own Progress object and drives a version manager's download followed by
 * extraction, both reporting into that same object.
 */
using System.Windows;
using Jaldatia.Launcher.Dtos;
using Jaldatia.Launcher.Managers;

namespace Jaldatia.Launcher.Views;

public partial class DownloadProgressView : Window
{
	private readonly VersionManager _versionManager;
	public ProgressDto Progress { get; set; } = new();

	public DownloadProgressView(VersionManager versionManager)
	{
		_versionManager = versionManager;
		InitializeComponent();
		DataContext = this;
	}

	/// <summary>
	/// Leaves the version manager null, so DownloadAndExtract throws if it is called on a window
	/// built this way.
	/// </summary>
	public DownloadProgressView()
	{
		InitializeComponent();
		DataContext = this;
	}

	public async Task DownloadAndExtract()
	{
		if (_versionManager == null)
		{
			throw new InvalidOperationException("DownloadProgressView used for updating Launcher was used to update Recipe Management. This should never happen");
		}
		// Download and extract recipe management
		await _versionManager.Download(Progress);
		await _versionManager.Extract(Progress);
	}
}
