using System.Runtime.InteropServices;

// The following GUID is for the ID of the typelib if this project is exposed to COM

[assembly: Guid("7B4B4233-D3A3-4C7F-84E7-B68C2F72097F")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
