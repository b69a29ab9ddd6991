namespace Norrorel.Framework.Backend.Interfaces.Dto;

/// <summary>
/// Settings for one tenant environment.
/// </summary>
public class TenantSettings
{
	/// <summary>
	/// Unique identifier
	/// </summary>
	public string TenantGuid { get; set; }

	/// <summary>
	/// Machine name / hostname
	/// </summary>
	public string TenantLocation { get; set; }

	/// <summary>
	/// Lowercase url of the automation
	/// Preferred to call this property, instead of TenantLocation, because of redirects that are set up on the cloud to the machines where the environments live (TenantLocation is subject to change as such)
	/// </summary>
	public string EnvironmentUrl { get; set; }


	//Attributes to distinguish the multiple environments used by developers

	public string EnvironmentCode { get; set; }
	public string EnvironmentVariant { get; set; }
	public string EnvironmentPurpose { get; set; }


	/// <summary>
	/// Only should be used if we do our own SQL queries on the Bestmix.X database
	/// </summary>
	public string ConnectionString { get; set; }

	/// <summary>
	/// A flag telling whether the tenant runs against an on-premise backend.
	/// </summary>
	public bool UseOnPremiseBackend { get; set; }


	public string Bx3ConnectionString { get; set; }
}
