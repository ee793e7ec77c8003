using System.Linq;
using Xunit;

namespace ObroVik.Tests.SmartTag
{
    // The smart tag runtime as examples/SmartTagHost drives it (it does Office's part): the sample
    // module's tag recognizes "ObroVik" and "smart tag" and has one action, Show.
    public class SmartTagHostTests
    {
        static readonly string Host = Repo.Exe("examples/SmartTagHost", "SmartTagHost.exe");

        static string[] Commits(string output, string call) =>
            output.Split('\n').SkipWhile(l => !l.StartsWith(call + ":")).Skip(1).TakeWhile(l => l.StartsWith("  CommitSmartTag")).Select(l => l.Trim()).ToArray();

        [Fact]
        public void RecognizeCommitsTheKnownTermsAndTheActionClicksWithTheirText()
        {
            var run = Repo.Run(Host, "ObroVik zebra smart tag");

            Assert.Equal(0, run.Code);
            Assert.Contains("window: ObroVik.Design.About", run.Out);
            Assert.Contains("module: recognizer initialized for \"SmartTagHost\"", run.Out);
            var expected = new[]
            {
                "CommitSmartTag smarttaghost/smarttagmodule#Term start 1 length 7 \"ObroVik\" [tag=Term]",
                "CommitSmartTag smarttaghost/smarttagmodule#Term start 15 length 9 \"smart tag\" [tag=Term]",
            };
            Assert.Equal(expected, Commits(run.Out, "Recognize"));
            Assert.Equal(expected, Commits(run.Out, "Recognize2"));
            Assert.Contains("Click Show: \"ObroVik\" (SmartTagHost)", run.Out);
            Assert.Contains("Click Show: \"smart tag\" (SmartTagHost)", run.Out);
        }

        [Fact]
        public void TermsMatchIgnoringCaseEachOccurrence_AndAnEmptyTextCommitsNothing()
        {
            // Words are matched in the tag's list order: each occurrence of the first, then of the second.
            var run = Repo.Run(Host, "SMART TAG, obrovik and ObroVik's");
            string tag = "CommitSmartTag smarttaghost/smarttagmodule#Term ";
            Assert.Equal(new[]
            {
                tag + "start 12 length 7 \"obrovik\" [tag=Term]",
                tag + "start 24 length 7 \"ObroVik\" [tag=Term]",
                tag + "start 1 length 9 \"SMART TAG\" [tag=Term]",
            }, Commits(run.Out, "Recognize2"));

            var empty = Repo.Run(Host, "");
            Assert.Contains("Recognize: 0 committed", empty.Out);
            Assert.Contains("Recognize2: 0 committed", empty.Out);
            Assert.DoesNotContain("Click", empty.Out);
        }

        // Office may release the action before the recognizer: the module they share lives on.
        [Fact]
        public void ReleasingTheActionKeepsTheModuleThatTheRecognizerShares()
        {
            var recognizer = new global::SmartTagHost.SampleRecognizer();
            var action = new global::SmartTagHost.SampleAction();
            bool disposed = false;
            recognizer.SmartTagModule.Disposed += (s, e) => disposed = true;
            action.Dispose();
            Assert.False(disposed);
            recognizer.Dispose();
        }
    }
}
