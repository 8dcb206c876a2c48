using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("SYMERA.Quavelio")]
[assembly: AssemblyDescription("Składanie i weryfikacja podpisów elektronicznych XAdES")]
[assembly: AssemblyCompany("BRILADOR Misanor")]
[assembly: AssemblyProduct("SYMERA QuaveLio")]
[assembly: AssemblyCopyright("Copyright © BRILADOR Misanor")]
[assembly: ComVisible(false)]
[assembly: InternalsVisibleTo("CyvoDor.Tests")]
[assembly: AssemblyVersion("1.1.0.0")]
[assembly: AssemblyFileVersion("1.1.0.0")]
