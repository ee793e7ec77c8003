Imports System.Reflection
Imports System.Runtime.InteropServices

<Assembly: AssemblyTitle("$AssemblyName$")>
<Assembly: AssemblyDescription("")>
<Assembly: AssemblyProduct("$AssemblyName$")>
<Assembly: ComVisible(False)>
<Assembly: AssemblyVersion("1.0.0.0")>
<Assembly: AssemblyFileVersion("1.0.0.0")>
