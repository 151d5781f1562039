using System.Reflection;

[assembly: AssemblyTitle("Agent.Common")]
[assembly: AssemblyCompany("GalneZo")]
[assembly: AssemblyProduct("Acquisition Agent")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
