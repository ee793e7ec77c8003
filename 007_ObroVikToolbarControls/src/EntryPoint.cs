/*
 * Runs one installer step chosen by the command line. The first three arguments name a product, an
 * operation (install or uninstall) and an object type, and the matching branch reads further
 * positional arguments and passes them to FileInstaller, InstallerUtils or RegistryUtils. Product,
 * operation and type are compared case-insensitively against constants in Consts. When a file or
 * directory given to an uninstall branch no longer exists, the branch looks in the executable's
 * own folder instead, found through GetTargetDir. All exceptions are caught in one place: a failed
 * GAC registration shows a message box and returns 1, and anything else is reported through
 * OBDELIXExceptionManager and returns 0.
 */
using System;
using System.Windows.Forms;
using ObroVik.Projects.Common;

namespace ObroVik.ToolbarControls
{
    class EntryPoint
    {
        /// <summary>
        /// STAThread is needed because the error path can show a Windows Forms MessageBox. The
        /// return value is the process exit code, and only a failed GAC registration makes it 1.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Set only just before the GAC registration failure is thrown, so the catch block can
            // tell that case from every other exception.
            bool needMsgBox = false;
            try
            {
                // Running with no arguments does nothing and exits 0. When one or two arguments
                // are given, the indexing below throws, and the catch block reports that error and
                // still returns 0.
                if (args.Length == 0) return 0;
                // A product that matches none of the three constants falls through to exit code 0
                // without doing anything.
                if ((args[0].ToUpper() == Consts.productANY.ToUpper())
                   || (args[0].ToUpper() == Consts.productOBDELIXOlFormsManager.ToUpper())
                   || (args[0].ToUpper() == Consts.productOBDELIXXlFormsManager.ToUpper()))
                {
                    // Inside an operation, args[2] selects the object type, and each branch below
                    // reads its own layout of positional arguments from index 3 onward.
                    if (args[1].ToUpper() == Consts.operationInstall.ToUpper())
                    {
                        if (args[2].ToUpper() == Consts.typeObjectRemoveRegKeys.ToUpper())
                        {
                            RegistryUtils.CheckBeforeInstall();
                        }
                        if (args[2].ToUpper() == Consts.typeObjectGAC.ToUpper())
                        {
                            // The install GAC layout leaves args[3] unread and takes the file from
                            // args[4] and the destination from args[5]. The uninstall branch reads
                            // these from different positions.
                            string _Product     = args[0];
                            string _Version     = args[1];
                            string _File        = args[4];
                            string _Destination = args[5];
                            // This is the only failure that sets needMsgBox, so it is the only one
                            // shown to the user and the only one that returns 1.
                            if (!InstallerUtils.AssemblyRegistration(_Destination, _File))
                            {
                                needMsgBox = true;
                                throw new Exception(Consts.ExceptionWrongRegCode);
                            }
                        }
                        if (args[2].ToUpper() == Consts.typeObjectDeleteFile.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            // No fallback folder on install. DeleteFile does nothing if the path
                            // does not exist.
                            string _Destination = args[3];
                            FileInstaller.DeleteFile(_Destination);
                        }
                        if (args[2].ToUpper() == Consts.typeObjectExtractFile.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            string _Index = args[3];
                            string _Destination = args[4];
                            // args[3] is a resource index such as the encrypt or crypt index, and
                            // FileInstaller maps it, together with the product, to an embedded
                            // resource.
                            FileInstaller.ExtractFile(_Product, _Index, _Destination);
                        }
                        if (args[2].ToUpper() == Consts.typeObjectExtractCryptFile.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            string _Index = args[3];
                            string _Destination = args[4];
                            string _Utility = args[5];
                            // args[5] is the path of the external utility, which ExtractCryptFile
                            // runs only for the Xl product.
                            FileInstaller.ExtractCryptFile(_Product, _Index, _Destination, _Utility);
                        }
                        if (args[2].ToUpper() == Consts.typeObjectUncryptFiles.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            string _Destination = args[3];
                            string _List = args[4];
                            string _Utility = args[5];
                            // The positional order differs from the call: args[3] is the
                            // directory, args[4] is the ';'-separated file list and args[5] is the
                            // utility.
                            FileInstaller.UncryptFiles(_Utility, _Destination, _List);
                        }
                        if (args[2].ToUpper() == Consts.typeObjectAssemblyFolder.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            string _SubKey = args[3];
                            string _Destination = args[4];
                            string _Dir = args[5];
                            // args[3] is read into _SubKey but only the destination (args[4]) and
                            // directory (args[5]) are passed on.
                            InstallerUtils.RegistryAssemblyFolder(_Destination, _Dir);
                        }
                        if (args[2].ToUpper() == Consts.typeObjectToolBox.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            string _SubKey = args[3];
                            string _File = args[4];
                            string _Dir = args[5];
                            // ToolBox install passes the subkey, the file and the directory from
                            // args[3] to args[5].
                            InstallerUtils.InstallToolBox(_SubKey, _File, _Dir);
                        }
                    }

                    // These uninstall branches mirror the install ones but check the given paths
                    // first, because the recorded install location may have been moved or removed.
                    if (args[1].ToUpper() == Consts.operationUnInstall.ToUpper())
                    {
                        if (args[2].ToUpper() == Consts.typeObjectRemoveRegKeys.ToUpper())
                        {
                            RegistryUtils.CheckBeforeUninstall();
                        }
                        if (args[2].ToUpper() == Consts.typeObjectGAC.ToUpper())
                        {
                            string _Product     = args[0];
                            string _Version     = args[1];
                            string _Destination = args[3];
                            string _File        = args[4];
                            // Fallback example: if args[4] is "D:\Old\Tool.dll" and that file is
                            // missing, the path becomes the executable's folder plus "Tool.dll".
                            if (!System.IO.File.Exists(_File))
                            {
                                string strFileName = System.IO.Path.GetFileName(_File);
                                _File = System.IO.Path.Combine(EntryPoint.GetTargetDir(), strFileName);
                            }
                            InstallerUtils.AssemblyUninstall(_File);
                        }

                        if (args[2].ToUpper() == Consts.typeObjectDeleteFile.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            string _Destination = args[3];
                            // Uses the same fallback as the GAC branch: a missing path is replaced
                            // by the same file name in the executable's folder.
                            if (!System.IO.File.Exists(_Destination))
                            {
                                string strFileName = System.IO.Path.GetFileName(_Destination);
                                _Destination = System.IO.Path.Combine(EntryPoint.GetTargetDir(), strFileName);
                            }
                            FileInstaller.DeleteFile(_Destination);
                        }
                        if (args[2].ToUpper() == Consts.typeObjectDeleteDir.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            string _Destination = args[3];
                            // DeleteDirWithFiles applies its own path check before it deletes
                            // recursively.
                            FileInstaller.DeleteDirWithFiles(_Destination);
                        }
                        if (args[2].ToUpper() == Consts.typeObjectAssemblyFolder.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            string _SubKey = args[3];
                            string _Destination = args[4];
                            string _Dir = args[5];
                            // A missing directory is replaced outright by the executable's folder.
                            // No part of the original path is kept.
                            if (!System.IO.Directory.Exists(_Dir))
                            {
                                _Dir = EntryPoint.GetTargetDir();
                            }
                            InstallerUtils.UnRegistryAssemblyFolder(_Destination, _Dir);
                        }
                        if (args[2].ToUpper() == Consts.typeObjectToolBox.ToUpper())
                        {
                            string _Product = args[0];
                            string _Version = args[1];
                            string _SubKey = args[3];
                            string _Destination = args[4];
                            string _File = args[5];
                            // Here the file comes from args[5] and the destination from args[4],
                            // which is the reverse of the install ToolBox layout.
                            if (!System.IO.File.Exists(_File))
                            {
                                string strFileName = System.IO.Path.GetFileName(_File);
                                _File = System.IO.Path.Combine(EntryPoint.GetTargetDir(), strFileName);
                            }
                            InstallerUtils.UnInstallToolBox(_SubKey, _Destination, _File);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only a GAC registration failure reaches this branch. Every other error,
                // including a missing argument, is logged and still exits 0.
                if (needMsgBox)
                {
                    MessageBox.Show(ex.Message, "ObroVik",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return 1;
                }
                else
                {
                    OBDELIXExceptionManager.DoError(ex, null, "Toolbar Controls Installer");
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the folder of the running executable with exactly one trailing backslash. For
        /// example, "C:\Prog\Tool\x.exe" gives "C:\Prog\Tool\", and a root location "C:\" stays
        /// "C:\" after the backslash is trimmed and added back.
        /// </summary>
        public static string GetTargetDir()
        {
            // Any surrounding double quotes are stripped before the trailing backslash is
            // normalised.
            string asmLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)
                .TrimStart(new char[] { '\"' }).TrimEnd(new char[] { '\"' });
            return asmLocation.TrimEnd(new char[] { '\\' }) + @"\";
        }
    }
}
