/*
 * Checks that General gets its defaults when nothing is stored and reads back what Write stored,
 * that each EnabledX flag changes only its own bit of EnableMask, and that RunAtStart adds and
 * removes the "Zulu" value under the current user's Run key.
 */
using Configuration;
using Microsoft.Win32;
using Xunit;

namespace Core.Tests
{
    /// <summary>Job 20: the settings library, on Mono's file-backed registry.</summary>
    public class ConfigurationTests
    {
        [Fact]
        public void GeneralReadsTheDefaultsThenWhatWasWritten()
        {
            // The stored settings are removed first (false means no throw if they are absent), so
            // Read has to fall back on its defaults.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Elnedex\Zulu", false);
            var general = new General();
            general.Read();
            Assert.Equal(5006, general.IntegrationSocketPort);
            Assert.Equal(8002, general.PBXSocketPort);
            Assert.Equal("", general.PBXUserName);
            Assert.Equal(16L, general.MaxTransferFaxSizeMB);
            Assert.Equal(14, general.HistoryFaxTime);

            general.PBXSocketAddr = "localhost";
            general.PBXUserName = "alice";
            general.MaxTransferFaxSizeMB = 3;
            general.HistorySMSSize = 5;
            general.Write();

            var again = new General();
            again.Read();
            Assert.Equal("localhost", again.PBXSocketAddr);
            Assert.Equal("alice", again.PBXUserName);
            Assert.Equal(3L, again.MaxTransferFaxSizeMB);
            Assert.Equal(5, again.HistorySMSSize);
            // The port was never changed, so after Write and Read it still has its default of
            // 8002.
            Assert.Equal(8002, again.PBXSocketPort);
        }

        [Fact]
        public void EachEnabledBitLeavesTheOthers()
        {
            // Mask 5 is binary 101; turning SMS on gives 7 (111), so SMS is bit 2, and turning
            // calls off gives 6 (110), so calls are bit 1 while bit 4, fax, stays set.
            var general = new General { EnableMask = 5 };
            general.EnabledSms = true;
            Assert.Equal(7, general.EnableMask);
            general.EnabledCall = false;
            Assert.Equal(6, general.EnableMask);
            Assert.False(general.EnabledCall);
            Assert.True(general.EnabledSms);
            Assert.True(general.EnabledFax);
        }

        [Fact]
        public void RunAtStartSetsReadsAndClearsTheRunValue()
        {
            RunAtStart.Value = true;
            Assert.True(RunAtStart.Value);
            Assert.NotNull(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run", "Zulu", null));

            RunAtStart.Value = false;
            Assert.False(RunAtStart.Value);
            // A second false must not fail, even though the value is already gone.
            RunAtStart.Value = false;
            Assert.Null(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run", "Zulu", null));
        }
    }
}
