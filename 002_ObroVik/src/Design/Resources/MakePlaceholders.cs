// Writes the blank placeholder resources of the designers (the product's images are not in this
// tree): for each resource name below it reads the keys the sources ask for, by the type they cast
// to, and writes <name>.resources beside this file with a blank image, icon, PNG bytes or plain string for
// each. An image list (ImageListStreamer) gets as many blank images as its SetKeyName calls name
// (32 without any); Mono's streamer is given its images and size by reflection, because its
// serializer reads fields that its constructor leaves empty. Not part of the build; run it again
// when a source gains a key:
//   mcs MakePlaceholders.cs -r:System.Drawing -r:System.Windows.Forms && xvfb-run -a mono MakePlaceholders.exe
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

internal static class MakePlaceholders
{
    private static void Main()
    {
        string design = Path.GetFullPath("..");
        Make("ObroVik.Design.OBDELIXCommandBarEditorForm", design, "OBDELIXCommandBarEditorForm.cs", "OBDELIXContextMenuEditorForm.Designer.cs", "OBDELIXMainMenuEditorForm.cs");
        Make("ObroVik.Design.OBDELIXRibbonEditorForm", design, "OBDELIXRibbonEditorForm.cs");
        Make("ObroVik.Design.OBDELIXExcelCategoryEditorForm", design, "OBDELIXExcelCategoryEditorForm.cs");
        Make("ObroVik.Design.DesignerSurface", design, "DesignerSurface.cs");
        Make("ObroVik.Design.BottomLayout", design, "BottomLayout.cs");
        Make("ObroVik.Design.EmbeddedResources", design, "EmbeddedResources.Designer.cs");
        foreach (string size in new[] { "16", "20", "24", "32" })
            Make("ObroVik.Design.DPIAwareResources.Events.Images-events-" + size, design, "DPIAwareResources/Events/Images_events_" + size + ".Designer.cs");
        Make("ObroVik.Design.DPIAwareResources.ModuleToolbox.Images-module-toolbox", design, "DPIAwareResources/ModuleToolbox/Images_module_toolbox.Designer.cs");
    }

    private static void Make(string name, string folder, params string[] sources)
    {
        var entries = new SortedDictionary<string, object>();
        foreach (string source in sources)
        {
            string text = File.ReadAllText(Path.Combine(folder, source));
            // Form code: ((Type)(resources.GetObject("key"))) and resources.GetString("key").
            foreach (Match m in Regex.Matches(text, @"\(\(([\w.]+)\)\(resources\.GetObject\(""([^""]+)""\)\)\)"))
                Add(entries, m.Groups[2].Value, m.Groups[1].Value, ImageCount(text, m.Groups[2].Value));
            foreach (Match m in Regex.Matches(text, @"resources\.GetString\(""([^""]+)""\)"))
                Add(entries, m.Groups[1].Value, "System.String", 0);
            // Generated resource classes: GetObject("key", ...) ... return ((Type)(obj)); GetString("key", ...).
            foreach (Match m in Regex.Matches(text, @"ResourceManager\.GetObject\(""([^""]+)""[^;]*;\s*return \(\(([\w.\[\]]+)\)\(obj\)\)"))
                Add(entries, m.Groups[1].Value, m.Groups[2].Value, 32);
            foreach (Match m in Regex.Matches(text, @"ResourceManager\.GetString\(""([^""]+)"""))
                Add(entries, m.Groups[1].Value, "System.String", 0);
        }
        using (var writer = new ResourceWriter(name + ".resources"))
            foreach (var entry in entries)
                writer.AddResource(entry.Key, entry.Value);
        Console.WriteLine(name + ": " + entries.Count + " entries");
    }

    // "imageList1.ImageStream": one image more than the highest index imageList1.Images.SetKeyName names.
    private static int ImageCount(string text, string key)
    {
        int count = 32;
        if (key.EndsWith(".ImageStream"))
        {
            string list = key.Substring(0, key.Length - ".ImageStream".Length);
            int highest = -1;
            foreach (Match m in Regex.Matches(text, @"\b" + Regex.Escape(list) + @"\.Images\.SetKeyName\((\d+)"))
                highest = Math.Max(highest, int.Parse(m.Groups[1].Value));
            if (highest >= 0)
                count = Math.Max(highest + 1, 16);
        }
        return count;
    }

    private static void Add(SortedDictionary<string, object> entries, string key, string type, int images)
    {
        switch (type.Substring(type.LastIndexOf('.') + 1))
        {
            case "Image":
            case "Bitmap":
                entries[key] = new Bitmap(16, 16);
                break;
            case "Icon":
                using (var bitmap = new Bitmap(16, 16))
                    entries[key] = Icon.FromHandle(bitmap.GetHicon());
                break;
            case "ImageListStreamer":
                var list = new System.Windows.Forms.ImageList();
                list.ImageSize = new Size(16, 16);
                list.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
                var blanks = new Image[images];
                for (int i = 0; i < images; i++)
                    list.Images.Add(blanks[i] = new Bitmap(16, 16));
                var streamer = list.ImageStream;
                var fields = BindingFlags.Instance | BindingFlags.NonPublic;
                typeof(System.Windows.Forms.ImageListStreamer).GetField("images", fields)?.SetValue(streamer, blanks);
                typeof(System.Windows.Forms.ImageListStreamer).GetField("image_size", fields)?.SetValue(streamer, new Size(16, 16));
                typeof(System.Windows.Forms.ImageListStreamer).GetField("back_color", fields)?.SetValue(streamer, Color.Transparent);
                entries[key] = streamer;
                break;
            case "byte[]":
                // Image bytes that the code opens with Image.FromStream: a blank PNG.
                using (var bitmap = new Bitmap(16, 16))
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    entries[key] = stream.ToArray();
                }
                break;
            case "String":
                // A plain value made from the key's name: "addContextMenuButton.ToolTipText" -> "add Context Menu Button".
                string words = Regex.Replace(key.Split('.')[0], "([a-z])([A-Z])", "$1 $2");
                entries[key] = words;
                break;
        }
    }
}
