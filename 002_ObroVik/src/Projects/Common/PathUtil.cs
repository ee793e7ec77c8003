/*
 * Static helpers for file paths and URLs. Strings are classified with Uri.TryCreate as UNC, URL,
 * FTP, SFTP or web; these tests return false rather than throw on bad input. Resolve turns
 * relative paths into absolute ones and rewrites a localhost URL host to this machine's name, and
 * Format builds on it to produce file URIs. CombineUrl uses IsUncPath to choose its separator
 * style. The remaining helpers adjust separators, split or compare paths, build a relative
 * directory path, and probe a URL with a HEAD request.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;
namespace ObroVik.Projects.Common
{
    [ComVisible(false)]
    class PathUtil
    {
        /// <summary>
        /// The separator added follows what the path already contains. On Windows, "a/b" becomes
        /// "a/b/" and "a" becomes "a\". Null or empty input is returned unchanged.
        /// </summary>
        public static string AddTrailingSlash(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            if (path.EndsWith(Convert.ToString(Path.DirectorySeparatorChar)) ||
                path.EndsWith(Convert.ToString(Path.AltDirectorySeparatorChar)))
                return path;
            else if (path.IndexOf(Path.AltDirectorySeparatorChar) >= 0)
                return path + Path.AltDirectorySeparatorChar;
            else
                return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Only one trailing character is removed, so "dir\\" becomes "dir\". Null or empty input
        /// is returned unchanged.
        /// </summary>
        public static string RemoveTrailingSlash(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            if (path.EndsWith(Convert.ToString(Path.DirectorySeparatorChar)) ||
                path.EndsWith(Convert.ToString(Path.AltDirectorySeparatorChar)))
            {
                int index = path.Length - 1;
                if (index >= 0)
                    return path.Remove(index);
                else
                    return path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));
            }
            else
                return path;
        }

        public static string CombineUrl(string BaseUrl, string RelativeUrl)
        {
            if (string.IsNullOrEmpty(BaseUrl))
                return RelativeUrl;
            if (string.IsNullOrEmpty(RelativeUrl))
                return BaseUrl;
            // A drive path is not UNC, so it takes forward slashes: C:\a plus b\c gives C:/a/b/c.
            // Only UNC bases keep backslashes. A URL's separators are / and \ on every system, so
            // they are not taken from Path (whose separators Mono's MONO_IOMAP changes).
            if (!IsUncPath(BaseUrl))
            {
                BaseUrl = BaseUrl.Replace('\\', '/');
                RelativeUrl = RelativeUrl.Replace('\\', '/');
                if (!BaseUrl.EndsWith("/"))
                    BaseUrl += "/";
            }
            else
            {
                // For example, "\\srv\share" plus "a/b" gives "\\srv\share\a\b".
                BaseUrl = BaseUrl.Replace('/', '\\');
                RelativeUrl = RelativeUrl.Replace('/', '\\');
                if (!BaseUrl.EndsWith("\\"))
                    BaseUrl += "\\";
            }
            return BaseUrl + RelativeUrl;
        }

        public static string Format(string path)
        {
            return Format(path, null);
        }

        public static string Format(string path, string fullPath)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            return new Uri(Resolve(path, fullPath)).AbsoluteUri;
        }

        public static string FormatPathForWeb(string filePath)
        {
            // On Windows this turns backslashes into forward slashes. Where both separators are
            // "/", the string is unchanged.
            return filePath.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Absolute file URIs, which include plain rooted paths, go to the Utilities helper.
        /// Relative or non-file values are returned as given. If the Uri constructor throws, for
        /// example on null, the result is the empty string.
        /// </summary>
        public static string GetLocalPath(string Path)
        {
            try
            {
                Uri uri = new Uri(Path, UriKind.RelativeOrAbsolute);
                if (uri.IsAbsoluteUri && uri.IsFile)
                    return Utilities.GetLocalPathFromCodeBase(Path);
                else
                    return Path;
            }
            catch {}
            return string.Empty;
        }

        /// <summary>
        /// On Windows, "a/b/c/" gives "a", "b", "c". Only trailing separators are trimmed, so "\a"
        /// gives an empty first segment followed by "a".
        /// </summary>
        public static string[] GetPathSegments(string path)
        {
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            path = path.TrimEnd(Path.DirectorySeparatorChar);
            return path.Split(Path.DirectorySeparatorChar);
        }

        public static bool HasUrlFragment(string path)
        {
            Uri uri = null;
            return Uri.TryCreate(path, UriKind.Absolute, out uri) &&
                    uri != null && !string.IsNullOrEmpty(uri.Fragment);
        }

        public static bool IsEqualPath(string path1, string path2)
        {
            if (path1 == null)
                throw new ArgumentNullException("path1");
            if (path2 == null)
                throw new ArgumentNullException("path2");
            // Trailing separators are trimmed so that "C:\dir\" and "C:\dir" compare equal. The
            // comparison ignores case under the current culture.
            path1 = path1.TrimEnd(Path.DirectorySeparatorChar);
            path1 = path1.TrimEnd(Path.AltDirectorySeparatorChar);
            path2 = path2.TrimEnd(Path.DirectorySeparatorChar);
            path2 = path2.TrimEnd(Path.AltDirectorySeparatorChar);
            Uri uri1 = new Uri(path1, UriKind.RelativeOrAbsolute);
            Uri uri2 = new Uri(path2, UriKind.RelativeOrAbsolute);
            return Uri.Compare(uri1, uri2, UriComponents.AbsoluteUri, UriFormat.SafeUnescaped,
                               StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        public static bool IsFtpUrl(string path)
        {
            Uri uri = null;
            return Uri.TryCreate(path, UriKind.Absolute, out uri) &&
                    uri != null && string.Equals(uri.Scheme, Uri.UriSchemeFtp,
                                            StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsSFtpUrl(string path)
        {
            Uri uri = null;
            return Uri.TryCreate(path, UriKind.Absolute, out uri) &&
                    uri != null && string.Equals(uri.Scheme, "sftp",
                                            StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// For example, "file.txt" gives false and "dir/file" gives true.
        /// </summary>
        public static bool IsPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            return path.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) >= 0;
        }

        public static bool IsUncPath(string path)
        {
            Uri uri = null;
            return Uri.TryCreate(path, UriKind.Absolute, out uri) &&
                    uri != null && uri.IsUnc;
        }

        public static bool IsUrl(string path)
        {
            Uri uri = null;
            return Uri.TryCreate(path, UriKind.Absolute, out uri) && uri != null && !uri.IsUnc && !string.IsNullOrEmpty(uri.Host);
        }
        public static bool IsValidFileName(string path)
        {
            // Rejects separators, ':', '*', '?', '"', '<', '>' and '|'. This throws on null.
            return path.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, ':', '*', '?', '"', '<', '>', '|' }) < 0;
        }
        public static bool IsWebUrl(string path)
        {
            Uri uri = null;
            return Uri.TryCreate(path, UriKind.Absolute, out uri) &&
                    uri != null && (string.Equals(uri.Scheme, Uri.UriSchemeHttp,
                                                    StringComparison.InvariantCultureIgnoreCase) ||
                                    string.Equals(uri.Scheme, Uri.UriSchemeHttps,
                                                    StringComparison.InvariantCultureIgnoreCase));
        }

        public static string Resolve(string path)
        {
            return Resolve(path, null);
        }

        public static string Resolve(string path, string fullPath)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            // UNC paths are tested before the URL check, because IsUrl would reject them and
            // IsPathRooted would accept them unchanged anyway.
            if (IsUncPath(path))
                return path;
            if (IsUrl(path))
            {
                Uri uri = new Uri(path);
                if (string.Equals(uri.Host, "localhost", StringComparison.InvariantCultureIgnoreCase))
                {
                    int index = path.ToLowerInvariant().IndexOf("localhost");
                    if (index >= 0)
                        return path.Substring(0, index) + Environment.MachineName.ToLowerInvariant() + path.Substring(index + "localhost".Length);
                }
                return path;
            }
            else if (Path.IsPathRooted(path))
                return path;
            else if (string.IsNullOrEmpty(fullPath))
                return Path.GetFullPath(path);
            return Path.GetFullPath(Path.Combine(fullPath, path));
        }
        
        public static bool UrlExists(string url)
        {
            // Any exception, such as a malformed URL, an unreachable host or an HTTP error status
            // raised as WebException, yields false. The finally block closes a response that was
            // obtained.
            WebResponse response = null;
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = "HEAD";
                response = request.GetResponse();
                return true;
            }
            catch { return false; }
            finally
            {
                if (response != null)
                    response.Close();
            }
        }
        
        /// <summary>
        /// Works only with backslashes and matches segments case-insensitively. For example,
        /// "C:\a\b" to "C:\a\c\d" splits into "C","a","b","" and "C","a","c","d","". The common
        /// root is index 1, so the result is "..\c\d\".
        /// </summary>
        public static string GetRelativeDirectory(string absDirPath, string relDirTo)
        {
            if (!absDirPath.EndsWith("\\"))
                absDirPath += "\\";
            if (!relDirTo.EndsWith("\\"))
                relDirTo += "\\";
            string[] absDirs = absDirPath.Split('\\');
            string[] relDirs = relDirTo.Split('\\');
            int minLength = absDirs.Length < relDirs.Length ? absDirs.Length : relDirs.Length;
            int lastCommonRoot = -1;

            // find common root
            for (int i = 0; i < minLength; i++)
            {
                if (!absDirs[i].Equals(relDirs[i], StringComparison.OrdinalIgnoreCase))
                    break;
                lastCommonRoot = i;
            }
            // No shared first segment, such as different drives, gives null.
            if (lastCommonRoot == -1)
                return null;

            // build up the relative path
            StringBuilder relativePath = new StringBuilder();

            // add on the ..
            for (int i = lastCommonRoot + 1; i < absDirs.Length; i++)
            {
                // Skips the empty element left by the appended trailing backslash, so it adds no
                // extra "..".
                if (absDirs[i].Length > 0)
                {
                    relativePath.Append("..\\");
                }
            }

            // add on the folders
            for (int i = lastCommonRoot + 1; i < relDirs.Length - 1; i++)
            {
                relativePath.Append(relDirs[i] + "\\");
            }
            // The last element is the empty string after the trailing backslash, so this keeps the
            // result ending in "\".
            relativePath.Append(relDirs[relDirs.Length - 1]);
            return relativePath.ToString();
        }
    }
}
