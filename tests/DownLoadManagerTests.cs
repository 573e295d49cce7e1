/*
 * xUnit tests for the update helpers, each working in a fresh temp folder from
 * TestServer.NewFolder. They check which list entries GetDownLoadList keeps, that DownLoad
 * verifies the MD5 and reports through eventDownloadDone, the unit bounds of GetAutoSizeString,
 * and that CreatePath makes only folders.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace LanderApplication.Tests
{
    public class DownLoadManagerTests
    {
        [Fact]
        public void GetDownLoadListKeepsChangedFilesAndSkipsMatchingAndOutsideOnes()
        {
            string dir = TestServer.NewFolder();
            File.WriteAllText(dir + "same.txt", "same");
            File.WriteAllText(dir + "changed.txt", "old");
            // Entries are "path=md5=size": same.txt matches its file on disk, changed.txt has a
            // different hash, and ../outside.txt points outside the folder.
            File.WriteAllLines(dir + "list.txt", new[] { "same.txt=" + Form1Tests.Md5(Encoding.ASCII.GetBytes("same")) + "=4",
                "changed.txt=0123456789abcdef0123456789abcdef=10", "../outside.txt=0123456789abcdef0123456789abcdef=7" });
            long total = 0;
            List<DownloadFileInfo> list = DownLoadManager.GetDownLoadList(dir + "list.txt", dir, ref total);
            Assert.Equal("changed.txt", Assert.Single(list).path);
            // The total counts only the kept entry, 10, not the 4 or 7 of the dropped ones.
            Assert.Equal(10, total);

            // One line without the md5 and size fields makes the whole list invalid.
            File.AppendAllText(dir + "list.txt", "broken\n");
            Assert.Null(DownLoadManager.GetDownLoadList(dir + "list.txt", dir, ref total));
        }

        [Fact]
        public void DownLoadChecksTheMd5AndFailsWithoutAServer()
        {
            string dir = TestServer.NewFolder();
            using (TestServer server = new TestServer())
            {
                server.Files["a.txt"] = Encoding.ASCII.GetBytes("content");
                List<int> done = new List<int>();
                DownloadThread good = new DownloadThread(new DownloadFileInfo("a.txt", Form1Tests.Md5(server.Files["a.txt"]), 7) { index = 3 });
                good.eventDownloadDone += done.Add;
                Assert.True(good.DownLoad(server.Url + "a.txt", dir + "a.txt"));
                Assert.Equal("content", File.ReadAllText(dir + "a.txt"));

                DownloadThread bad = new DownloadThread(new DownloadFileInfo("a.txt", "0123456789abcdef0123456789abcdef", 7) { index = 4 });
                bad.eventDownloadDone += done.Add;
                Assert.False(bad.DownLoad(server.Url + "a.txt", dir + "b.txt"));
                // The good download raises its index 3, while the checksum failure raises -1
                // instead of its index 4.
                Assert.Equal(new[] { 3, -1 }, done);
            }
            // Nothing listens on port 1, so the connection fails; the second call also targets the
            // folder itself.
            Assert.False(new DownloadThread(new DownloadFileInfo(0)).DownLoad("http://127.0.0.1:1/list.txt", dir + "list.txt"));
            Assert.False(new DownloadThread(new DownloadFileInfo(0)).DownLoad("http://127.0.0.1:1/list.txt", dir));
        }

        [Fact]
        public void GetAutoSizeStringChangesUnitAtEachBound()
        {
            // Each unit starts at 1024 times the previous one and values round down, so 1048575
            // shows as 1023KB.
            Assert.Equal("1023B", DownLoadManager.GetAutoSizeString(1023));
            Assert.Equal("1KB", DownLoadManager.GetAutoSizeString(1024));
            Assert.Equal("1023KB", DownLoadManager.GetAutoSizeString(1048575));
            Assert.Equal("1MB", DownLoadManager.GetAutoSizeString(1048576));
            Assert.Equal("1GB", DownLoadManager.GetAutoSizeString(1073741824));
            Assert.Equal("1TB", DownLoadManager.GetAutoSizeString(1099511627776));
        }

        [Fact]
        public void CreatePathMakesTheFoldersOfAFile()
        {
            string dir = TestServer.NewFolder();
            DownLoadManager.CreatePath(dir + "a/b/file.txt");
            Assert.True(Directory.Exists(dir + "a/b"));
            // The last segment is taken as a file name and is not created.
            Assert.False(File.Exists(dir + "a/b/file.txt"));
        }
    }
}
