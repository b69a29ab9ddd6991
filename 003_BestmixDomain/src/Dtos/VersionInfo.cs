/*
 * Plain holder for version parts, deployment time and environment name. The version parts are
 * strings, so nothing here parses or validates them, and inside the class the Environment property
 * hides System.Environment.
 */
#region

using System;

#endregion

namespace Bestmix.Domain.Dtos
{
  public class VersionInfo
  {
    public VersionInfo()
    {
    }

    public VersionInfo(
      string majorVersion, 
      string minorVersion, 
      string patchVersion, 
      DateTime deployedOn, 
      string environment)
    {
      MajorVersion = majorVersion;
      MinorVersion = minorVersion;
      PatchVersion = patchVersion;
      DeployedOn = deployedOn;
      Environment = environment;
    }

    public string MajorVersion { get; set; }

    public string MinorVersion { get; set; }

    public string PatchVersion { get; set; }

    public DateTime DeployedOn { get; set; }

    public string Environment { get; set; }
  }
}
