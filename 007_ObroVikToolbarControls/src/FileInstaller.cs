/*
 * Carries out the file work behind the installer commands: it writes byte[] resources embedded in
 * this assembly to disk, runs an external utility on files, and deletes files or directories.
 * ExtractFile writes a resource straight to the target. ExtractCryptFile first writes it to a
 * temporary file beside the target, then either copies that file over the target or runs the
 * utility from it to the target, and finally deletes the temporary file. Every method catches its
 * own exceptions and writes them to Trace, and none returns a value, so EntryPoint never learns
 * whether an operation succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;

namespace ObroVik.ToolbarControls
{
    public class FileInstaller
    {
        /// <summary>
        /// Looks up a resource set by base name in the assembly that contains EntryPoint and casts
        /// the named entry to byte[]. Any failure, such as a missing entry, is traced and
        /// swallowed, and the target file is then left unwritten.
        /// </summary>
        private static void ExtractFileFromResource(string resource, string resourceID, string targetFile)
        {
            try
            {
                FileStream outStream = null;
                ResourceManager resxManager = new ResourceManager(resource, typeof(EntryPoint).Assembly);
                if (resxManager == null) throw new Exception(resource + " not found.");
                if (resxManager != null)
                {
                    byte[] bytes = (byte[])resxManager.GetObject(resourceID);
                    try
                    {
                        // FileMode.Create truncates an existing target, so the old contents are
                        // replaced completely.
                        outStream = new FileStream(targetFile, FileMode.Create);
                        outStream.Write(bytes, 0, bytes.Length);
                    }
                    finally
                    {
                        // Closing in finally releases the handle even if Write throws, so callers
                        // such as ExtractCryptFile can still copy or delete the file afterwards.
                        if (outStream != null) outStream.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message, "ExtractFileFromResource");
            }
        }

        /// <summary>
        /// Runs the utility at encryptFile with the quoted source and destination paths as its two
        /// arguments, in a hidden window, and blocks until it exits. Both paths must already exist,
        /// otherwise a FileNotFoundException is thrown and then only traced.
        /// </summary>
        private static void EncryptFile(string encryptFile, string srcFile, string dstFile, bool overwrite)
        {
            try
            {
                System.Diagnostics.Process proc = null;
                if (!System.IO.File.Exists(encryptFile)) throw new System.IO.FileNotFoundException(encryptFile);
                if (!System.IO.File.Exists(srcFile)) throw new System.IO.FileNotFoundException(srcFile);
                proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = encryptFile;
                proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                proc.StartInfo.Arguments = "\"" + srcFile + "\" \"" + dstFile + "\"";
                proc.Start();
                // Waiting here matters because callers delete or reuse the source file right after
                // this returns.
                proc.WaitForExit();
                proc.Close();
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "EncryptFile");
            }
        }

        /// <summary>
        /// Checking Exists first makes a missing file a silent no-op rather than an error. Locked
        /// or protected files raise exceptions that are only traced.
        /// </summary>
        internal static void DeleteFile(string file)
        {
            try
            {
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "DeleteFile");
            }
        }

        /// <summary>
        /// Deletes recursively only when the path contains "ObroVik" after its first
        /// character. Other paths are left untouched.
        /// </summary>
        internal static void DeleteDirWithFiles(string dir)
        {
            try
            {
                // IndexOf(string) is case-sensitive, so a path containing "obrovik" in lower case
                // is not deleted.
                if (dir.IndexOf("ObroVik") > 0)
                {
                    if (System.IO.Directory.Exists(dir))
                    {
                        System.IO.Directory.Delete(dir, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "DeleteDir");
            }
        }

        /// <summary>
        /// Removes the directory only when it has no files and no subdirectories. A non-empty or
        /// missing directory is left as it is.
        /// </summary>
        internal static void DeleteDir(string fullDir)
        {
            try
            {
                if (System.IO.Directory.Exists(fullDir))
                {
                    string[] files = System.IO.Directory.GetFiles(fullDir);
                    string[] dirs = System.IO.Directory.GetDirectories(fullDir);
                    if ((files.Length == 0) && (dirs.Length == 0))
                    {
                        System.IO.Directory.Delete(fullDir);
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "DeleteDir");
            }
        }

        /// <summary>
        /// Both OBDELIX products accept only the crypt2003 and crypt2005 indexes. Other products
        /// or indexes do nothing.
        /// </summary>
        internal static void ExtractCryptFile(string product, string index, string targetFile, string encryptFile)
        {
            try
            {
                // Product and index are compared case-insensitively. isANY is computed but no
                // branch here depends on it.
                bool isANY = (product.ToUpper() == Consts.productANY.ToUpper());
                bool isObdelixOlFM = (product.ToUpper() == Consts.productOBDELIXOlFormsManager.ToUpper());
                bool isObdelixXlFM = (product.ToUpper() == Consts.productOBDELIXXlFormsManager.ToUpper());
                if (isObdelixOlFM)
                {
                    if ((index.ToUpper() == Consts.index_crypt2003.ToUpper()) ||
                        (index.ToUpper() == Consts.index_crypt2005.ToUpper()))
                    {
                        // The temporary file sits beside the target with its extension replaced.
                        // For example, "C:\X\forms.dll" gives "C:\X\forms." followed by
                        // Consts.cryptext.
                        string tmpFile = System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(targetFile),
                            System.IO.Path.GetFileNameWithoutExtension(targetFile) + "." + Consts.cryptext);
                        ExtractFileFromResource(Consts.recourceOBDELIXOlFormsManager, index, tmpFile);
                        // File.Copy overwrites targetFile if it already exists.
                        System.IO.File.Copy(tmpFile, targetFile, true);
                        // If extraction failed, the temporary file does not exist and File.Copy
                        // throws before this line, so the outer catch traces the error and the
                        // target is left unchanged.
                        DeleteFile(tmpFile);
                    }
                }
                if (isObdelixXlFM)
                {
                    if ((index.ToUpper() == Consts.index_crypt2003.ToUpper()) ||
                        (index.ToUpper() == Consts.index_crypt2005.ToUpper()))
                    {
                        string tmpFile = System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(targetFile),
                            System.IO.Path.GetFileNameWithoutExtension(targetFile) + "." + Consts.cryptext);
                        ExtractFileFromResource(Consts.recourceOBDELIXXlFormsManager, index, tmpFile);
                        // For this product the utility converts the temporary file into the target
                        // instead of the plain copy used above. The overwrite flag is passed to
                        // EncryptFile but not read there.
                        EncryptFile(encryptFile, tmpFile, targetFile, false);
                        DeleteFile(tmpFile);
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "ExtractCryptFile");
            }
        }

        /// <summary>
        /// If the utility file is missing, the method returns before touching any listed file.
        /// </summary>
        internal static void UncryptFiles(string encryptFile, string dir, string filesList)
        {
            if (!System.IO.File.Exists(encryptFile)) return;
            try
            {
                // The list is split on ';'. An empty list gives one empty entry, which combines to
                // the directory path itself, fails File.Exists and is skipped.
                string[] files = filesList.Split(System.Convert.ToChar(";"));
                for (int i = 0; i < files.Length; i++)
                {
                    // Listed names that do not exist in dir are skipped. Each existing file is
                    // passed to the utility as both source and destination, so the utility
                    // rewrites it in place.
                    if (System.IO.File.Exists(System.IO.Path.Combine(dir, files[i])))
                    {
                        EncryptFile(encryptFile, System.IO.Path.Combine(dir, files[i]),
                            System.IO.Path.Combine(dir, files[i]), true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "EncryptFiles");
            }
        }

        internal static void ExtractFile(string product, string index, string targetFile)
        {
            try
            {
                bool isANY = (product.ToUpper() == Consts.productANY.ToUpper());
                bool isObdelixOlFM = (product.ToUpper() == Consts.productOBDELIXOlFormsManager.ToUpper());
                bool isObdelixXlFM = (product.ToUpper() == Consts.productOBDELIXXlFormsManager.ToUpper());
                #region isObdelixOlFM
                if (isObdelixOlFM)
                {
                    // The index argument is matched case-insensitively, but the Consts value is
                    // passed as the resource ID, so the case used on the command line does not
                    // matter.
                    if (index.ToUpper() == Consts.index_encrypt.ToUpper())
                    {
                        ExtractFileFromResource(Consts.recourceOBDELIXOlEncrypt, Consts.index_encrypt, targetFile);
                    }
                    if (index.ToUpper() == Consts.index_crypt2003.ToUpper())
                    {
                        ExtractFileFromResource(Consts.recourceOBDELIXOlFormsManager, Consts.index_crypt2003, targetFile);
                    }
                    if (index.ToUpper() == Consts.index_crypt2005.ToUpper())
                    {
                        ExtractFileFromResource(Consts.recourceOBDELIXOlFormsManager, Consts.index_crypt2005, targetFile);
                    }
                }
                #endregion
                #region isObdelixXlFM
                // The Xl product supports only the encrypt index here. Any other index, and any
                // other product, writes nothing.
                if (isObdelixXlFM)
                {
                    if (index.ToUpper() == Consts.index_encrypt.ToUpper())
                    {
                        ExtractFileFromResource(Consts.recourceOBDELIXXlEncrypt, Consts.index_encrypt, targetFile);
                    }
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "ExtractFile");
            }
        }
    }
}
