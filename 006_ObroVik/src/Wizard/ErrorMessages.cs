/*
 * Names each failure the ClickOnce generator can report; the members have no explicit values, so
 * they take 0 upward in the order written: UnrecognizedParameter is 0 and CNGNotSupported is 35.
 */
namespace ObroVik.Wizard
{
    /// <summary>
    /// The errors the ClickOnce generator reports (OBDELIXClickOnceGenerator.ThrowErrorMessage).
    /// </summary>
    internal enum ErrorMessages
    {
        /// <summary>
        /// A new member belongs at the end, because inserting one earlier renumbers every member
        /// after it.
        /// </summary>
        UnrecognizedParameter,
        InvalidPath,
        InvalidInputFile,
        InvalidKeyFile,
        InvalidCertFile,
        InvalidHash,
        InvalidVersion,
        InvalidTrustLevel,
        InvalidFileType,
        InvalidPassword,
        MissingArgument,
        MissingPassword,
        MultipleKeys,
        FileNotWriteable,
        InvalidProcessor,
        InvalidRequiredUpdate,
        InvalidSignOption,
        NoKeySpecified,
        TooManyKeysSpecified,
        NoOutputFileSpecified,
        InvalidUrl,
        NoVerb,
        InvalidDirectory,
        LockedFile,
        DeployManifestNotSigned,
        DeployManifestSignatureInvalid,
        InvalidCertUsage,
        InvalidCertNoPrivateKey,
        InvalidCodebase,
        InvalidInstall,
        UnableToOpenCertificate,
        InternalError,
        InvalidMinVersion,
        InvalidTimestamp,
        NotAllowedCleanCache,
        CNGNotSupported
    }
}
