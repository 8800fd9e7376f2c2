/*
 * Pins down, with xUnit facts, how the version and change types parse text and compare, so a
 * change to either rule fails an assertion. Each fact builds values from strings, then checks
 * ToString, thrown exceptions and IsDifferentThan.
 */
using System;
using Xunit;

namespace GameLauncher.Tests
{
    // The rules that MainWindow.CheckForUpdates rests on to choose between no update,
    // a partial update and a full reinstall.
    public class VersionRulesTests
    {
        [Fact]
        public void Version_ParsesVersionTxt_AndReportsAnyDifference()
        {
            // A trailing line break is expected to be dropped, so a version read from a file
            // equals a typed one.
            Version installed = new Version("1.2.3\r\n");
            Assert.Equal("1.2.3", installed.ToString());

            // Fewer than three dotted parts throws, and a part too large for its numeric type
            // overflows.
            Assert.Throws<IndexOutOfRangeException>(() => new Version("1.2"));
            Assert.Throws<OverflowException>(() => new Version("1.40000.0"));

            Assert.False(new Version("1.2.3").IsDifferentThan(installed));
            // A change in any single part, upward or downward, counts as different.
            Assert.True(new Version("1.2.4").IsDifferentThan(installed));
            Assert.True(new Version("1.3.3").IsDifferentThan(installed));
            Assert.True(new Version("0.2.3").IsDifferentThan(installed));
        }

        [Fact]
        public void OldVersion_ParsesLikeVersion_AndPicksFullReinstall()
        {
            OldVersion installed = new OldVersion("2.0.1\n");
            Assert.Equal("2.0.1", installed.ToString());
            Assert.Throws<IndexOutOfRangeException>(() => new OldVersion("2"));

            Assert.False(new OldVersion("2.0.1").IsDifferentThan(installed));
            Assert.True(new OldVersion("2.0.0").IsDifferentThan(installed));
            Assert.True(new OldVersion("2.1.1").IsDifferentThan(installed));
            Assert.True(new OldVersion("3.0.1").IsDifferentThan(installed));
        }

        [Fact]
        public void Changes_KeepsTheServersText_AndComparesCaseSensitively()
        {
            Changes changes = new Changes("datanothings\r\n");
            Assert.Equal("datanothings", changes.ToString().Trim());
            // Changes.zero renders as an empty string.
            Assert.Equal("", Changes.zero.ToString());

            Assert.False(new Changes("modules").IsDifferentThan(new Changes("modules")));
            // Case alone makes two Changes differ.
            Assert.True(new Changes("Modules").IsDifferentThan(new Changes("modules")));
        }
    }
}
