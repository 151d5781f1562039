using System.Reflection;

// Company and product name the Application.UserAppDataPath folder, which the agent and the
// watchdog share:
// the watchdog reads the agent's logs beside its own.
[assembly: AssemblyTitle("Agent Watchdog")]
[assembly: AssemblyCompany("GalneZo")]
[assembly: AssemblyProduct("Acquisition Agent")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
