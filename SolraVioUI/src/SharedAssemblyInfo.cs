using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyCompany("Dravoto LTD")]
[assembly: AssemblyProduct("AlsaTix")]
[assembly: AssemblyCopyright("Copyright © Dravoto LTD 2011 Rev.4")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyVersion("1.0.8.0")]
[assembly: AssemblyFileVersion("1.0.8.0")]

[assembly: ComVisible(false)]
[assembly: CLSCompliant(false)]
