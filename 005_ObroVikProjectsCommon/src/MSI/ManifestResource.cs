/*
 * Loads the first RT_MANIFEST resource of a PE file into an XmlDocument and writes the document
 * back into that same resource. LoadFrom must run before SaveTo, since Manifest is unset until
 * then. Both methods throw InvalidDataException when the file has no manifest.
 */
using System.IO;
using System.Text;
using System.Xml;
using ObroVik.Projects.Common;

namespace ObroVik.MSI
{
    /// <summary>
    /// The application manifest resource (RT_MANIFEST 1) of a PE file as an XML document.
    /// </summary>
    internal class ManifestResource
    {
        private const int RT_MANIFEST = 24;

        public XmlDocument Manifest { get; private set; }

        public void LoadFrom(string fileName)
        {
            PEResourceFile file = new PEResourceFile(fileName);
            PEResourceFile.Entry entry = Find(file, fileName);
            Manifest = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            Manifest.XmlResolver = null;
            using (MemoryStream stream = new MemoryStream(file.GetData(entry)))
                Manifest.Load(stream);
        }

        public void SaveTo(string fileName)
        {
            PEResourceFile file = new PEResourceFile(fileName);
            MemoryStream stream = new MemoryStream();
            // UTF-8 without a byte order mark, so the resource starts with the XML itself.
            using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding(false)))
                Manifest.Save(writer);
            file.Replace(fileName, Find(file, fileName), stream.ToArray());
        }

        private static PEResourceFile.Entry Find(PEResourceFile file, string fileName)
        {
            PEResourceFile.Entry entry = file.FindFirst(RT_MANIFEST, 0);
            if (entry == null)
                throw new InvalidDataException("The file '" + fileName + "' has no manifest resource.");
            return entry;
        }
    }
}
