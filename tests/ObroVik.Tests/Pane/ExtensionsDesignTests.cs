using Xunit;

namespace ObroVik.Tests.Pane
{
    public class ExtensionsDesignTests
    {
        static readonly string VsHost = Repo.Exe("examples/VsHost", "VsHost.exe");

        // 011's ProgID editor, through VsHost's X-Forms designer subclass: it drops down the stand-in
        // project's classes derived from the designer's form type, read from its code model, and
        // returns the one picked.
        [Fact]
        public void ProgIdEditorListsTheProjectsForms()
        {
            var run = Repo.Run(VsHost, "xforms", "Acme.More.Pane2");
            Assert.Equal(0, run.Code);
            Assert.Contains("listed: <New...>\nlisted: Acme.More.Pane2\nlisted: Acme.Pane1\n", run.Out.Replace("\r", ""));
            Assert.DoesNotContain("Helper", run.Out);
            Assert.Contains("value: Acme.More.Pane2", run.Out);
        }
    }
}
