using System.Reflection;

// NorrorelApplication.SetCurrentApplication reads the application's version from this assembly's product version
// (GenerateAssemblyInfo is off, so nothing else gives it one): the version the launcher installs when a tenant names
// none (LaunchFlowManager's fixed BuildVersion). The error report sends its major.minor, the API client sends it as
// ApplicationVersion and compares it with the server's.
[assembly: AssemblyInformationalVersion("4.34.520-dev")]
