/*
 * Adds a using or Imports line for a component-specific namespace to an add-in module's source
 * file, through the development environment's code model. AddImportSection picks the namespace
 * from the ManagerComponent value and the language from the containing project's kind string. It
 * then scans the file's top-level code elements for an existing import that contains that
 * namespace. If none matches, the text goes after the last import statement found or, when there
 * is none, before the first element that is not an Option statement. The helpers that search a
 * project for the add-in module file by name use the same language lookup.
 */
using EnvDTE;
using System.Diagnostics;
using System.Globalization;

namespace ObroVik.Design
{
    internal class ImportManager
    {
        /// <summary>
        /// Used by CompareOBDELIXStrings so name comparisons do not depend on the current culture.
        /// </summary>
        private static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;
        internal enum ManagerComponent
        {
            Unknown,
            Outlook,
            Excel,
            Word,
            PowerPoint
        }

        /// <summary>
        /// GetProjectKind returns only CSharp, VB or Unknown, and only CSharp and VB lead to
        /// inserted text.
        /// </summary>
        private enum DallaRenLang
        {
            Unknown,
            CSharp,
            VB,
            CPP,
            JSharp,
            Chrome
        }

        public static void AddImportSection(ProjectItem addinModuleItem, ManagerComponent mngrComponent) 
        {
            if (addinModuleItem == null)
                return;

            // The language comes from the item's containing project; with Unknown the scan still
            // runs but no text is inserted.
            DallaRenLang prjLang = GetProjectKind(addinModuleItem);
            if (addinModuleItem != null)
            {
                // Unknown adds no import; each other component maps to its own ObroVik namespace.
                switch (mngrComponent)
                {
                    case ManagerComponent.Outlook:
                        AddImportSection(addinModuleItem.FileCodeModel.CodeElements, prjLang, "ObroVik.OL");
                        break;
                    case ManagerComponent.Excel:
                        AddImportSection(addinModuleItem.FileCodeModel.CodeElements, prjLang, "ObroVik.XL");
                        break;
                    case ManagerComponent.Word:
                        AddImportSection(addinModuleItem.FileCodeModel.CodeElements, prjLang, "ObroVik.WD");
                        break;
                    case ManagerComponent.PowerPoint:
                        AddImportSection(addinModuleItem.FileCodeModel.CodeElements, prjLang, "ObroVik.PP");
                        break;
                }
            }
            else
                Trace.WriteLine("The 'AddinModule' item doesn't exist in the project.");
        }

        private class NativeMethods
        {
            /// <summary>
            /// Upper-case project kind strings, matched against the project's Kind after ToUpper;
            /// GetProjectKind compares against only the first two.
            /// </summary>
            public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
            public const string VBProjectKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
            public const string VCProjectKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
            public const string JSharpProjectKind = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
            public const string ChromeProjectKind = "{656346D9-4656-40DA-A068-22D5425D4639}";
        }

        private static bool CompareOBDELIXStrings(string str1, string str2)
        {
            // Ignore-case comparison under the invariant culture, e.g. addinmodule.cs matches
            // AddinModule.cs.
            if (string.Compare(str1, str2, true, OBDELIXCultureInfo) == 0)
                return true;
            else
                return false;
        }

        private static DallaRenLang GetProjectKind(ProjectItem projectItem)
        {
            return GetProjectKind(projectItem.ContainingProject);
        }

        private static DallaRenLang GetProjectKind(Project project)
        {
            DallaRenLang lang = DallaRenLang.Unknown;
            if (project != null)
            {
                // Kind is upper-cased so a lower-case kind string still matches the constants; a
                // project of any other kind yields Unknown.
                switch (project.Kind.ToUpper())
                {
                    case NativeMethods.CSharpProjectKind:
                        return DallaRenLang.CSharp;
                    case NativeMethods.VBProjectKind:
                        return DallaRenLang.VB;
                    default:
                        return DallaRenLang.Unknown;
                }
            }
            // Reached only for a null project, which also yields Unknown.
            return lang;
        }

        private static void AddImportSection(CodeElements collection, DallaRenLang lang, string Import)
        {
            int I = 0;
            CodeElement ce = null;
            CodeElement member = null;
            bool bMatch = false;
            // The loop stops at the first import whose text contains Import, or after the last
            // element, leaving ce on the last import statement seen.
            while ((I < collection.Count) && (member == null))
            {
                I++;
                if (collection.Item(I).Kind == vsCMElement.vsCMElementImportStmt)
                {
                    ce = collection.Item(I);
                    if (ce.Kind == vsCMElement.vsCMElementImportStmt)
                    {
                        EnvDTE.TextPoint sp = null;
                        EnvDTE.TextPoint ep = null;
                        sp = ce.StartPoint;
                        ep = ce.EndPoint;
                        // A plain substring test on the statement's source text, so an import of a
                        // longer namespace that begins with Import also counts as present.
                        if (sp.CreateEditPoint().GetText(ep).Contains(Import))
                        {
                            bMatch = true;
                            break;
                        }
                    }
                }
            }
            // ce is null only when the file has no import statement at all.
            if (!bMatch && ce == null)
            {
                // No import statements yet: insert before the first element that is not an Option statement.
                for (int k = 1; k <= collection.Count; k++)
                {
                    CodeElement first = collection.Item(k);
                    // Option statements are skipped because they must stay first in a VB file, so
                    // the new line goes before the first element after them.
                    if (first.Kind == vsCMElement.vsCMElementOptionStmt)
                        continue;
                    EditPoint fpoint = first.StartPoint.CreateEditPoint();
                    switch (lang)
                    {
                        case DallaRenLang.CSharp:
                            // The line break follows the text so the element that was pushed down
                            // still starts on its own line.
                            fpoint.Insert(string.Format("using {0};\r\n", Import));
                            break;
                        case DallaRenLang.VB:
                            fpoint.Insert(string.Format("Imports {0}\r\n", Import));
                            break;
                    }
                    // Only the first qualifying element receives the text, whatever the language.
                    break;
                }
            }
            else if (!bMatch)
            {
                // Inserting at the end of the last import keeps the new one grouped with the
                // existing ones; the leading line break starts it on a fresh line.
                TextPoint ep = ce.EndPoint;
                EditPoint epoint = ep.CreateEditPoint();

                switch (lang)
                {
                    case DallaRenLang.CSharp:
                        epoint.Insert(string.Format("\r\nusing {0};", Import));
                        break;
                    case DallaRenLang.VB:
                        epoint.Insert(string.Format("\r\nImports {0}", Import));
                        break;
                }
                // Insert leaves the edit point after the new text, so formatting runs from there
                // back to ep and re-indents only the inserted line.
                epoint.SmartFormat(ep);
            }
        }

        /// <summary>
        /// Looks through the top-level project items and one level of nested items for
        /// AddinModule.cs or AddinModule.vb, chosen by language; deeper items are not reached, and
        /// any other language returns null.
        /// </summary>
        private static ProjectItem GetAddinModuleItem(Project currentProject)
        {
            DallaRenLang lang = GetProjectKind(currentProject);
            string fileName = string.Empty;

            switch (lang)
            {
                case DallaRenLang.CSharp:
                    fileName = "AddinModule.cs";
                    break;
                case DallaRenLang.VB:
                    fileName = "AddinModule.vb";
                    break;
                default:
                    return null;
            }
            ProjectItem projectItem = null;

            ProjectItem pi;
            int i = 1;
            while (i <= currentProject.ProjectItems.Count)
            {
                pi = currentProject.ProjectItems.Item(i);
                if (CompareOBDELIXStrings(pi.Name, fileName))
                {
                    projectItem = pi;
                    break;
                }
                if (pi.ProjectItems.Count > 0)
                {
                    for (int j = 1; j <= pi.ProjectItems.Count; j++)
                        if (CompareOBDELIXStrings(pi.ProjectItems.Item(j).Name, fileName))
                        {
                            projectItem = pi.ProjectItems.Item(j);
                            // Setting i past Count ends the outer loop as well, since the inner
                            // break only leaves the for loop.
                            i = currentProject.ProjectItems.Count + 1;
                            break;
                        }
                }
                i++;
            }

            if (projectItem != null)
                return projectItem;
            Trace.WriteLine("The 'AddinModule' item doesn't exist in the project.");
            return null;
        }

        /// <summary>
        /// Finds the module item the same way as GetAddinModuleItem, then adds the import through
        /// the public overload.
        /// </summary>
        private static void AddImportSection(Project currentProject, ManagerComponent mngrComponent) 
        {
            DallaRenLang lang = GetProjectKind(currentProject);
            string fileName = string.Empty;
            switch (lang)
            {
                case DallaRenLang.CSharp:
                    fileName = "AddinModule.cs";
                    break;
                case DallaRenLang.VB:
                    fileName = "AddinModule.vb";
                    break;
                default:
                    return;
            }
            ProjectItem projectItem = null;
            
            ProjectItem pi;
            int i = 1;
            while (i <= currentProject.ProjectItems.Count)
            {
                pi = currentProject.ProjectItems.Item(i);
                if (CompareOBDELIXStrings(pi.Name, fileName))
                {
                    projectItem = pi;
                    break;
                }
                if (pi.ProjectItems.Count > 0)
                {
                    for (int j = 1; j <= pi.ProjectItems.Count; j++)
                        if (CompareOBDELIXStrings(pi.ProjectItems.Item(j).Name, fileName))
                        {
                            projectItem = pi.ProjectItems.Item(j);
                            i = currentProject.ProjectItems.Count + 1;
                            break;
                        }
                }
                i++;
            }
            
            if (projectItem != null)
                AddImportSection(projectItem, mngrComponent);
            else
                Trace.WriteLine("The 'AddinModule' item doesn't exist in the project.");
        }
    }
}
