// Stand-in for the product's fp tool (fp.exe), which is not in this tree. Signer.SaveHash and
// Signer.SaveComponentRef extract it and run "fp.exe <binary> <value>" to store a value in the binary:
// the hash of the signer's certificate or, for a braced GUID, the MSI component id. It writes the value
// into the binary's string table with the writer the publish form uses for the downloader: a component
// id under 132 (IDS_COMPONENT_ID), a hash under 150 (the id the downloader's table leaves free).
// Exit code 0, or 1 with the error on stderr.
using System;
using ObroVik.MSI;

namespace ObroVik.Stubs.Fp
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			try
			{
				ushort id = args[1].StartsWith("{") ? (ushort)132 : (ushort)150;
				StringResource strings = new StringResource();
				strings.Name = new ResourceId(StringResource.GetBlockId(id));
				strings[id] = args[1];
				strings.SaveTo(args[0]);
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
