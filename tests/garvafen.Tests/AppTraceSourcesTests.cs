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
            Assert.DoesNotContain('\\', new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
            AppTraceSources.Instance.AppSource.WriteLine("switchback, org handle {0}, full handle {1}", 1, 2);
        }
    }
}
