using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("LoginGui.v4")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Microsoft Corporation 2010-2013")]
[assembly: AssemblyProduct("LoginGui.v4")]
[assembly: AssemblyCopyright("Copyright © Microsoft Corporation 2010-2013")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: Guid("f359dc4c-094b-40b7-9bd3-40c395d8d2ce")]
[assembly: NeutralResourcesLanguage("en-US")]
[assembly: InternalsVisibleTo("Tests")]

// Version information for an assembly consists of the following four values:
// Major Version
// Minor Version 
// Build Number
// Revision
[assembly: AssemblyVersion("1.0.0.120")]
[assembly: AssemblyFileVersion("1.0.0.120")]
