/*
 * Turns a mage-style argument array into option fields, checks them, then creates or updates an
 * application or deployment manifest and signs the result when a certificate is given. CanExecute
 * must run before Execute: it fills every field Execute reads (verb, file type, paths, certificate
 * options), and Execute relies on its checks. Faults are reported through
 * OBDELIXClickOnceGenerator.ThrowErrorMessage with an ErrorMessages code. ManifestEngine builds or
 * updates the manifest, ManifestReader and ManifestWriter move it to and from disk, and signing
 * goes either through Signer with a loaded certificate for XML targets or through
 * SigningUtilities.SignFile for other files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
using ObroVik.Projects.Common;

namespace ObroVik.Wizard
{
    /// <summary>
    /// One run of the ClickOnce generator (OBDELIXClickOnceGenerator.Run): the mage-style arguments
    /// the publish form passes (-New Application|Deployment, -Update file, -Sign file and their
    /// options), checked by CanExecute and carried out by Execute through ManifestEngine,
    /// ManifestWriter, and signed by the certificate given (XML signature for manifests). Errors are thrown as the generator's messages.
    /// </summary>
    internal class Command
    {
        /// <summary>
        /// Undefined marks a trust level that was not given on the command line; CanExecute rejects
        /// it as an explicit value, so only the other three can come from the arguments.
        /// </summary>
        internal enum TrustLevels
        {
            Undefined,
            FullTrust,
            Internet,
            LocalIntranet
        }

        /// <summary>
        /// The first argument picks the verb; None stays only until CanExecute has read that
        /// argument.
        /// </summary>
        private enum Verbs
        {
            None,
            New,
            Update,
            Sign
        }

        /// <summary>
        /// Never null after construction, so CanExecute can test Length without a null check.
        /// </summary>
        private readonly string[] args;
        private Verbs verb;
        private string fileType;
        private string inputFile;
        private string toFile;
        private string fromDirectory;
        private string name;
        private Version version;
        /// <summary>
        /// Processor, trust level and install start as Undefined so the manifest engine can tell an
        /// option that was not given from one that was set.
        /// </summary>
        private Processors processor = Processors.Undefined;
        private TrustLevels trustLevel = TrustLevels.Undefined;
        private string iconFile;
        private string appManifest;
        private string appCodeBase;
        private string providerUrl;
        private TriStateBool install = TriStateBool.Undefined;
        private string minVersion;
        private string publisher;
        private string supportUrl = "<empty>";
        private string runAfterInstalling;
        private string certFile;
        private string certHash;
        private string password;
        private Uri timestampUri;

        public Command(string[] args)
        {
            this.args = args ?? new string[0];
        }

        /// <summary>
        /// Parses and checks the arguments; throws the generator's error message for the first fault.
        /// </summary>
        public bool CanExecute()
        {
            // An empty array has no verb, so it is reported before the loop reads anything.
            if (args.Length == 0)
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.NoVerb);

            for (int i = 0; i < args.Length; i++)
            {
                string option = args[i];
                // Options may start with any mix of '-' and '/' and match without regard to case,
                // so "/TOFILE" and "-tofile" both become "tofile".
                string key = option.TrimStart('-', '/').ToLowerInvariant();
                // Only the first argument may be a verb, and each verb takes one value: the file
                // type for New, the input file for Update and Sign.
                if (i == 0)
                {
                    switch (key)
                    {
                        // The continue skips the option switch below, so "n" and "s" mean New and
                        // Sign here but Name and SupportURL in every later position.
                        case "new": case "n": verb = Verbs.New; fileType = Value(ref i); continue;
                        case "update": case "u": verb = Verbs.Update; inputFile = Value(ref i); continue;
                        case "sign": case "s": verb = Verbs.Sign; inputFile = Value(ref i); continue;
                        default: OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.NoVerb); break;
                    }
                }
                switch (key)
                {
                    case "tofile": case "t": toFile = Value(ref i); break;
                    case "fromdirectory": case "fd": fromDirectory = Value(ref i); break;
                    case "name": case "n": name = Value(ref i); break;
                    case "version": case "v": version = ParseVersion(Value(ref i)); break;
                    case "processor": case "p":
                        string p = Value(ref i);
                        processor = OBDELIXClickOnceGenerator.GetProcessor(p);
                        if (processor == Processors.Undefined)
                            OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidProcessor, p);
                        break;
                    case "trustlevel": case "tr":
                        string t = Value(ref i);
                        // Enum.Parse ignores case, so "fulltrust" gives FullTrust; a name outside
                        // the enum raises ArgumentException, which is reported as an invalid trust
                        // level.
                        try { trustLevel = (TrustLevels)Enum.Parse(typeof(TrustLevels), t, true); }
                        catch (ArgumentException) { OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidTrustLevel, t); }
                        if (trustLevel == TrustLevels.Undefined)
                            OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidTrustLevel, t);
                        break;
                    case "iconfile": case "if": iconFile = Value(ref i); break;
                    case "appmanifest": case "appm": appManifest = Value(ref i); break;
                    case "appcodebase": case "appc": appCodeBase = Value(ref i); break;
                    case "providerurl": case "pu": providerUrl = Value(ref i); break;
                    case "install": case "i": install = ParseBool(Value(ref i), ErrorMessages.InvalidInstall); break;
                    case "minversion": case "mv":
                        string mv = Value(ref i);
                        minVersion = string.Equals(mv, "none", StringComparison.OrdinalIgnoreCase) ? string.Empty : ParseVersion(mv).ToString();
                        break;
                    case "publisher": case "pub": publisher = Value(ref i); break;
                    case "supporturl": case "s": supportUrl = Value(ref i); break;
                    case "runafterinstalling": runAfterInstalling = Value(ref i); break;
                    // The option is accepted and its value is read past, so the value is not
                    // mistaken for the next option.
                    case "supportsha256": Value(ref i); break;
                    case "certfile": case "cf": certFile = Value(ref i); break;
                    case "certhash": case "ch": certHash = Value(ref i); break;
                    case "password": case "pwd": password = Value(ref i); break;
                    case "timestampuri": case "ti":
                        string uri = Value(ref i);
                        if (!Uri.TryCreate(uri, UriKind.Absolute, out timestampUri))
                            OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidTimestamp);
                        break;
                    default:
                        OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.UnrecognizedParameter, option);
                        break;
                }
            }

            // New needs a known file type and an output file, because it has no input to write
            // back to; Update and Sign need an existing input file instead.
            if (verb == Verbs.New)
            {
                if (!IsApplication && !IsDeployment)
                    OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidFileType);
                if (string.IsNullOrEmpty(toFile))
                    OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.NoOutputFileSpecified);
            }
            else if (!File.Exists(inputFile))
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidPath, inputFile);
            if (fromDirectory != null && !Directory.Exists(fromDirectory))
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidDirectory, fromDirectory);
            if (appManifest != null && !File.Exists(appManifest))
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidPath, appManifest);
            // A certificate may come from a file or from a store hash, not both; Sign needs one of
            // the two, while New and Update just skip signing without them.
            if (certFile != null && certHash != null)
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.TooManyKeysSpecified);
            if (verb == Verbs.Sign && certFile == null && certHash == null)
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.NoKeySpecified);
            if (certFile != null && !File.Exists(certFile))
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidPath, certFile);
            return true;
        }

        /// <summary>
        /// Writes the new or updated manifest and signs it when a certificate was given.
        /// </summary>
        public void Execute()
        {
            // New always has toFile, so it writes there; Update and Sign without -ToFile write and
            // sign the input file in place.
            string target = toFile ?? inputFile;
            if (verb == Verbs.New || verb == Verbs.Update)
            {
                Manifest manifest;
                // "Application" or "App" builds an application manifest from the fields alone; any
                // other New reaches CanExecute only as a deployment type, whose manifest also
                // draws on the application manifest read from -AppManifest.
                if (verb == Verbs.New && IsApplication)
                    manifest = ManifestEngine.GenerateApplicationManifest(new List<string>(), name, version, processor, trustLevel, fromDirectory, iconFile);
                else if (verb == Verbs.New)
                    manifest = ManifestEngine.GenerateDeploymentManifest(target, name, version, processor, ReadApplicationManifest(), appManifest, appCodeBase, providerUrl, minVersion, install, publisher, runAfterInstalling, supportUrl);
                else
                {
                    // For Update the manifest type comes from the file itself, not from the
                    // arguments, so one verb serves both kinds.
                    manifest = ManifestReader.ReadManifest(inputFile, false);
                    if (manifest is ApplicationManifest)
                        ManifestEngine.UpdateApplicationManifest(new List<string>(), (ApplicationManifest)manifest, name, version, processor, trustLevel, fromDirectory, iconFile);
                    else if (manifest is DeployManifest)
                        ManifestEngine.UpdateDeploymentManifest((DeployManifest)manifest, target, name, version, processor, ReadApplicationManifest(), appManifest, appCodeBase, providerUrl, minVersion, install, publisher, runAfterInstalling, supportUrl);
                    else
                        OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidInputFile, inputFile);
                }
                // A read-only or locked target raises UnauthorizedAccessException, which is
                // reported as the file not being writeable.
                try
                {
                    ManifestWriter.WriteManifest(manifest, target);
                }
                catch (UnauthorizedAccessException)
                {
                    OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.FileNotWriteable, target);
                }
            }
            // The Sign verb skips the block above and only reaches this step, so it signs the
            // input file or the -ToFile path as it is.
            if (certFile != null || certHash != null)
            {
                // Manifests get an XML signature by the certificate; binaries are signed by the
                // Authenticode path of SigningUtilities.
                if (IsXmlFile(target))
                    Signer.SignXMLFile2(LoadCertificate(), target);
                else
                    SigningUtilities.SignFile(certFile, certHash, password, timestampUri, target);
            }
        }

        private X509Certificate2 LoadCertificate()
        {
            X509Certificate2 certificate = null;
            try
            {
                // Exportable key storage is asked for with a file certificate; the password comes
                // from -Password and may be null.
                if (certFile != null)
                    certificate = new X509Certificate2(certFile, password, X509KeyStorageFlags.Exportable);
                else
                {
                    StoreName storeName;
                    // Spaces are removed so a hash copied with spaces, such as "AB 12 CD", matches
                    // as "AB12CD"; the store it was found in is not used.
                    certificate = Signer.GetCertificateByHash(certHash.Replace(" ", string.Empty), out storeName);
                }
            }
            catch (CryptographicException ex)
            {
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.UnableToOpenCertificate, (certFile ?? certHash) + " " + ex.Message);
            }
            // A missing lookup result and a certificate without a private key are both reported,
            // since neither can sign.
            if (certificate == null)
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.UnableToOpenCertificate, certFile ?? certHash);
            if (!certificate.HasPrivateKey)
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidCertNoPrivateKey, certFile ?? certHash);
            return certificate;
        }

        private static bool IsXmlFile(string path)
        {
            // The file is read as text only until its first meaningful character.
            using (StreamReader reader = new StreamReader(path))
            {
                int c;
                // Leading whitespace and byte order marks are skipped; the loop stops at the first
                // other character or at end of file (-1).
                while ((c = reader.Read()) != -1 && char.IsWhiteSpace((char)c) || c == 0xFEFF)
                {
                }
                // Only a file whose first such character is '<' counts as XML; an empty or
                // whitespace-only file ends at -1 and is treated as non-XML.
                return c == '<';
            }
        }

        private bool IsApplication
        {
            get { return string.Equals(fileType, "Application", StringComparison.OrdinalIgnoreCase) || string.Equals(fileType, "App", StringComparison.OrdinalIgnoreCase); }
        }

        private bool IsDeployment
        {
            get { return string.Equals(fileType, "Deployment", StringComparison.OrdinalIgnoreCase) || string.Equals(fileType, "Dep", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Null when no -AppManifest was given; a file that reads as some other manifest type is
        /// reported as an invalid input file.
        /// </summary>
        private ApplicationManifest ReadApplicationManifest()
        {
            if (appManifest == null)
                return null;
            ApplicationManifest manifest = ManifestReader.ReadManifest(appManifest, false) as ApplicationManifest;
            if (manifest == null)
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidInputFile, appManifest);
            return manifest;
        }

        /// <summary>
        /// Returns the argument after the option and moves i onto it, so the loop's own increment
        /// lands on the next option. For "-ToFile a.manifest" at index 2, i becomes 3 and the loop
        /// goes on at 4.
        /// </summary>
        private string Value(ref int i)
        {
            if (i + 1 >= args.Length)
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.MissingArgument, args[i]);
            return args[++i];
        }

        private static Version ParseVersion(string value)
        {
            Version v;
            if (!Version.TryParse(value, out v) || value.Split('.').Length != 4)
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidVersion, value);
            return v;
        }

        /// <summary>
        /// Accepts "true", "t", "false" and "f" in any case; anything else, null included, is
        /// reported with the caller's error code.
        /// </summary>
        private static TriStateBool ParseBool(string value, ErrorMessages error)
        {
            switch ((value ?? string.Empty).ToLowerInvariant())
            {
                case "true": case "t": return TriStateBool.True;
                case "false": case "f": return TriStateBool.False;
            }
            OBDELIXClickOnceGenerator.ThrowErrorMessage(error, value);
            return TriStateBool.Undefined;
        }
    }
}
