// Stand-in for one reference of a C#/VB project (VSLangProj.Reference / Reference3): the members the
// product reads late-bound.
namespace VisualStudio.Stubs
{
    public class Reference
    {
        public Reference(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }
        public string Path { get; }
        public bool SpecificVersion { get; set; }
        public bool CopyLocal { get; set; } = true;
    }
}
