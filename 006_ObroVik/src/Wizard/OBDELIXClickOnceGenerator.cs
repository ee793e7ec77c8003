/*
 * Provides the entry point and error reporting for a command-line tool that signs and updates
 * manifests. Run builds a Command from the raw argument array and executes it only when CanExecute
 * agrees. Errors are raised, not returned: ThrowErrorMessage and ThrowInvalidOptionErrorMessage
 * turn an ErrorMessages value or an option name into English text and throw it as an
 * ApplicationException, so the caller stops at the first problem. GetProcessor maps a processor
 * name onto the Processors enum and never throws. The class also implements IApplicationContext
 * explicitly, returning fixed values.
 */
using System;
using System.Data.OleDb;
using System.Xml.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Reflection;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace ObroVik.Wizard
{
    #region OBDELIXClickOnceGenerator
    /// <summary>
    /// The members are explicit interface implementations, so they are reachable only through an
    /// IApplicationContext reference, not through an OBDELIXClickOnceGenerator variable.
    /// </summary>
    internal class OBDELIXClickOnceGenerator : ObroVik.Projects.Common.IApplicationContext
    {


        #region Properties (8) 

        string ObroVik.Projects.Common.IApplicationContext.ProductName
        {
            get { return "ObroVik for Office and .NET"; }
        }

        /// <summary>
        /// ProductCode, InstallationUrl, Privileges, Language and ModuleName all return
        /// string.Empty, so a consumer of the context receives empty strings rather than null for
        /// these.
        /// </summary>
        string ObroVik.Projects.Common.IApplicationContext.ProductCode
        {
            get { return string.Empty; }
        }

        string ObroVik.Projects.Common.IApplicationContext.InstallationUrl
        {
            get { return string.Empty; }
        }

        string ObroVik.Projects.Common.IApplicationContext.Privileges
        {
            get { return string.Empty; }
        }

        string ObroVik.Projects.Common.IApplicationContext.Language
        {
            get { return string.Empty; }
        }

        string ObroVik.Projects.Common.IApplicationContext.ModuleName
        {
            get { return string.Empty; }
        }

        string ObroVik.Projects.Common.IApplicationContext.TypeName
        {
            // Uses the runtime type, so a derived class would report its own full name rather than
            // this class's.
            get { return this.GetType().FullName; }
        }

        System.Windows.Forms.IWin32Window ObroVik.Projects.Common.IApplicationContext.ParentWindowHandle
        {
            // No owner window is supplied, so any UI shown through this context gets a null
            // parent.
            get { return null; }
        }
        #endregion Properties 

        // Internal Methods (5) 

        internal static Processors GetProcessor(string processor)
        {
            try
            {
                // Case-insensitive parse, so "x86" and "X86" both match. Enum.Parse also accepts a
                // numeric string and returns that underlying value.
                return (Processors)Enum.Parse(typeof(Processors), processor, true);
            }
            catch (Exception) { }
            // Null, empty or unknown names all throw inside Enum.Parse; the empty catch turns that
            // into Undefined instead of an exception.
            return Processors.Undefined;
        }

        public static int Run(string[] args)
        {
            Command command = new Command(args);
            // When CanExecute returns false nothing runs, yet the method still reports success.
            if (command.CanExecute())
                command.Execute();
            // Exceptions from Command, including those thrown by ThrowErrorMessage, are not caught
            // here and propagate to the caller of Run.
            return (int)ProcessExitCodes.Success;
        }

        internal static void ThrowErrorMessage(ErrorMessages error)
        {
            ThrowErrorMessage(error, null);
        }

        internal static void ThrowErrorMessage(ErrorMessages error, string parameter)
        {
            // Starts empty; an ErrorMessages value without a case falls to default and is thrown
            // with an empty message.
            string message = string.Empty;
            switch (error)
            {
                case ErrorMessages.UnrecognizedParameter:
                    message = "Parameter not recognized - '{0}'";
                    break;

                case ErrorMessages.InvalidPath:
                    message = "File not found - '{0}'";
                    break;

                case ErrorMessages.InvalidInputFile:
                    message = "Unrecognized file type - '{0}'";
                    break;

                case ErrorMessages.InvalidKeyFile:
                    message = "Key file is not of proper format - '{0}'";
                    break;

                case ErrorMessages.InvalidCertFile:
                    message = "Cert file is not of proper format - '{0}'";
                    break;

                case ErrorMessages.InvalidHash:
                    message = "No cert found matching specified hash - '{0}'";
                    break;

                case ErrorMessages.InvalidVersion:
                    message = "Version must be of format X.X.X.X (ex 1.0.0.0) - '{0}'";
                    break;

                case ErrorMessages.InvalidTrustLevel:
                    message = "Invalid trust level, must be either 'LocalIntranet', 'Internet', or 'FullTrust' - '{0}'";
                    break;

                case ErrorMessages.InvalidFileType:
                    message = "Invalid file type, must be 'Application', or 'Deployment'";
                    break;

                case ErrorMessages.InvalidPassword:
                    message = "Cert password is incorrect - '{0}'";
                    break;

                case ErrorMessages.MissingArgument:
                    message = "Missing value following the '{0}' option";
                    break;

                case ErrorMessages.MissingPassword:
                    message = "Missing Password option, this is required when using the CertFile option.";
                    break;

                case ErrorMessages.MultipleKeys:
                    message = "Only one type of signing method may be specified.";
                    break;

                case ErrorMessages.FileNotWriteable:
                    message = "Cannot write to file '{0}'";
                    break;

                case ErrorMessages.InvalidProcessor:
                    // The colon-terminated template is completed below by appending the processor
                    // names.
                    message = "Unknown processor type '{0}'.  Supported processor types are:";
                    break;

                case ErrorMessages.InvalidRequiredUpdate:
                    message = "The -RequiredUpdate option must be 'true', 'false', 't', or 'f' - '{0}'";
                    break;

                case ErrorMessages.InvalidSignOption:
                    message = "The '{0}' option can only be used with the -Update or -New commands.";
                    break;

                case ErrorMessages.NoKeySpecified:
                    message = "The -Sign command requires one of -CertFile, or -CertHash.";
                    break;

                case ErrorMessages.TooManyKeysSpecified:
                    message = "Only one of -KeyFile, -CertFile, or -CertHash can be used.";
                    break;

                case ErrorMessages.NoOutputFileSpecified:
                    message = "No output file was specified.  Please use -ToFile <filename>.";
                    break;

                case ErrorMessages.InvalidUrl:
                    message = "The URL is not of the proper format - '{0}'";
                    break;

                case ErrorMessages.NoVerb:
                    message = "The first argument must be one of the following: -New, -Update, -Sign.";
                    break;

                case ErrorMessages.InvalidDirectory:
                    message = "Directory not found - '{0}'";
                    break;

                case ErrorMessages.LockedFile:
                    message = "Not including locked file {0}.";
                    break;

                case ErrorMessages.DeployManifestNotSigned:
                    message = "Deployment manifest is not signed - '{0}'";
                    break;

                case ErrorMessages.DeployManifestSignatureInvalid:
                    message = "Deployment manifest contains invalid signature - '{0}'";
                    break;

                case ErrorMessages.InvalidCertUsage:
                    message = "This certificate cannot be used for signing - '{0}'";
                    break;

                case ErrorMessages.InvalidCertNoPrivateKey:
                    message = "This certificate does not contain a private key - '{0}'";
                    break;

                case ErrorMessages.InvalidCodebase:
                    message = "The codebase is invalid - '{0}'";
                    break;

                case ErrorMessages.InvalidInstall:
                    message = "The -Install option must be 'true', 'false', 't', or 'f' - '{0}'";
                    break;
                case ErrorMessages.UnableToOpenCertificate:
                    message = "Unable to open certificate '{0}':";
                    break;

                case ErrorMessages.InternalError:
                    message = "Internal error, please try again.";
                    break;

                case ErrorMessages.InvalidMinVersion:
                    message = "The minimum version specified is not valid.";
                    break;

                case ErrorMessages.InvalidTimestamp:
                    message = "The timestamp URI specified is not valid.";
                    break;

                case ErrorMessages.NotAllowedCleanCache:
                    message = "ClearApplicationCache should not be used with any other switch.";
                    break;

                case ErrorMessages.CNGNotSupported:
                    message = "Only certificates using CSP Storage Provider are supported.";
                    break;
                default:
                    break;
            }

            // Only formats when a parameter is given. For example, InvalidPath with "a.pfx"
            // becomes "File not found - 'a.pfx'". With a null parameter the template is thrown
            // unchanged, placeholder included.
            if (parameter != null)
                message = string.Format(message, parameter);

            if (error == ErrorMessages.InvalidProcessor)
            {
                // Appends the names of the Processors values 0 through 3, each followed by a
                // space, after the formatted text.
                for (int i = 0; i < 4; i++)
                    message += ((Processors)i).ToString() + " ";
            }
   
            // Every path through this method ends in this throw, so callers never continue past a
            // call to it.
            throw new ApplicationException(message);
        }

        internal static void ThrowInvalidOptionErrorMessage(string option, string allowed1, string allowed2)
        {
            // Example: option "-X" with "Application" and "Deployment" yields "...types of
            // files:Application, Deployment"; allowed1 follows the colon with no space.
            string message = string.Format("The '{0}' option can only be used with the following types of files:", option);
            message += allowed1;
            if (allowed2 != null)
            {
                message += ", ";
                message += allowed2;
            }

            throw new ApplicationException(message);
        }
        #region NestedTypes
        /// <summary>
        /// The values are cast to int for a process exit status; Run returns only Success.
        /// </summary>
        internal enum ProcessExitCodes
        {
            Success = 0,
            ErrorInvalidArgument = 1,
            ErrorUnknown = 2
        }
        #endregion
    }

    #endregion OBDELIXClickOnceGenerator
}
