/*
 * Helpers for an IDTWizard that inspect and change the target project. CheckReference walks the
 * project's references through late-bound reflection; if that throws, it saves the solution and
 * searches Utilities.GetReferenceList instead. ProcessItemTemplate fills a template with
 * namespace, class name and fresh GUIDs, then writes it to disk. The AddProjectItem overloads add
 * files to the project, open them, save the project and report a wizardResult. The manifest
 * methods read or rewrite an XML loader manifest and swallow every error. The deferred designer
 * path shares autoOpenItem and itemDesignerTimer with the rest of the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using ObroVik.Projects.Common;
using System.Text;

namespace ObroVik.Wizard
{
    public partial class OBDELIXWizard17 : IDTWizard, IWin32Window
    {
        /// <summary>
        /// Returns true when a reference name starts with the base name of fileName, ignoring case.
        /// For example, "Foo.Interop.dll" becomes "Foo.Interop", which matches a reference named
        /// "Foo.Interop.Extra". The path of the first match goes into interops. The fallback branch
        /// compares case-sensitively with the current culture and adds nothing to interops.
        /// </summary>
        private bool CheckReference(Project project, string fileName, out ArrayList interops)
        {
            bool failed = false;
            bool result = false;
            interops = new ArrayList();
            // Dropping the extension lets a file name such as "X.dll" match a reference whose Name
            // has no extension.
            fileName = Path.GetFileNameWithoutExtension(fileName);
            try
            {
                // References, GetEnumerator, Name and Path are all reached by reflection, so any
                // exception on the way, including a null iterator from the failed cast, sets
                // failed and switches to the fallback.
                object vsProj = project.Object;
                object vsProjRef = vsProj.GetType().InvokeMember("References",
                    System.Reflection.BindingFlags.GetProperty, null, vsProj, null);

                if (vsProjRef != null)
                {
                    object vsRef = null;
                    var iter = vsProjRef.GetType().InvokeMember("GetEnumerator",
                        System.Reflection.BindingFlags.InvokeMethod, null, vsProjRef, null) as System.Collections.IEnumerator;
                    while (iter.MoveNext())
                    {
                        vsRef = iter.Current;
                        if (vsRef != null)
                        {
                            string value = (string)vsRef.GetType().InvokeMember("Name",
                                System.Reflection.BindingFlags.GetProperty, null, vsRef, null);

                            // The loop stops at the first match, so interops holds at most one
                            // path.
                            if (value.StartsWith(fileName, StringComparison.OrdinalIgnoreCase))
                            {
                                interops.Add((string)vsRef.GetType().InvokeMember("Path",
                                    System.Reflection.BindingFlags.GetProperty, null, vsRef, null));
                                result = true;
                                break;
                            }
                        }
                    }

                }
            }
            catch
            {
                failed = true;
            }

            // Runs only when the reflection path threw. The solution is saved before the reference
            // list is read.
            if (failed)
            {
                SaveSolution();
                var list = Utilities.GetReferenceList(project);
                foreach (string item in list)
                {
                    if (Path.GetFileNameWithoutExtension(item).StartsWith(fileName))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// DTE Properties is indexed from 1, so the loop runs from 1 to Count inclusive. If no
        /// DefaultNamespace property exists, projectName is used. Either value then goes through
        /// NormalizeItemName.
        /// </summary>
        private string GetProjectNamespace(string projectName, Project project)
        {
            var _namespace = projectName;
            for (int i = 1; i <= project.Properties.Count; i++)
            {
                if (project.Properties.Item(i).Name == "DefaultNamespace")
                {
                    _namespace = (string)project.Properties.Item(i).Value;
                    break;
                }
            }
            return NormalizeItemName(_namespace);
        }
        /// <summary>
        /// Only C#, VB.NET and F# are handled. For any other language, templateData stays unchanged
        /// and no file is written. Because templateData is passed by ref, the caller receives the
        /// substituted text.
        /// </summary>
        private void ProcessItemTemplate(DallaRenLang prjLang, string vsVersion, string className, string _namespace,
                                        string newItemName, string newItemLocation, ref string templateData)
        {
            switch (prjLang)
            {
                case DallaRenLang.CSharp:
                case DallaRenLang.VBNET:
                case DallaRenLang.FSharp:
                    {
                        templateData = templateData.Replace("$RootNamespaceLower$", _namespace.ToLower(CultureInfo.InvariantCulture));
                        templateData = templateData.Replace("$RootNamespace$", _namespace);
                        // Each of the three GUID tokens gets its own new GUID in uppercase "D"
                        // format. Replace swaps every occurrence of a token, so repeated uses of
                        // one token share one value.
                        templateData = templateData.Replace("$ClassGuid1$", Guid.NewGuid().ToString("D").ToUpper(CultureInfo.InvariantCulture));
                        templateData = templateData.Replace("$ClassGuid2$", Guid.NewGuid().ToString("D").ToUpper(CultureInfo.InvariantCulture));
                        templateData = templateData.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpper(CultureInfo.InvariantCulture));
                        templateData = templateData.Replace("$ClassName$", className);
                        // With namespace "MyAddin" and class "Connect", the ProgId becomes
                        // "MyAddin.Connect".
                        templateData = templateData.Replace("$ClassProgId$", _namespace + "." + className);
                        // The file is written as UTF-8 to newItemLocation combined with
                        // newItemName.
                        Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), templateData, Encoding.UTF8);
                        break;
                    }

            }
        }
        /// <summary>
        /// Adds the file and saves its containing project. Any exception is logged and shown
        /// through PackageLogger.LogAndMessage, and failure is returned. If only the save failed,
        /// theItem is already set.
        /// </summary>
        private wizardResult AddProjectItem(string fileName, ProjectItems projectItems, out ProjectItem theItem)
        {
            theItem = null;
            try
            {
                theItem = projectItems.AddFromFile(fileName);
                theItem.ContainingProject.Save(theItem.ContainingProject.FullName);
                return wizardResult.wizardResultSuccess;
            }
            catch (Exception ex)
            {
                PackageLogger.LogAndMessage(this, ex);
            }
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// Adds the file, then opens it in designer view (immediately or deferred) or in code view,
        /// and saves the project. Any failure is logged and turned into wizardResultFailure.
        /// </summary>
        private wizardResult AddProjectItem(string fileName, ProjectItems projectItems, bool activateDesigner, bool waitALittle)
        {
            try
            {
                ProjectItem theItem = projectItems.AddFromFile(fileName);
                if (activateDesigner)
                    if (waitALittle)
                    {
                        // The deferred open stores the item in the shared autoOpenItem field and
                        // starts itemDesignerTimer. A second deferred call before the timer fires
                        // overwrites the stored item.
                        autoOpenItem = theItem;
                        itemDesignerTimer.Enabled = true;
                    }
                    else
                    {
                        theItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                    }
                else
                {
                    theItem.Open(EnvDTE.Constants.vsViewKindCode).Activate();
                }
                projectItems.ContainingProject.Save(projectItems.ContainingProject.FullName);
                return wizardResult.wizardResultSuccess;
            }
            catch (Exception ex)
            {
                PackageLogger.LogAndMessage(this, ex);
            }
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// Nests designerFileName under the parent item. The parent is the item that gets opened,
        /// in designer or code view, and its project is saved.
        /// </summary>
        private wizardResult AddProjectItem(ProjectItem theParentItem, string designerFileName, bool activateDesigner, bool waitALittle)
        {
            try
            {
                theParentItem.ProjectItems.AddFromFile(designerFileName);
                if (activateDesigner)
                    if (waitALittle)
                    {
                        autoOpenItem = theParentItem;
                        itemDesignerTimer.Enabled = true;
                    }
                    else
                    {
                        theParentItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                    }
                else
                {
                    theParentItem.Open(EnvDTE.Constants.vsViewKindCode).Activate();
                }
                theParentItem.ContainingProject.Save(theParentItem.ContainingProject.FullName);
                return wizardResult.wizardResultSuccess;
            }
            catch (Exception ex)
            {
                PackageLogger.LogAndMessage(this, ex);
            }
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// Returns Unknown when the manifest cannot be loaded or has no root element. A root with
        /// no loaderSettings, no minOfficeVersionSupported attribute or an unlisted value yields
        /// VersionNeutral. For example, "15" maps to Office2013, while "13" stays VersionNeutral.
        /// </summary>
        private SupportedOfficeVersion GetPIAsVersionFromManifest(string loaderManifest)
        {
            XmlTextReader reader = null;
            XmlDocument doc = new XmlDocument();
            SupportedOfficeVersion version = SupportedOfficeVersion.Unknown;
            try
            {
                try
                {
                    reader = new XmlTextReader(loaderManifest);
                    // A null XmlResolver stops the reader from fetching external DTDs or entities.
                    reader.XmlResolver = null;
                    doc.Load(reader);
                }
                finally
                {
                    // The reader is closed in finally, so the file handle is released even when
                    // Load throws.
                    if (reader != null)
                        reader.Close();
                }
                XmlElement root = doc.DocumentElement;
                if (root != null)
                {
                    version = SupportedOfficeVersion.VersionNeutral;
                    XmlElement element = root["loaderSettings"];
                    if (element != null)
                    {
                        XmlAttribute attr = element.Attributes["minOfficeVersionSupported"];
                        if (attr != null)
                        {
                            // Matching is exact string comparison, so values such as " 15" or
                            // "15.0" fall through to VersionNeutral.
                            switch (attr.Value)
                            {
                                case "10":
                                    version = SupportedOfficeVersion.OfficeXP;
                                    break;
                                case "11":
                                    version = SupportedOfficeVersion.Office2003;
                                    break;
                                case "12":
                                    version = SupportedOfficeVersion.Office2007;
                                    break;
                                case "14":
                                    version = SupportedOfficeVersion.Office2010;
                                    break;
                                case "15":
                                    version = SupportedOfficeVersion.Office2013;
                                    break;
                                case "16":
                                    version = SupportedOfficeVersion.Office2016_2021;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
            return version;
        }
        /// <summary>
        /// Sets the xllClass attribute on the root's assemblyIdentity child, creating the attribute
        /// if absent, then rewrites the whole file. Every exception is swallowed, so the caller
        /// cannot tell whether the change was written.
        /// </summary>
        private void SetXllClassNameInManifest(string loaderManifest, string className)
        {
            XmlTextReader reader = null;
            XmlDocument doc = new XmlDocument();
            try
            {
                try
                {
                    reader = new XmlTextReader(loaderManifest);
                    reader.XmlResolver = null;
                    doc.Load(reader);
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
                // The file is written back even when the root or assemblyIdentity is missing; it
                // is then only reformatted.
                XmlElement root = doc.DocumentElement;
                if (root != null)
                {
                    XmlElement element = root["assemblyIdentity"];
                    if (element != null)
                    {
                        XmlAttribute attr = element.Attributes["xllClass"];
                        if (attr != null)
                        {
                            attr.Value = className;
                        }
                        else
                        {
                            attr = doc.CreateAttribute("xllClass");
                            attr.Value = className;
                            element.Attributes.Append(attr);
                        }

                    }

                }
                XmlTextWriter writer = null;
                try
                {
                    // XmlTextWriter overwrites the manifest with indented UTF-8 output. The writer
                    // is closed in finally, even when WriteTo throws.
                    writer = new XmlTextWriter(loaderManifest, Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;
                    doc.WriteTo(writer);
                    writer.Flush();
                }
                finally
                {
                    if (writer != null)
                        writer.Close();
                }
            }
            catch
            {
            }
        }

    }
}
