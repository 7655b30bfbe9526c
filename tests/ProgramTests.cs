/*
 * Tests of Program's own disk and text logic. They run under Mono, where WPF is absent, so they
 * reach only the members that touch no WPF type: S, Gb, Log and SaveLog directly, and the private
 * Walk and RunExe through reflection. Every test works in a folder of its own under the temp
 * folder, removed afterwards; all tests share Program's static Lang and Log, so they stay in this
 * one class, which xunit runs one test at a time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

namespace EvsaFen.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The delegate types must match the private methods' parameter lists exactly, or
        /// CreateDelegate throws while the class is initialised and every test fails. From the
        /// calls below, the last two flags of Walk are clean and dry run: false, false only
        /// measures; true, false deletes; true, true only logs.
        /// </summary>
        static readonly Func<string, TimeSpan, string, bool, bool, long> Walk =
            Private<Func<string, TimeSpan, string, bool, bool, long>>("Walk");
        static readonly Action<string, string, int, bool> RunExe =
            Private<Action<string, string, int, bool>>("RunExe");
        /// <summary>
        /// TwoDays lies between Old (three days) and Young (one hour), so with it as the age limit
        /// Old files count and Young files do not.
        /// </summary>
        static readonly TimeSpan TwoDays = TimeSpan.FromHours(48);
        static readonly TimeSpan Old = TimeSpan.FromDays(3), Young = TimeSpan.FromHours(1);

        /// <summary>
        /// GetMethod returns null when no private static method has this name, and CreateDelegate
        /// then throws.
        /// </summary>
        static T Private<T>(string name) where T : Delegate
        {
            return (T)Delegate.CreateDelegate(typeof(T),
                typeof(Program).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static));
        }

        /// <summary>
        /// symlink comes from the Unix C library and returns 0 on success, so these tests need a
        /// Unix-like system such as one running Mono.
        /// </summary>
        [DllImport("libc")]
        static extern int symlink(string target, string link);

        /// <summary>
        /// xunit builds a new instance for each test, so each test gets a fresh folder name.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "cleaner-test-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(root);
            // Log is static and shared, so it is emptied before each test; otherwise the
            // exact-content assertions below would see entries from earlier tests.
            Program.Log.Clear();
        }

        public void Dispose()
        {
            // The language test changes the static Lang, so it is put back to English here.
            Program.Lang = "en";
            Directory.Delete(root, true);
        }

        /// <summary>Writes a file of the given length under root, last written the given time ago.</summary>
        string MakeFile(string relative, int length, TimeSpan age)
        {
            var path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[length]);
            // The time is set after writing, because writing the file resets it to now.
            File.SetLastWriteTime(path, DateTime.Now - age);
            return path;
        }

        [Fact]
        public void Text_EachLanguageGetsItsOwnColumn_UnknownKeyComesBackUnchanged()
        {
            // titles[i] is checked against Langs[i], so both arrays must list the languages in the
            // same order.
            var titles = new[] { "C డ్రైవ్ క్లీనర్", "C ड्राइव क्लीनर", "C டிரைவ் கிளீனர்", "C ಡ್ರೈವ್ ಕ್ಲೀನರ್", "C ഡ്രൈവ് ക്ലീനർ", "C Drive Cleaner" };
            for (var i = 0; i < Program.Langs.Length; i++)
            {
                Program.Lang = Program.Langs[i];
                Assert.Equal(titles[i], Program.S("title"));
            }
            Assert.Equal("no_such_key", Program.S("no_such_key"));
        }

        [Fact]
        public void Gb_ShowsDashForUnmeasured_MegabytesBelowOneGiB_GigabytesAbove()
        {
            Assert.Equal("—", Program.Gb(-1));
            // 524288000 bytes is 500 × 1048576, so it shows as 500 MB; 1610612736 is 1.5 ×
            // 1073741824, so it shows as 1.5 GB.
            Assert.Equal("500 MB", Program.Gb(524288000));
            Assert.Equal("1.5 GB", Program.Gb(1610612736));
        }

        [Fact]
        public void Scan_CountsOldFilesAtEveryDepth_NotYoungOnes()
        {
            MakeFile("old.tmp", 100, Old);
            MakeFile("a/b/old.tmp", 200, Old);
            MakeFile("a/young.tmp", 50, Young);

            // 100 + 200 = 300; the 50-byte young file is left out.
            Assert.Equal(300, Walk(root, TwoDays, "*", false, false));
            // The clean flag is false, so all three files must still exist.
            Assert.Equal(3, Directory.GetFiles(root, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void Scan_WithAPatternOtherThanStar_LooksAtTheTopFolderOnly()
        {
            MakeFile("thumbcache_96.db", 10, Old);
            MakeFile("iconcache_96.db", 20, Old);
            MakeFile("sub/thumbcache_256.db", 40, Old);

            // An age limit of zero lets every file pass the age test, so only the pattern and
            // depth decide. The iconcache file does not match the pattern and the sub folder is
            // not searched, which leaves only the 10-byte file.
            Assert.Equal(10, Walk(root, TimeSpan.Zero, "thumbcache_*.db", false, false));
        }

        [Fact]
        public void Scan_OfAMissingFolder_GivesZero()
        {
            Assert.Equal(0, Walk(Path.Combine(root, "missing"), TimeSpan.Zero, "*", false, false));
        }

        [Fact]
        public void Scan_NeverFollowsALinkedFileOrFolder()
        {
            var target = MakeFile("elsewhere/big.bin", 1000, Old);
            MakeFile("walked/own.tmp", 5, Old);
            Assert.Equal(0, symlink(target, Path.Combine(root, "walked/file-link")));
            Assert.Equal(0, symlink(Path.Combine(root, "elsewhere"), Path.Combine(root, "walked/folder-link")));

            // Only own.tmp's 5 bytes count; the links to the 1000-byte file and to its folder are
            // both skipped.
            Assert.Equal(5, Walk(Path.Combine(root, "walked"), TimeSpan.Zero, "*", false, false));
            // Starting the walk at a folder link also yields nothing.
            Assert.Equal(0, Walk(Path.Combine(root, "walked/folder-link"), TimeSpan.Zero, "*", false, false));
        }

        [Fact]
        public void DryClean_DeletesNothing_AndLogsEachFileItWouldDelete()
        {
            var top = MakeFile("old.tmp", 100, Old);
            var deep = MakeFile("a/b/old.tmp", 200, Old);

            // The returned size is ignored here; the log must list the top file before the deeper
            // one.
            Walk(root, TimeSpan.Zero, "*", true, true);

            Assert.True(File.Exists(top) && File.Exists(deep));
            Assert.Equal(new[] { "would delete " + top, "would delete " + deep }, Program.Log);
        }

        [Fact]
        public void DryClean_RunExe_LogsTheCommandAndStartsNothing()
        {
            var marker = Path.Combine(root, "ran");

            RunExe("touch", marker, 1, true);

            Assert.False(File.Exists(marker));
            Assert.Equal(new[] { "would run touch " + marker }, Program.Log);
        }

        [Fact]
        public void RealClean_DeletesOldFiles_RemovesEmptiedFolders_KeepsYoungFilesAndTheStartFolder()
        {
            MakeFile("old.tmp", 100, Old);
            MakeFile("a/b/old.tmp", 200, Old);
            var young = MakeFile("keep/young.tmp", 50, Young);
            MakeFile("keep/old.tmp", 25, Old);

            // 100 + 200 + 25 = 325. Folders a and a/b are emptied and removed, keep still holds
            // the young file, and root itself stays.
            Assert.Equal(325, Walk(root, TwoDays, "*", true, false));

            Assert.Equal(new[] { young }, Directory.GetFiles(root, "*", SearchOption.AllDirectories));
            Assert.Equal(new[] { Path.Combine(root, "keep") }, Directory.GetDirectories(root, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void SaveLog_WritesTheLogToItsFileInTheTempFolder_ReplacingWhatWasThere()
        {
            // SaveLog writes to this fixed name, so the test deletes the file afterwards.
            var file = Path.Combine(Path.GetTempPath(), "tt_cleaner_log.txt");
            File.WriteAllLines(file, new[] { "earlier run", "more of it", "and more" });
            Program.Log.AddRange(new[] { "== temp", "would delete x" });
            try
            {
                Program.SaveLog();
                // The three earlier lines are gone, which shows the file is overwritten, not
                // appended to.
                Assert.Equal(new[] { "== temp", "would delete x" }, File.ReadAllLines(file));
            }
            finally { File.Delete(file); }
        }
    }
}
