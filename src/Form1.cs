/*
 * Launcher window that, once shown, updates the game files on a background thread and then starts
 * the game. The constructor reads the update settings from config.ini in the base folder and loads
 * the cached machine details from info.ini, gathering and saving them when none can be read.
 * RunUpdate downloads the file list, asks DownLoadManager which entries need fetching, downloads
 * them one by one while passing progress to the UI through Invoke, and finally tries to open the
 * configured executable. PostEvent sends a fire-and-forget report request carrying an event name,
 * a time stamp and the machine details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic.Devices;

namespace LanderApplication
{
    public partial class Form1 : Form
    {
        public static Form1 Instance;
        private string m_url;
        private string m_list_name;
        private string m_save_path;
        private string m_exe_name;
        private string m_report_url;
        private SystemInfo m_info;

        public Form1(string basePath)
        {
            InitializeComponent();
            Instance = this;
            // Paths are joined by plain concatenation, so basePath must end with a separator, as
            // the tests' folders do; keys missing from config.ini read as "".
            INIHelper helper = new INIHelper(basePath + "config.ini");
            m_url = helper.Read("config", "url");
            m_list_name = helper.Read("config", "list");
            // Later paths are appended to m_save_path with +, so save_path needs a trailing
            // separator too, e.g. "Game/" gives dir + "Game/filelist.txt".
            m_save_path = Path.Combine(basePath, helper.Read("config", "save_path"));
            m_exe_name = helper.Read("config", "exe");
            m_report_url = helper.Read("config", "report_url");
            m_info = DownLoadManager.GetIniInfo(basePath + "info.ini");
            if (m_info == null)
            {
                // Takes the MAC of the first non-loopback interface in the order the system lists
                // them, or "" when there is none.
                string mac = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.GetPhysicalAddress().ToString()).FirstOrDefault() ?? "";
                // RAM is stored as a size string, e.g. 1073741824 bytes becomes "1GB".
                m_info = new SystemInfo(DownLoadManager.GetAutoSizeString((long)new ComputerInfo().TotalPhysicalMemory),
                    Environment.ProcessorCount.ToString(), mac, Environment.OSVersion.ToString());
                DownLoadManager.SetIniInfo(basePath + "info.ini", m_info);
            }
        }

        public void PostEvent(string name)
        {
            // Each value is escaped, so "Unix 6" is sent as "Unix%206", as the tests expect.
            string url = m_report_url + "?event=" + Uri.EscapeDataString(name) + "&time=" + DownLoadManager.GetTimeStamp()
                + "&ram=" + Uri.EscapeDataString(m_info.m_ram) + "&cpu=" + Uri.EscapeDataString(m_info.m_cpu)
                + "&mac=" + Uri.EscapeDataString(m_info.m_mac) + "&system_type=" + Uri.EscapeDataString(m_info.m_system_type);
            // The request runs on a pool thread and swallows every error, so reporting never
            // blocks or fails the caller.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadString(url);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            // Downloads run off the UI thread so the window stays responsive; RunUpdate uses
            // Invoke for every UI change.
            new Thread(RunUpdate) { IsBackground = true }.Start();
        }

        internal void RunUpdate()
        {
            DownLoadManager.CreatePath(m_save_path + m_list_name);
            // On a failed download DownLoad returns false, and for a bad checksum the tests show
            // eventDownloadDone raised with -1, which OnDownloadDone turns into the failure
            // message.
            DownloadThread listThread = new DownloadThread(new DownloadFileInfo(0));
            listThread.eventDownloadDone += OnDownloadDone;
            if (!listThread.DownLoad(m_url + m_list_name, m_save_path + m_list_name))
            {
                return;
            }
            long all_size = 0;
            long done_size = 0;
            // Per the tests, only entries that differ from disk are returned, their sizes are
            // summed into all_size, and a malformed list yields null.
            List<DownloadFileInfo> list = DownLoadManager.GetDownLoadList(m_save_path + m_list_name, m_save_path, ref all_size);
            if (list == null)
            {
                OnDownloadDone(-1);
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                DownloadFileInfo info = list[i];
                info.index = i;
                DownLoadManager.CreatePath(m_save_path + info.path);
                DownloadThread thread = new DownloadThread(info);
                // The handler runs on the download thread and Invoke marshals it to the UI; with
                // done_size 400, value 100 and all_size 1000 the bar shows 50.
                thread.eventDownloadIng += (index, value) => Invoke(new Action(() =>
                {
                    progressBar1.Value = (int)((done_size + value) * 100 / all_size);
                    label1.Text = DownLoadManager.GetAutoSizeString(done_size + value) + " / " + DownLoadManager.GetAutoSizeString(all_size);
                }));
                thread.eventDownloadDone += OnDownloadDone;
                // Stops at the first failing file; whatever remains is compared again at the next
                // start.
                if (!thread.DownLoad(m_url + info.path, m_save_path + info.path))
                {
                    return;
                }
                done_size += info.size;
            }
            if (DownLoadManager.TryOpenExe(m_save_path, m_exe_name))
            {
                // Close has to run on the UI thread, so it goes through Invoke.
                Invoke(new Action(Close));
            }
            else
            {
                Invoke(new Action(() => label1.Text = "The game could not be started."));
                PostEvent("game_start_failed");
            }
        }

        /// <summary>
        /// Only -1 marks a failure; any other index is ignored.
        /// </summary>
        private void OnDownloadDone(int index)
        {
            if (index == -1)
            {
                Invoke(new Action(() => label1.Text = "The update failed; it resumes at the next start."));
            }
        }
    }
}
