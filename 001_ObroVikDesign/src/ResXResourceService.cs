namespace ObroVik.Design
{
    using System.Resources;
    using System.IO;
    using Microsoft.VisualStudio.Shell;

    // ***************************************************************************

    internal class ResXResourceService : IResXResourceService
    {
        private ResourcePickerService rpSvc;
        public ResXResourceService(ResourcePickerService rpSvc)
		{
            this.rpSvc = rpSvc;
		}
    	// ***************************************************************************
		// IResXResourceService implementation:

		// Returns an IResourceReader object capable of showing the contents of a ResX file.
		public System.Resources.IResourceReader GetResXResourceReader(string resXFullName, bool useResXDataNodes) 
		{
            // The file's folder becomes the base path, e.g. C:\Proj\Res\Strings.resx gives
            // C:\Proj\Res.
            return GetResXResourceReader(rpSvc.GetTextReader(resXFullName), useResXDataNodes,
                    Path.GetDirectoryName(resXFullName));
		}
		// This overload is required for implementation of the interface
		public System.Resources.IResourceReader GetResXResourceReader(TextReader textReader, bool useResXDataNodes, string basePath)
		{
			System.Resources.ResXResourceReader reader = new System.Resources.ResXResourceReader(textReader);
			// When true, entries are returned as ResXDataNode values instead of deserialized
			// objects, so pickers can list entries without loading linked files.
			reader.UseResXDataNodes = useResXDataNodes;
			// Embedded file links are resolved relative to this folder, so they must point to the
			// resource file's own folder to load.
			reader.BasePath = basePath;
            return reader;
		}

		// Returns an IResourceWriter object capable or creating a ResX file.
		public System.Resources.IResourceWriter GetResXResourceWriter(string resXFullName)
		{
            return GetResXResourceWriter(rpSvc.GetTextWriter(resXFullName),
                    Path.GetDirectoryName(resXFullName));
		}
		// This overload is required for implementation of the interface
		public System.Resources.IResourceWriter GetResXResourceWriter(TextWriter textWriter, string basePath)
		{
			ResXResourceWriter writer = new ResXResourceWriter(textWriter);
			// Sets the folder that embedded file links are stored relative to, matching how the
			// reader resolves them.
			writer.BasePath = basePath;
			return writer;
		}
    }
}
