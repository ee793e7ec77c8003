/*
 * Generates a WiX setup project for an add-in project and adds it to the open solution. It creates
 * a folder named after the project plus "Setup" beside the solution file and fills the
 * SetupProject text templates by string replacement. It writes Product.wxi, Product.wxs and
 * readme.txt there, then a .wixproj that compiles Product.wxs and references the add-in project.
 * Product.wxs includes Product.wxi, so every file is written before the project is added and the
 * solution saved.
 */
namespace ObroVik.SetupWizard
{
  using System;
  using System.IO;
  using System.Text;
  using System.Text.RegularExpressions;
  using EnvDTE;

  /// <summary>
  /// The package's "Create Setup project" command (cmdCreateMSI, cmdCreateSetup4VS2017Case): makes a
  /// WiX setup project for the add-in project from the SetupProject templates and adds it to the
  /// solution. The setup project "&lt;project&gt;Setup" goes beside the solution file: its project file
  /// references the add-in project, Product.wxs installs the add-in's primary output with its
  /// Office registration (Setup_wix, RegisterForCOM), Product.wxi holds the product settings
  /// (Product_wix), readme.txt the readme (readme_vdw).
  /// </summary>
  internal static class SetupWizardForm
  {
    public static void CreateSetupProject(Project project, uint targetFramework, ObroVik.Wizard.ServiceProvider serviceProvider)
    {
      var solution = project.DTE.Solution;
      var name = project.Name + "Setup";
      // Directory.CreateDirectory does nothing if the folder already exists, and the writes below
      // then overwrite the files of an earlier run.
      var folder = Path.Combine(Path.GetDirectoryName(solution.FullName), name);
      Directory.CreateDirectory(folder);

      // The add-in is installed for the current user; Office loads it from its registry key.
      var include = SetupProject.Product_wix.Replace("<#InstallScope#>", "<Property Id=\"ALLUSERS\" Value=\"2\" />\r\n  <Property Id=\"MSIINSTALLPERUSER\" Value=\"1\" />");
      File.WriteAllText(Path.Combine(folder, "Product.wxi"), include, Encoding.UTF8);

      // The $(var.<project>.TargetPath) variable comes from the ProjectReference in the .wixproj,
      // so the installed file follows the add-in's build output.
      var primaryOutput = "<Component Id=\"PrimaryOutput\" Guid=\"*\">\r\n          <File Id=\"PrimaryOutput\" Source=\"$(var." + project.Name + ".TargetPath)\" KeyPath=\"yes\" />\r\n        </Component>\r\n        "
        + SetupProject.RegisterForCOM.Replace("_OBROVIK__REGPROJECT_", project.Name + ".");
      var directories = SetupProject.Setup_wix
        .Replace("<?SearchProgramFiles?>", string.Empty)
        .Replace("<?Files?>", string.Empty)
        .Replace("<#Include(\"OutputGroupPrimaryOutput\")#>", primaryOutput);
      // An add-in has no desktop or menu shortcuts.
      directories = Regex.Replace(directories, "<#ShortcutsStart#>.*<#ShortcutsEnd#>", string.Empty, RegexOptions.Singleline);
      // This runs after the REGPROJECT replacement: for a project MyAddin, the marker
      // _OBROVIK__REGPROJECT_ becomes "MyAddin.", whereas running this general replacement first
      // would leave "MyAddinREGPROJECT_".
      directories = directories.Replace("_OBROVIK__", project.Name);
      var product = new StringBuilder();
      product.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
      product.Append("<Wix xmlns=\"http://schemas.microsoft.com/wix/2006/wi\">\r\n");
      // A new UpgradeCode is made on every run, so installers from setup projects created by two
      // runs are unrelated products to Windows Installer rather than upgrades of each other.
      product.AppendFormat("  <Product Id=\"*\" Name=\"{0}\" Language=\"1033\" Version=\"1.0.0.0\" Manufacturer=\"{0}\" UpgradeCode=\"{1}\">\r\n", project.Name, Guid.NewGuid().ToString("B").ToUpperInvariant());
      product.Append("    <Package InstallerVersion=\"200\" Compressed=\"yes\" />\r\n");
      product.Append("    <MediaTemplate EmbedCab=\"yes\" />\r\n");
      product.Append("    <?include Product.wxi ?>\r\n    ");
      product.Append(directories);
      product.Append("    <Feature Id=\"ProductFeature\" Title=\"" + project.Name + "\" Level=\"1\">\r\n");
      product.Append("      <ComponentRef Id=\"PrimaryOutput\" />\r\n");
      // This id must match a component in the expanded directory text, or WiX linking fails on an
      // unresolved reference.
      product.Append("      <ComponentRef Id=\"" + project.Name + ".Installation_Actions.TemporaryOLERegistrationForAddin_MDM\" />\r\n");
      product.Append("    </Feature>\r\n  </Product>\r\n</Wix>\r\n");
      File.WriteAllText(Path.Combine(folder, "Product.wxs"), product.ToString(), Encoding.UTF8);
      File.WriteAllText(Path.Combine(folder, "readme.txt"), SetupProject.readme_vdw, Encoding.UTF8);

      // The trailing separator makes the folder URI a directory, so the path is relative to its
      // inside: C:\Sol\MyAddinSetup and C:\Sol\MyAddin\MyAddin.csproj give
      // ..\MyAddin\MyAddin.csproj, with %20 unescaped back to spaces.
      var relative = Uri.UnescapeDataString(new Uri(folder + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(project.FullName)).ToString()).Replace('/', '\\');
      var wixproj = new StringBuilder();
      wixproj.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
      wixproj.Append("<Project ToolsVersion=\"15.0\" DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\r\n");
      wixproj.Append("  <PropertyGroup>\r\n");
      wixproj.AppendFormat("    <ProjectGuid>{0}</ProjectGuid>\r\n", Guid.NewGuid().ToString("B").ToUpperInvariant());
      wixproj.AppendFormat("    <OutputName>{0}</OutputName>\r\n", name);
      wixproj.Append("    <OutputType>Package</OutputType>\r\n");
      wixproj.Append("  </PropertyGroup>\r\n");
      wixproj.Append("  <ItemGroup>\r\n    <Compile Include=\"Product.wxs\" />\r\n  </ItemGroup>\r\n");
      wixproj.Append("  <ItemGroup>\r\n    <Content Include=\"Product.wxi\" />\r\n    <Content Include=\"readme.txt\" />\r\n  </ItemGroup>\r\n");
      wixproj.AppendFormat("  <ItemGroup>\r\n    <ProjectReference Include=\"{0}\">\r\n      <Name>{1}</Name>\r\n    </ProjectReference>\r\n  </ItemGroup>\r\n", relative, project.Name);
      // The condition skips the import where WixTargetsPath is undefined, so the project file
      // still loads.
      wixproj.Append("  <Import Project=\"$(WixTargetsPath)\" Condition=\"'$(WixTargetsPath)' != ''\" />\r\n");
      wixproj.Append("</Project>\r\n");
      var file = Path.Combine(folder, name + ".wixproj");
      File.WriteAllText(file, wixproj.ToString(), Encoding.UTF8);

      // With false, the project is added to the open solution instead of replacing it; SaveAs then
      // writes the solution file with the new entry.
      solution.AddFromFile(file, false);
      solution.SaveAs(solution.FullName);
    }
  }
}
