/*
 * Downloads one URL over HTTP into a local file for a single DownloadFileInfo and reports through
 * two events. eventDownloadIng gets the job index and the running byte total. eventDownloadDone
 * gets the index on success or -1 on failure. The job's size decides whether an existing partial
 * file is resumed, and its MD5 decides whether the result is accepted.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;


namespace LanderApplication
{
    class DownloadThread
    {

        public DownloadFileInfo info;
        public delegate void EventDownLoadIng(int index, long value);
        public delegate void EventDownLoadDone(int index);
        public event EventDownLoadIng eventDownloadIng;
        public event EventDownLoadDone eventDownloadDone;

        public DownloadThread(DownloadFileInfo info)
        {
            this.info = info;
        }

        /// <summary>
        /// Returns true only when the whole body was written and, if checking is on, the hash
        /// matches or could not be computed.
        /// </summary>
        public bool DownLoad(string url, string filename)
        {
            Stream stream = null;
            Stream fs = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.ServicePoint.ConnectionLimit = Int32.MaxValue;
                // Limits GetResponse to 3000 ms.
                request.Timeout = 3000;
                if (File.Exists(filename))
                {
                    fs = File.OpenWrite(filename);
                    // A file shorter than the expected size is resumed: with 400 of 1000 bytes on
                    // disk, the Range header asks for bytes 400 onward.
                    if (fs.Length < info.size)
                    {
                        fs.Seek(fs.Length, SeekOrigin.Current);
                        request.AddRange(fs.Length);
                    }
                    else
                    {
                        // A file at or above the expected size is truncated and downloaded again
                        // from the start.
                        fs.Close();
                        fs = new FileStream(filename, FileMode.Create);
                    }
                }
                else
                {
                    fs = new FileStream(filename, FileMode.Create);
                }

                // Progress starts from the bytes already on disk, so reported totals cover the
                // whole file.
                long length = fs.Length;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                byte[] buffer = new byte[1024];
                int read_length = stream.Read(buffer, 0, buffer.Length);
                try
                {
                    while (read_length > 0)
                    {
                        length += read_length;
                        fs.Write(buffer, 0, read_length);
                        read_length = stream.Read(buffer, 0, buffer.Length);
                        if (eventDownloadIng != null)
                        {
                            eventDownloadIng(info.index, length);
                        }
                    }
                }
                catch (Exception)
                {
                    request.Abort();
                    response.Close();
                    fs.Close();
                    stream.Close();
                    System.Threading.Thread.Sleep(100);
                    if (eventDownloadDone != null)
                    {
                        eventDownloadDone(-1);
                    }
                    return false;
                }

                request.Abort();
                response.Close();
                fs.Close();
                stream.Close();
                String s = DownLoadManager.GetMD5FromFile(filename);
                // An empty hash means the file could not be read, and it is not treated as a
                // mismatch.
                if (info.isCheckMd5 && (!(s.Equals(info.md5)) && (!s.Equals(""))))
                {
                    System.Threading.Thread.Sleep(100);
                    if (eventDownloadDone != null)
                    {
                        eventDownloadDone(-1);
                    }
                    return false;

                }
                System.Threading.Thread.Sleep(100);
                if (eventDownloadDone != null)
                {
                    eventDownloadDone(info.index);
                }
                return true;
            }
            catch (Exception e)
            {
                DownLoadManager.Log("DownLoad Exception:" + e.Message);
                if (fs != null)
                {
                    fs.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                System.Threading.Thread.Sleep(100);
                if (eventDownloadDone != null)
                {
                    eventDownloadDone(-1);
                }
                return false;
            }
           
        }

        

    }
}
