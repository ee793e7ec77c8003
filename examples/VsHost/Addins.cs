// VsHost: built add-in projects for the package's Register/Unregister commands, as the product's
// new-project wizard leaves them and Visual Studio builds them. Each is a C# project with a Loader folder
// (the loader manifest as the wizard writes it; the native loaders adxloader.dll / adxloader64.dll are not
// in this tree: the resource-only stand-ins of stubs/loader) and a
// built bin/Debug/<name>.dll, made with Reflection.Emit, whose add-in module derives from
// ObroVik.MSO.OBDELIXAddinModule; the bin folder holds the runtime assemblies the project references
// (copy-local), as a build leaves them.
//
//   VsHost.exe addin addin|rtd|smarttag [<parent folder>]   makes the project, prints its folder
//
//   addin     MyAddin<n>: the add-in module (Excel and Word)
//   rtd       MyRtdAddin: the add-in module and an RTD server module (ObroVik.RTD.ADXRTDServerModule)
//   smarttag  MySmartTagAddin: the add-in module and a smart tag module with its recognizer and action
//             (ObroVik.SmartTag.OBDELIXSmartTagModule, ...RecognizerImpl, ...ActionImpl)
//
// Then: VsHost.exe run cmdRegisterInVisualStudio <folder>, VsHost.exe run cmdUnregisterFromVisualStudio <folder>.
// The project the other verbs make without a folder (MyAddin1, Program.MakeAddinProject) is made the same way.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace VsHost
{
    internal static partial class Program
    {
        private static int MakeAddin(string kind, string parent)
        {
            string name;
            string references;
            switch (kind)
            {
                case "addin": name = "MyAddin"; references = "ObroVik.MSO.2005"; break;
                case "rtd": name = "MyRtdAddin"; references = "ObroVik.MSO.2005;ObroVik.RTD.2005"; break;
                case "smarttag": name = "MySmartTagAddin"; references = "ObroVik.MSO.2005;ObroVik.SmartTag.2005"; break;
                default:
                    Console.WriteLine("unknown add-in kind: " + kind + " (addin, rtd or smarttag)");
                    return 2;
            }
            string folder = Path.Combine(parent ?? Path.Combine(Path.GetTempPath(), "VsHost"), name);
            MakeProject(folder, name, references, typeof(ObroVik.MSO.OBDELIXAddinModule), "// Built into bin/Debug/" + name + ".dll by VsHost.\r\n", (module, addinModule) =>
            {
                if (kind == "rtd")
                    DefineComClass(module, name + ".RTDServerModule", typeof(ObroVik.RTD.ADXRTDServerModule), null);
                if (kind == "smarttag")
                    DefineSmartTagClasses(module, name, DefineComClass(module, name + ".SmartTagModule", typeof(ObroVik.SmartTag.OBDELIXSmartTagModule), null));
            });
            Console.WriteLine(folder);
            return 0;
        }

        // Makes the built project <folder>/<name>.csproj: the Loader folder with the loader stand-ins and
        // the manifest, AddinModule.cs with the given code, and bin/Debug/<name>.dll, whose <name>.AddinModule
        // derives from moduleType, with the classes defineMore adds; the runtime it references is copied local.
        private static void MakeProject(string folder, string name, string references, Type moduleType, string code, Action<ModuleBuilder, Type> defineMore)
        {
            string bin = Path.Combine(folder, "bin", "Debug");
            Directory.CreateDirectory(Path.Combine(folder, "Loader"));
            Directory.CreateDirectory(bin);
            foreach (var loader in new[] { "adxloader.dll", "adxloader64.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, loader), Path.Combine(folder, "Loader", loader), true);
            File.WriteAllText(Path.Combine(folder, "Loader", "adxloader.dll.manifest"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<configuration>\r\n  <assemblyIdentity name=\"" + name +
                "\" />\r\n  <loaderSettings generateLogFile=\"true\" shadowCopyEnabled=\"false\" privileges=\"user\" />\r\n</configuration>\r\n");

            WriteProjectFile(folder, name, references);
            File.WriteAllText(Path.Combine(folder, "AddinModule.cs"), code);

            // The runtime the project references, copied beside its output as a build does.
            CopyLocal(typeof(ObroVik.MSO.OBDELIXAddinModule).Assembly, bin);
            if (references.Contains("ObroVik.SmartTag.2005"))
                CopyLocal(typeof(ObroVik.SmartTag.OBDELIXSmartTagModule).Assembly, bin);

            var assemblyName = new AssemblyName(name) { Version = new Version(1, 0, 0, 0) };
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Save, bin);
            var module = builder.DefineDynamicModule(name, name + ".dll");
            defineMore(module, DefineAddinModule(module, name, moduleType));
            builder.Save(name + ".dll");
        }

        // The smart tag recognizer and action of a smart tag module, as the smart tag project template has them.
        private static void DefineSmartTagClasses(ModuleBuilder module, string name, Type smartTagModule)
        {
            DefineComClass(module, name + ".SmartTagRecognizer", typeof(ObroVik.SmartTag.OBDELIXSmartTagRecognizerImpl), smartTagModule);
            DefineComClass(module, name + ".SmartTagAction", typeof(ObroVik.SmartTag.OBDELIXSmartTagActionImpl), smartTagModule);
        }

        // With its .dll.config, which a build copies as a related file, and on Linux the stand-ins for the
        // Windows DLLs that its dllmap names, so that a process loading it from here (regasm) reaches them.
        private static void CopyLocal(Assembly assembly, string bin)
        {
            File.Copy(assembly.Location, Path.Combine(bin, Path.GetFileName(assembly.Location)), true);
            string config = assembly.Location + ".config";
            if (!File.Exists(config))
                return;
            File.Copy(config, Path.Combine(bin, Path.GetFileName(config)), true);
            foreach (string target in XDocument.Load(config).Root.Elements("dllmap").Select(map => (string)map.Attribute("target")).Distinct())
                if (File.Exists(Path.Combine(Path.GetDirectoryName(config), target)))
                    File.Copy(Path.Combine(Path.GetDirectoryName(config), target), Path.Combine(bin, target), true);
        }

        // public class <name>.AddinModule : baseType; an add-in module gets its designer's settings in the constructor.
        private static Type DefineAddinModule(ModuleBuilder module, string name, Type baseType)
        {
            var type = module.DefineType(name + ".AddinModule", TypeAttributes.Public | TypeAttributes.Class, baseType);
            SetComAttributes(type, name + ".AddinModule");
            var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, baseType.GetConstructor(Type.EmptyTypes));
            if (baseType == typeof(ObroVik.MSO.OBDELIXAddinModule))
            {
                SetProperty(il, baseType, "AddinName", name);
                SetProperty(il, baseType, "Description", name + " (built by VsHost)");
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldc_I4, (int)(ObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel | ObroVik.MSO.OBDELIXOfficeHostApp.ohaWord));
                il.Emit(OpCodes.Call, baseType.GetProperty("SupportedApps").GetSetMethod());
            }
            il.Emit(OpCodes.Ret);
            return type.CreateType();
        }

        private static void SetProperty(ILGenerator il, Type type, string property, string value)
        {
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, value);
            il.Emit(OpCodes.Call, type.GetProperty(property).GetSetMethod());
        }

        // A public COM class deriving from baseType. With moduleType, its constructor is
        // base(typeof(moduleType)), as a smart tag recognizer's or action's is.
        private static Type DefineComClass(ModuleBuilder module, string fullName, Type baseType, Type moduleType)
        {
            var type = module.DefineType(fullName, TypeAttributes.Public | TypeAttributes.Class, baseType);
            SetComAttributes(type, fullName);
            var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            if (moduleType == null)
                il.Emit(OpCodes.Call, baseType.GetConstructor(Type.EmptyTypes));
            else
            {
                il.Emit(OpCodes.Ldtoken, moduleType);
                il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
                il.Emit(OpCodes.Call, baseType.GetConstructor(new[] { typeof(Type) }));
            }
            il.Emit(OpCodes.Ret);
            return type.CreateType();
        }

        // [ComVisible(true), Guid(<from the name>), ProgId(progId)]
        private static void SetComAttributes(TypeBuilder type, string progId)
        {
            var guid = new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(progId)));
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(ComVisibleAttribute).GetConstructor(new[] { typeof(bool) }), new object[] { true }));
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(GuidAttribute).GetConstructor(new[] { typeof(string) }), new object[] { guid.ToString().ToUpperInvariant() }));
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(ProgIdAttribute).GetConstructor(new[] { typeof(string) }), new object[] { progId }));
        }

        // The project file the product's new-project wizard writes, with the given references.
        private static void WriteProjectFile(string folder, string name, string references)
        {
            string referenceItems = string.Empty;
            foreach (string reference in references.Split(';'))
                referenceItems += "    <Reference Include=\"" + reference + "\" />\r\n";
            File.WriteAllText(Path.Combine(folder, name + ".csproj"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<Project ToolsVersion=""15.0"" xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"">
  <PropertyGroup>
    <OutputType>Library</OutputType>
    <RootNamespace>" + name + @"</RootNamespace>
    <AssemblyName>" + name + @"</AssemblyName>
    <TargetFrameworkVersion>v4.8</TargetFrameworkVersion>
    <OutputPath>bin\Debug\</OutputPath>
  </PropertyGroup>
  <ItemGroup>
" + referenceItems + @"    <Reference Include=""System"" />
  </ItemGroup>
  <ItemGroup>
    <Compile Include=""AddinModule.cs"" />
  </ItemGroup>
  <ItemGroup>
    <Folder Include=""Loader\"" />
  </ItemGroup>
</Project>
");
        }
    }
}
