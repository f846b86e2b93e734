using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("nodedV2")]
[assembly: AssemblyProduct("nodedV2")]
[assembly: AssemblyVersion("2.0.0.0")]
[assembly: AssemblyFileVersion("2.0.0.0")]
[assembly: InternalsVisibleTo("Tests")]
