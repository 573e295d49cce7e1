/*
 * Static helpers for a launcher's update step. GetDownLoadList reads a manifest of path=md5=size
 * lines, drops entries that resolve outside the save folder, keeps files that are missing or whose
 * MD5 differs, and sums their sizes. GetMD5FromFile supplies hashes here and for download checks.
 * The other helpers format sizes, build folder chains, start an executable, keep machine info in
 * INI section "info", and write an optional debug log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Management;
using System.Windows.Forms;
using System.Diagnostics;

namespace LanderApplication
{
    class DownLoadManager
    {
        /// <summary>
        /// Binary units (powers of 1024), used by GetAutoSizeString and by Log's 2 MB cap.
        /// </summary>
        const long KBCount = 1024;
        const long MBCount = 1048576;
        const long GBCount = 1073741824;
        const long TBCount = 1099511627776;
        /// <summary>
        /// Log writes nothing unless this is true, and no shown code sets it.
        /// </summary>
        private static bool isDebugLog = false;
        /// <summary>
        /// Each line needs at least three '=' fields: relative path, expected lowercase MD5 and
        /// byte size. all_size is added to, not reset, so callers should pass zero. Any failure,
        /// such as a short line or an unparsable size, returns null, and all_size may already hold
        /// part of the sum.
        /// </summary>
        public static List<DownloadFileInfo> GetDownLoadList(string path,string save_path,ref long all_size)
        {
            Log("GetDownLoadList Start");
            List<DownloadFileInfo> list = new List<DownloadFileInfo>();
            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] param = line.Split('=');
                        // An entry such as "../x" that escapes save_path is skipped rather than
                        // failing the whole list.
                        if (!IsInsideSavePath(save_path, param[0]))
                        {
                            Log("GetDownLoadList skip path: " + param[0]);
                            continue;
                        }
                        // save_path is joined by plain concatenation, so it needs a trailing
                        // separator.
                        if (GetIsNeedDownLoadFile(save_path + param[0], param[1]))
                        {
                            list.Add(new DownloadFileInfo(param[0], param[1], long.Parse(param[2])));
                            all_size += long.Parse(param[2]);
                            Log("GetDownLoadList diff Md5: " + param[0]);
                        }
                        else
                        {
                            Log("GetDownLoadList same Md5:" + param[0]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log("GetDownLoadList Failed :" + e.Message);
                return null;
            }
            Log("GetDownLoadList Succeed");
            return list;
        }



        /// <summary>
        /// Returns 32 lowercase hex characters, or an empty string when the file cannot be opened
        /// or read.
        /// </summary>
        public static string GetMD5FromFile(string filename)
        {
            string s1 = "";
            try{
                FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] byteArray = md5.ComputeHash(fileStream);
                fileStream.Close();
                StringBuilder sb = new StringBuilder(); 
                for (int i = 0; i < byteArray.Length; i++)
                {
                    sb.Append(byteArray[i].ToString("X2"));
                }
                s1 = sb.ToString().ToLower();
                
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception caught: {0}", e);
                // A failed hash of an executable is reported to the form as a failed game start.
                if (filename.EndsWith(".exe"))
                {
                    Form1.Instance.PostEvent("game_start_failed");
                }
            }
            return s1;
        }

        public static string GetTimeStamp()
        {
            return Convert.ToInt64((DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// Resolves both paths to absolute form and accepts only paths strictly below the root.
        /// With savePath "data/", "a/b.txt" returns true and "../b.txt" returns false. An invalid
        /// path that throws also gives false.
        /// </summary>
        private static bool IsInsideSavePath(string savePath, string relativePath)
        {
            try
            {
                string basePath = savePath ?? "";
                string root = Path.GetFullPath(basePath.Length == 0 ? "." : basePath);
                // Adding a trailing separator to the root keeps a sibling folder with the same
                // name prefix from matching.
                if ((basePath.Length == 0 || basePath.EndsWith("/") || basePath.EndsWith("\\"))
                    && !root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(basePath + relativePath);
                // The length check rejects a path that resolves to the root itself.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the file is absent or its hash differs. A hash that could not be computed
        /// counts as up to date, so the file is not queued.
        /// </summary>
        private static bool GetIsNeedDownLoadFile(string filePath,string md5)
        {
            if (File.Exists(filePath))
            {
                string s1 = GetMD5FromFile(filePath);
                if (s1.Equals("") || s1.Equals(md5))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// path is joined to exeName and is also the working directory, so it should end with a
        /// separator. Returns true only when the process started.
        /// </summary>
        public static bool TryOpenExe(string path,string exeName)
        {
            if (File.Exists(path + exeName))
            {
                try
                {
                    Process pro = new Process();
                    pro.StartInfo.FileName = path + exeName;
                    pro.StartInfo.UseShellExecute = false;
                    pro.StartInfo.CreateNoWindow = true;//不显示程序窗口
                    pro.StartInfo.WorkingDirectory = path;
                    pro.Start();//启动程序
                }
                catch (Exception err)
                {
                    Console.WriteLine("TryOpenExe: {0}", err.Message);
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates each parent folder of a '/' separated path but not the last segment. For
        /// "a/b/c.txt" it creates "a", then "a/b". The length check skips the empty first segment
        /// of a path that starts with '/'.
        /// </summary>
        public static void CreatePath(string path)
        {
            string[] arr = path.Split('/');
            StringBuilder temppath = new StringBuilder();
            for (int i = 0; i < arr.Length - 1; i++)
            {
                string item = arr[i];
                temppath.Append(item);
                if (temppath.Length > 0 && !Directory.Exists(temppath.ToString()))
                {
                    Directory.CreateDirectory(temppath.ToString());
                }
                temppath.Append("/");
            }
        }

        /// <summary>
        /// Uses the largest unit not above the value and truncates: 1023 gives "1023B", 1536 gives
        /// "1KB".
        /// </summary>
        public static string GetAutoSizeString(long size)
        {
            if (DownLoadManager.KBCount > size)
            {
                return size + "B";
            }
            else if (DownLoadManager.MBCount > size)
            {
                return size / DownLoadManager.KBCount + "KB";
            }
            else if (DownLoadManager.GBCount > size)
            {
                return size / DownLoadManager.MBCount + "MB";
            }
            else if (DownLoadManager.TBCount > size)
            {
                return size / DownLoadManager.GBCount + "GB";
            }
            else
            {
                return size / DownLoadManager.TBCount + "TB";
            }
        }

        /// <summary>
        /// Returns null when the INI file is absent, otherwise the four keys of section "info".
        /// </summary>
        public static SystemInfo GetIniInfo(string path)
        {
            SystemInfo info = null;
            INIHelper helper = new INIHelper(path);
            if (helper.ExistINIFile())
            {
                info = new SystemInfo();
                info.m_ram = helper.Read("info", "ram");
                info.m_cpu = helper.Read("info", "cpu");
                info.m_mac = helper.Read("info", "mac");
                info.m_system_type = helper.Read("info", "system_type");
            }
            return info;
        }

        /// <summary>
        /// Writes only when the file does not exist yet, so stored values are never overwritten
        /// here.
        /// </summary>
        public static void SetIniInfo(string path, SystemInfo info)
        {
            INIHelper helper = new INIHelper(path);
            if (!helper.ExistINIFile())
            {
                helper.Write("info", "ram", info.m_ram);
                helper.Write("info", "cpu", info.m_cpu);
                helper.Write("info", "mac", info.m_mac);
                helper.Write("info", "system_type", info.m_system_type);
            }
        }

        /// <summary>
        /// Appends a line stamped with local time to log.txt in the application base directory, and
        /// swallows every error.
        /// </summary>
        public static void Log(string logstring)
        {
            if (isDebugLog == false)
                return;
            try
            {
                string Path = AppDomain.CurrentDomain.BaseDirectory + "log.txt";
                if (!File.Exists(Path))
                {
                    FileStream fs = File.Create(Path);
                    fs.Close();
                    fs.Dispose();
                }
                using (StreamWriter sw = new StreamWriter(Path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " " + logstring);
                }
                long size = 0;
                using (FileStream fs = File.OpenRead(Path))
                {
                    size = fs.Length;
                }
                // Checked after each write: past 2 MB the file is deleted and the next call starts
                // a new one.
                const long maxRoom = 2 * MBCount;//大于2M清理
                if (size > maxRoom)
                {
                    File.Delete(Path);
                }
            }
            catch
            {

            }

        }

    }
}
