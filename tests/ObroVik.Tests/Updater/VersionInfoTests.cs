/*
 * Calls Utilities.CheckForUpdates directly on a version_info.xml in a temp folder and checks the
 * version it picks and the package URL it returns. Both tests switch the current folder to the
 * temp folder for the call and restore it in finally.
 */
using System;
using System.IO;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests.Updater
{
    // The update check's choice of version in version_info.xml (Utilities.CheckForUpdates), and its URLs.
    public class VersionInfoTests
    {
        [Fact]
        public void The_newest_enabled_version_above_the_current_one_is_chosen_by_number()
        {
            // The versions compare by number, not as text: 1.0.10 is newer than 1.0.9 although it
            // sorts lower as a string, and the disabled 2.0.0 is passed over.
            var dir = Repo.TempDir();
            File.WriteAllText(Path.Combine(dir, "version_info.xml"),
                "<application name=\"TestAddin\"><product language=\"1033\">" +
                "<version name=\"1.0.2\" installationUrl=\"" + dir + "\" updateType=\"msi\"/>" +
                "<version name=\"1.0.9\" installationUrl=\"" + dir + "\" updateType=\"msi\"/>" +
                "<version name=\"1.0.10\" installationUrl=\"" + dir + "\" updateType=\"msi\"/>" +
                "<version name=\"2.0.0\" enabled=\"false\" installationUrl=\"" + dir + "\" updateType=\"msi\"/>" +
                "</product></application>");
            var current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir; // the download cache ("Low") is made in the current folder here
            try
            {
                Utilities.CTVersionInfo info;
                var url = Utilities.CheckForUpdates(new object(), dir, null, dir, out info, "1.0.2", "1033");
                Assert.Equal("1.0.10", info.Version);
                // The returned path is the installation folder joined with language, version and
                // file: dir/1033/1.0.10/TestAddin.exe.
                Assert.Equal(Path.Combine(dir, "1033", "1.0.10", "TestAddin.exe"), url);

                // With 1.0.10 already current nothing is newer, and the result is an empty string.
                Assert.Equal(string.Empty, Utilities.CheckForUpdates(new object(), dir, null, dir, out info, "1.0.10", "1033"));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        // Under MONO_IOMAP=all (as the tests run, .ci/run) the check still joins an http URL with '/'.
        [Fact]
        public void An_http_installation_url_is_joined_with_slashes()
        {
            var web = Repo.TempDir();
            var current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = web;
            var server = new FileServer(web);
            try
            {
                // version_info.xml holds the server URL without its trailing slash, while the call
                // receives it with one; the result still has single slashes between its parts.
                UpdaterTests.WriteVersionInfo(web, server.Url.TrimEnd('/'), "1.0.0", "1.0.1");
                Utilities.CTVersionInfo info;
                Assert.Equal(server.Url + "1033/1.0.1/TestAddin.exe", Utilities.CheckForUpdates(new object(), server.Url, null, web, out info, "1.0.0", "1033"));
            }
            finally
            {
                server.Dispose();
                Environment.CurrentDirectory = current;
            }
        }
    }
}
