/*
 * Pairs an optional permission set with optional license data for a session.
 */
using Norrorel.Framework.Security;

namespace Norrorel.Framework.Session;

public class PermissionInfo
{
    public PermissionSet? PermissionSet { get; set; }
    public LicenseInfo? LicenseInfo { get; set; }
}
