/*
 * Builds and updates ClickOnce application and deployment manifests with the MSBuild
 * ManifestUtilities types, and defines attributes that mark fields as command arguments. Each
 * Generate method creates a fresh manifest and fills in defaults for a missing name, version or
 * processor. It then passes everything to the matching Update method. The Update methods apply
 * only the arguments that are set, so they can also be run again on an existing manifest.
 * UpdateDeploymentManifest links the deployment manifest to an application manifest first and only
 * then applies any code base override. Failures are reported through
 * OBDELIXClickOnceGenerator.ThrowErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Reflection;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
using ObroVik.Projects.Common;

namespace ObroVik.Wizard
{
    class ManifestEngine
    {
        /// <summary>
        /// Culture written into either assembly identity when it has none, so running an update
        /// again never replaces a culture that is already set.
        /// </summary>
        const string defaultCulture = "neutral";
        static Version defaultVersion;

        static ManifestEngine()
        {
            ManifestEngine.defaultVersion = new Version(1, 0, 0, 0);
        }

        public ManifestEngine()
        {
        }

        /// <summary>
        /// An Undefined trust level becomes FullTrust here, so a manifest built through this path
        /// always gets a TrustInfo, while UpdateApplicationManifest alone would leave trust
        /// untouched.
        /// </summary>
        public static ApplicationManifest GenerateApplicationManifest(List<string> filesToIgnore, string appName, Version version, Processors processor, Command.TrustLevels trustLevel, string fromDirectory, string iconFile)
        {
            ApplicationManifest appmanifest = new ApplicationManifest();

            if (trustLevel == Command.TrustLevels.Undefined)
                trustLevel = Command.TrustLevels.FullTrust;
            if (appName == null)
                appName = "New Application";
            if (version == null)
                version = defaultVersion;
            if (processor == Processors.Undefined)
                processor = Processors.msil;

            // Starts the icon out empty; a non-empty iconFile argument replaces it during the
            // update.
            appmanifest.IconFile = "";

            UpdateApplicationManifest(filesToIgnore, appmanifest, appName, version, processor, trustLevel, fromDirectory, iconFile);

            return appmanifest;
        }

        public static DeployManifest GenerateDeploymentManifest(string deploymentManifestPath,
            string appName,
            Version version, 
            Processors processor,
            ApplicationManifest applicationManifest,
            string applicationManifestPath,
            string appCodeBase,
            string appProviderUrl,
            string minVersion,
            TriStateBool install, 
            string publisher,
            string runAfterInstalling,
            string supportUrl)
        {
            DeployManifest manifest = new DeployManifest();

            // The Undefined value itself is still passed to UpdateDeploymentManifest, which skips
            // its install branch for Undefined, so these settings are the ones that remain.
            if (install == TriStateBool.Undefined) // same as True
            {
                manifest.Install = true;
                manifest.UpdateEnabled = true;
                manifest.UpdateMode = UpdateMode.Foreground;
            }
            else
            {
                manifest.Install = false;
            }

            manifest.Publisher = publisher;

            if (appName == null)
                appName = "New Application";
            if (version == null)
                version = defaultVersion;
            if (processor == Processors.Undefined)
                processor = Processors.msil;
            // Turning null into an empty string means the update always writes DeploymentUrl, so a
            // fresh manifest ends up with an empty URL rather than an unset one.
            if (appProviderUrl == null)
                appProviderUrl = "";

            UpdateDeploymentManifest(manifest, deploymentManifestPath, appName, version, processor, applicationManifest, applicationManifestPath, appCodeBase, appProviderUrl, minVersion, install, publisher, runAfterInstalling, supportUrl);

            return manifest;
        }

        /// <summary>
        /// Passed to AppManifest.AddReferences as its LockedFileReporter callback, turning each
        /// locked file found during the directory scan into a LockedFile error.
        /// </summary>
        public static void LockedFileReporter(string filePath)
        {
            OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.LockedFile, filePath);
        }

        /// <summary>
        /// Runs after SetApplicationManifestReference, so a code base overrides the relative target
        /// path computed there for the first reference; with no references, one is created. A null
        /// manifest is ignored.
        /// </summary>
        static void SetApplicationCodeBase(DeployManifest deploymentManifest, string appCodeBase)
        {
            if (deploymentManifest != null)
            {
                AssemblyReferenceCollection refs = deploymentManifest.AssemblyReferences;
                AssemblyReference refMain = null;
                if (refs.Count > 0)
                {
                    refMain = refs[0];
                    refMain.TargetPath = appCodeBase;
                }
                else
                {
                    refMain = new AssemblyReference(appCodeBase);
                    refMain.TargetPath = appCodeBase;
                    refs.Add(refMain);
                }
            }
        }

        /// <summary>
        /// Replaces every assembly reference with a single reference to the application manifest
        /// and makes it the entry point.
        /// </summary>
        static void SetApplicationManifestReference(DeployManifest deploymentManifest, string deploymentManifestPath, ApplicationManifest applicationManifest, string applicationManifestPath)
        {
            if (deploymentManifest == null || applicationManifest == null ||
                deploymentManifestPath == null || applicationManifestPath == null)
            {
                // The return stops the remaining steps from running on null input if the error
                // call comes back.
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InternalError);
                return;
            }

            // Relative paths are resolved against the current directory so that the directory
            // names compared below are both full paths.
            if (!Path.IsPathRooted(deploymentManifestPath))
                deploymentManifestPath = Path.Combine(Environment.CurrentDirectory, deploymentManifestPath);
            if (!Path.IsPathRooted(applicationManifestPath))
                applicationManifestPath = Path.Combine(Environment.CurrentDirectory, applicationManifestPath);

            string depDir = Path.GetDirectoryName(deploymentManifestPath);
            string appDir = Path.GetDirectoryName(applicationManifestPath);

            // Fallback target path "version\name.manifest", used when the application manifest
            // does not sit under the deployment manifest's directory.
            string appTargetPath = applicationManifest.AssemblyIdentity.Version +
                @"\" + applicationManifest.AssemblyIdentity.Name + ".manifest";
            if (appDir.StartsWith(depDir))
            {
                appTargetPath = applicationManifestPath.Substring(depDir.Length);
                if (appTargetPath.StartsWith(@"\"))
                {
                    appTargetPath = appTargetPath.Substring(1);	// get rid of the leading '\'
                }
            }
            

            AssemblyReference reference = new AssemblyReference(applicationManifestPath);
            reference.AssemblyIdentity = applicationManifest.AssemblyIdentity;
            deploymentManifest.AssemblyReferences.Clear();
            deploymentManifest.AssemblyReferences.Add(reference);
            deploymentManifest.EntryPoint = reference;

            // These run while the reference still holds the full file path, so the file can be
            // located and its information refreshed; the relative target path is assigned only
            // afterwards.
            deploymentManifest.ResolveFiles();
            deploymentManifest.UpdateFileInfo();

            reference.TargetPath = appTargetPath;
        }

        /// <summary>
        /// Undefined leaves any existing TrustInfo as it is. FullTrust only sets the flag, and any
        /// other level uses its enum member name as the zone name for the computed permission set.
        /// </summary>
        static void SetTrustLevel(ApplicationManifest manifest, Command.TrustLevels trustLevel)
        {
            if (trustLevel != Command.TrustLevels.Undefined)
            {
                TrustInfo trustInfo = new TrustInfo();

                manifest.TrustInfo = trustInfo;

                if (trustLevel == Command.TrustLevels.FullTrust)
                {
                    trustInfo.IsFullTrust = true;
                    return;
                }

                PermissionSet ps = SecurityUtilities.ComputeZonePermissionSet(trustLevel.ToString(), null, null);

                trustInfo.PermissionSet = ps;
                trustInfo.IsFullTrust = false;
            }
        }

        /// <summary>
        /// Null or Undefined arguments leave the matching manifest values unchanged. An iconFile
        /// equal to "&lt;empty&gt;" clears the icon. A non-null fromDirectory rebuilds the
        /// reference lists from that directory, skipping filesToIgnore; a null one only refreshes
        /// the existing references against an empty base path.
        /// </summary>
        public static void UpdateApplicationManifest(List<string> filesToIgnore, ApplicationManifest manifest, string appName, Version version, Processors processor, Command.TrustLevels trustLevel, string fromDirectory, string iconFile)
        {
            if (appName != null)
                manifest.AssemblyIdentity.Name = appName;
            if (version != null)
                manifest.AssemblyIdentity.Version = version.ToString();
            if (processor != Processors.Undefined)
                manifest.AssemblyIdentity.ProcessorArchitecture = processor.ToString();

            // idempotent: set default culture only if missing
            if (manifest.AssemblyIdentity.Culture == null ||
                manifest.AssemblyIdentity.Culture.Length == 0)
                manifest.AssemblyIdentity.Culture = defaultCulture;

            if (trustLevel != Command.TrustLevels.Undefined)
                SetTrustLevel(manifest, trustLevel);

            if (!String.IsNullOrEmpty(iconFile))
            {
                if (Utilities.CompareOBDELIXStrings(iconFile, "<empty>"))
                    manifest.IconFile = "";
                else
                    manifest.IconFile = iconFile;
            }

            if (fromDirectory != null)
            {
                // Both lists are cleared first so that scanning the directory does not add entries
                // alongside the old ones.
                manifest.FileReferences.Clear();
                manifest.AssemblyReferences.Clear();
                AppManifest.AddReferences(manifest, true, fromDirectory, filesToIgnore, new AppManifest.LockedFileReporter(ManifestEngine.LockedFileReporter), null, null, null, new System.Collections.ArrayList());
                AppManifest.SetSpecialFiles(manifest);
                AppManifest.UpdateReferenceInfo(manifest, fromDirectory, null, null);
            }
            else
                AppManifest.UpdateReferenceInfo(manifest, String.Empty, null, null);
        }

        /// <summary>
        /// Install False turns installation off and allows URL activation. True turns it on,
        /// enables foreground updates and disallows URL activation only when runAfterInstalling
        /// matches "no". Undefined changes none of these.
        /// </summary>
        public static void UpdateDeploymentManifest(DeployManifest manifest, 
            string deploymentManifestPath,
            string appName,
            Version version, 
            Processors processor,
            ApplicationManifest applicationManifest,
            string applicationManifestPath,
            string appCodeBase,
            string appProviderUrl,
            string minVersion,
            TriStateBool install,
            string publisher,
            string runAfterInstalling,
            string supportUrl)
        {
            if (install != TriStateBool.Undefined)
            {
                if (install == TriStateBool.False)
                {
                    manifest.Install = false;
                    manifest.DisallowUrlActivation = false;
                }
                else
                {
                    manifest.Install = true;
                    if (Utilities.CompareOBDELIXStrings(runAfterInstalling, "no"))
                        manifest.DisallowUrlActivation = true;
                    else
                        manifest.DisallowUrlActivation = false;
                    manifest.UpdateEnabled = true;
                    manifest.UpdateMode = UpdateMode.Foreground;
                }
            }

            manifest.Publisher = publisher;
            // File extension mapping is switched on for every update, whatever the arguments are.
            manifest.MapFileExtensions = true;

            if (appName != null)
            {
                manifest.AssemblyIdentity.Name = appName;
                // A trailing ".app" is dropped for the product name: "Tool.app" gives "Tool",
                // while a bare ".app" of length 4 is kept unchanged.
                if (appName.EndsWith(".app") && appName.Length > 4)
                    manifest.Product = appName.Substring(0, appName.Length - 4);
                else
                    manifest.Product = appName;
            }

            // Publisher falls back to the product name; when appName is null, this uses whatever
            // Product the manifest already holds.
            if (String.IsNullOrEmpty(manifest.Publisher))
                manifest.Publisher = manifest.Product;

            if (version != null)
                manifest.AssemblyIdentity.Version = version.ToString();
            if (processor != Processors.Undefined)
                manifest.AssemblyIdentity.ProcessorArchitecture = processor.ToString();

            // idempotent: set default culture only if missing
            if (manifest.AssemblyIdentity.Culture == null ||
                manifest.AssemblyIdentity.Culture.Length == 0)
                manifest.AssemblyIdentity.Culture = defaultCulture;

            if (appProviderUrl != null)
                manifest.DeploymentUrl = appProviderUrl;

            // The "<empty>" marker leaves SupportUrl as it is; any other value is written as
            // given.
            if (!Utilities.CompareOBDELIXStrings(supportUrl, "<empty>"))
            manifest.SupportUrl = supportUrl;

            // Null leaves the minimum version alone and an empty string clears it. A non-empty
            // value sets it and also forces Install to true, overriding an install value of False.
            if (minVersion != null)
            {
                if (minVersion != String.Empty)
                {
                    manifest.Install = true;
                    manifest.MinimumRequiredVersion = minVersion;
                }
                else
                    manifest.MinimumRequiredVersion = null;
            }

            // The application manifest reference is set before the code base, because
            // SetApplicationCodeBase rewrites the first reference that this step creates.
            if (applicationManifest != null)
                SetApplicationManifestReference(manifest, deploymentManifestPath, applicationManifest, applicationManifestPath);

            if (appCodeBase != null)
                SetApplicationCodeBase(manifest, appCodeBase);
        }
    }

    /// <summary>
    /// Metadata attribute for describing arguments accepted by a program or command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    class CommandArgumentAttribute : System.Attribute
    {
        /// <summary>
        /// A null name means the default name is in use, as reported by DefaultLongName and
        /// DefaultShortName.
        /// </summary>
        string longName;
        string shortName;
        CommandArgumentType type;

        /// <summary>
        /// Without an explicit type, an argument is treated as AtMostOnce.
        /// </summary>
        public CommandArgumentAttribute()
        {
            this.type = CommandArgumentType.AtMostOnce;
        }

        public CommandArgumentAttribute(CommandArgumentType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Long command name of the argument.
        /// </summary>
        public string LongName
        {
            get { return longName; }
            set { longName = value; }
        }

        /// <summary>
        /// Short command name of the argument.
        /// </summary>
        public string ShortName
        {
            get { return shortName; }
            set { shortName = value; }
        }
        /// <summary>
        /// Type of the command argument.
        /// </summary>
        public CommandArgumentType Type
        {
            // Read-only; the type is fixed by whichever constructor is used.
            get { return this.type; }
        }
        /// <summary>
        /// Whether it's using the default long name for the argument or not.
        /// </summary>
        public bool DefaultLongName
        {
            get { return longName == null; }
        }
        /// <summary>
        /// Whether it's using the default short name for the argument or not.
        /// </summary>
        public bool DefaultShortName
        {
            get { return shortName == null; }
        }
    }

    /// <summary>
    /// Metadata attribute for describing the default command argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    class DefaultCommandArgumentAttribute : CommandArgumentAttribute
    {
        /// <summary>
        /// Unlike the base class, the default argument has no parameterless form, so its type must
        /// always be given.
        /// </summary>
        public DefaultCommandArgumentAttribute(CommandArgumentType type)
            : base(type)
        {
        }
    }
}
