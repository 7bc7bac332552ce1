/*
 * The program's log lines: a formatted line from code whose source path has no backslash.
 */
using garvafen.Model;
using Xunit;

namespace garvafen.Tests
{
    public class AppTraceSourcesTests
    {
        [Fact]
        public void FormattedLineFromAPathWithoutBackslashIsWritten()
        {
            string path = new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName();
            Assert.True(path != null && !path.Contains("\\"), "frames carry their source paths (mono --debug), without backslashes");
            AppTraceSources.Instance.AppSource.WriteLine("switchback, org handle {0}, full handle {1}", 1, 2);
        }
    }
}
