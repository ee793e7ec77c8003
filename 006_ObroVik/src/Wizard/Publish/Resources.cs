using System.IO;

namespace ObroVik.Wizard.Publish
{
    /// <summary>
    /// The publish form's icons for the updater programs: the default updater icon and the
    /// administrator (elevation) icon, embedded beside this class. The icons in this tree are blank
    /// placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] updaterDefaultIcon
        {
            get { return Read("updaterDefaultIcon.ico"); }
        }

        internal static byte[] adminIcon
        {
            get { return Read("adminIcon.ico"); }
        }

        private static byte[] Read(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(typeof(Resources).Namespace + "." + name))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
