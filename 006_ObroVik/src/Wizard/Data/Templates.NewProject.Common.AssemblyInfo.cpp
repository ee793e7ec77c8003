#include "stdafx.h"

using namespace System::Reflection;
using namespace System::Runtime::InteropServices;

[assembly:AssemblyTitleAttribute("$AssemblyName$")];
[assembly:AssemblyProductAttribute("$AssemblyName$")];
[assembly:ComVisible(false)];
[assembly:AssemblyVersionAttribute("1.0.0.0")];
