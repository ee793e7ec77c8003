using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;

namespace ObroVik.Wizard
{
    /// <summary>
    /// The application manifest's file list, as ManifestEngine fills it: every file of the
    /// application folder (managed assemblies as assembly references, other files as file
    /// references), the entry point, and the hashes and sizes of the files.
    /// </summary>
    internal static class AppManifest
    {
        internal delegate void LockedFileReporter(string filePath);

        public static void AddReferences(ApplicationManifest manifest, bool recurse, string fromDirectory, List<string> filesToIgnore, LockedFileReporter lockedFileReporter, string searchPattern, string excludePattern, string includePattern, ArrayList errors)
        {
            string root = Path.GetFullPath(fromDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (string file in Directory.GetFiles(root, "*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                string relative = file.Substring(root.Length);
                if (filesToIgnore != null && filesToIgnore.Exists(f => string.Equals(f, relative, StringComparison.OrdinalIgnoreCase)))
                    continue;
                if (relative.EndsWith(".manifest", StringComparison.OrdinalIgnoreCase) || relative.EndsWith(".application", StringComparison.OrdinalIgnoreCase))
                    continue;
                try
                {
                    using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read)) { }
                }
                catch (IOException)
                {
                    if (lockedFileReporter != null)
                        lockedFileReporter(file);
                    continue;
                }
                string targetPath = relative.Replace(Path.DirectorySeparatorChar, '\\');
                if (IsAssembly(file))
                {
                    AssemblyReference reference = new AssemblyReference(file);
                    reference.TargetPath = targetPath;
                    // The identity from the assembly's own name, as mage writes it: MSBuild's metadata
                    // reader fails on Mono (GetModuleHandleW), and UpdateFileInfo then leaves the
                    // reference without identity, hash and size.
                    AssemblyName name = AssemblyName.GetAssemblyName(file);
                    byte[] token = name.GetPublicKeyToken();
                    reference.AssemblyIdentity = new AssemblyIdentity(name.Name, name.Version.ToString(),
                        token != null && token.Length > 0 ? BitConverter.ToString(token).Replace("-", "").ToLowerInvariant() : null,
                        string.IsNullOrEmpty(name.CultureName) ? "neutral" : name.CultureName, name.ProcessorArchitecture.ToString().ToLowerInvariant());
                    manifest.AssemblyReferences.Add(reference);
                }
                else
                {
                    FileReference reference = new FileReference(file);
                    reference.TargetPath = targetPath;
                    manifest.FileReferences.Add(reference);
                }
            }
        }

        /// <summary>
        /// Makes the first .exe reference the entry point.
        /// </summary>
        public static void SetSpecialFiles(ApplicationManifest manifest)
        {
            foreach (AssemblyReference reference in manifest.AssemblyReferences)
            {
                if (reference.TargetPath != null && reference.TargetPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    manifest.EntryPoint = reference;
                    break;
                }
            }
        }

        /// <summary>
        /// Resolves the references against the folder and fills in their hashes and sizes.
        /// </summary>
        public static void UpdateReferenceInfo(ApplicationManifest manifest, string fromDirectory, string[] searchPaths, ArrayList errors)
        {
            if (!string.IsNullOrEmpty(fromDirectory))
                manifest.ResolveFiles(new string[] { fromDirectory });
            else
                manifest.ResolveFiles();
            manifest.UpdateFileInfo();
        }

        private static bool IsAssembly(string file)
        {
            try
            {
                AssemblyName.GetAssemblyName(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
