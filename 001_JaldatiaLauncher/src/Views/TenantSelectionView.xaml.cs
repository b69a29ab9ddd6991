using System.Windows;
using System.Windows.Documents;
using System.Windows.Interop;
using Jaldatia.Launcher.Bum;
using Jaldatia.Launcher.Dtos;

namespace Jaldatia.Launcher.Views;

/// <summary>
/// Interaction logic for TenantSelectionView.xaml
/// </summary>
public partial class TenantSelectionView
{
	/// <summary>
	/// Stays null when the window is closed without clicking a tenant.
	/// </summary>
	public Tenant SelectedTenant { get; set; }
	public string UserEmail { get; set; }
	public List<PurposeWithTenantsDto> AllPurposeWithTenants { get; set; } = [];

	public TenantSelectionView(string email,IEnumerable<Tenant> allTenants)
	{
		InitializeComponent();
		UserEmail = email;
		SplitTenants(allTenants);
		// Groups are filled before binding because the plain List raises no change notifications.
		MainGrid.DataContext = this;
	}

	/// <summary>
	/// Split the tenants by purpose
	/// </summary>
	/// <param name="allTenants"></param>
	private void SplitTenants(IEnumerable<Tenant> allTenants)
	{
		// Groups keep the order in which each purpose first appears, and tenants keep their input
		// order within a group.
		foreach (var tenant in allTenants)
		{
			GetPurposeWithTenants(tenant.TenantPurpose).Tenants.Add(tenant);
		}
	}

	/// <summary>
	/// Get the group for the purpose, creating it when it does not exist yet
	/// </summary>
	/// <param name="purpose"></param>
	/// <returns></returns>
	private PurposeWithTenantsDto GetPurposeWithTenants(string purpose)
	{
		// At most one match exists, since a group is created only when absent. Purposes compare
		// case-sensitively.
		var purposeWithTenants = AllPurposeWithTenants.SingleOrDefault(x => x.Purpose == purpose);
		if (purposeWithTenants == null)
		{
			purposeWithTenants = new PurposeWithTenantsDto(purpose);
			AllPurposeWithTenants.Add(purposeWithTenants);
		}
		return purposeWithTenants;
	}

	private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
	{
		// Tag holds the bound Tenant itself.
		SelectedTenant = ((Hyperlink)e.Source).Tag as Tenant;
		Close();
	}
}
