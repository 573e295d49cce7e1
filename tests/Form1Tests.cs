/*
 * xUnit tests that build a Form1 against a TestServer. NewForm writes a config.ini that points
 * every URL at the server; the tests then check the info.ini cache, the report request from
 * PostEvent and a full RunUpdate pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace LanderApplication.Tests
{
    public class Form1Tests
    {
        private static Form1 NewForm(string dir, TestServer server)
        {
            // game.exe is never served or written, so starting the game is expected to fail.
            File.WriteAllLines(dir + "config.ini", new[] { "[config]", "url=" + server.Url, "list=filelist.txt", "save_path=Game/",
                "exe=game.exe", "report_url=" + server.Url + "report" });
            return new Form1(dir);
        }

        public static string Md5(byte[] data)
        {
            // Lowercase hex, the form used in the file lists.
            return string.Concat(MD5.Create().ComputeHash(data).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void FirstStartWritesTheSystemInfoIniAndLaterStartsReadIt()
        {
            string dir = TestServer.NewFolder();
            using (TestServer server = new TestServer())
            {
                NewForm(dir, server);
                SystemInfo info = DownLoadManager.GetIniInfo(dir + "info.ini");
                Assert.EndsWith("B", info.m_ram);
                Assert.Equal(Environment.ProcessorCount.ToString(), info.m_cpu);
                Assert.Equal(Environment.OSVersion.ToString(), info.m_system_type);

                DownLoadManager.SetIniInfo(dir + "info.ini", new SystemInfo("x", "x", "x", "x"));
                NewForm(dir, server);
                // The second start must leave ram equal to the value gathered by the first start.
                Assert.Equal(info.m_ram, DownLoadManager.GetIniInfo(dir + "info.ini").m_ram);

                File.WriteAllText(dir + "info.ini", "[info]\nram=1GB\n");
                // Keys missing from info.ini come back as "".
                Assert.Equal("", DownLoadManager.GetIniInfo(dir + "info.ini").m_cpu);
            }
        }

        [Fact]
        public void PostEventSendsTheNameTimeAndSystemInfo()
        {
            string dir = TestServer.NewFolder();
            // Written before the form is built, so the constructor reads these values instead of
            // the real machine's.
            File.WriteAllText(dir + "info.ini", "[info]\nram=2GB\ncpu=4\nmac=0A0B0C0D0E0F\nsystem_type=Unix 6\n");
            using (TestServer server = new TestServer())
            {
                NewForm(dir, server).PostEvent("test_event");
                // WaitFor polls because PostEvent sends from a pool thread.
                string request = server.WaitFor("/report?event=test_event&time=");
                Assert.Matches(@"&time=\d+&ram=2GB&cpu=4&mac=0A0B0C0D0E0F&system_type=Unix%206$", request);
            }
        }

        [Fact]
        public void UpdateFetchesWhatDiffersResumesACutFileAndTriesTheGame()
        {
            string dir = TestServer.NewFolder();
            using (TestServer server = new TestServer())
            {
                byte[] cut = new byte[50000];
                new Random(1).NextBytes(cut);
                server.Files["same.txt"] = Encoding.ASCII.GetBytes("on disk already");
                server.Files["data/cut.bin"] = cut;
                server.Files["missing.txt"] = Encoding.ASCII.GetBytes("not on disk");
                // ToArray runs before filelist.txt is added, so the list covers just the three
                // files.
                server.Files["filelist.txt"] = Encoding.ASCII.GetBytes(string.Join("\n",
                    server.Files.Select(f => f.Key + "=" + Md5(f.Value) + "=" + f.Value.Length).ToArray()));
                Directory.CreateDirectory(dir + "Game/data");
                File.WriteAllBytes(dir + "Game/same.txt", server.Files["same.txt"]);
                // Only the first 20000 of 50000 bytes are on disk, so the update should resume
                // with a range request from byte 20000.
                File.WriteAllBytes(dir + "Game/data/cut.bin", cut.Take(20000).ToArray());

                Form1 form = NewForm(dir, server);
                // Reading Handle creates the window handle that Invoke needs; RunUpdate is then
                // called on the test thread instead of from Shown.
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                form.RunUpdate();

                foreach (string name in new[] { "data/cut.bin", "missing.txt" })
                {
                    Assert.Equal(server.Files[name], File.ReadAllBytes(dir + "Game/" + name));
                }
                Assert.Contains("/data/cut.bin bytes=20000-", server.Requests);
                // same.txt already matches its listed hash, so it is never requested.
                Assert.DoesNotContain("/same.txt", server.Requests);
                Assert.NotNull(server.WaitFor("/report?event=game_start_failed"));
            }
        }
    }
}
