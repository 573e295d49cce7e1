/*
 * One download job. The manifest constructor sets path, expected MD5 and size and turns MD5
 * checking on, while the index-only constructor leaves checking off.
 */
namespace LanderApplication
{
    class DownloadFileInfo
    {
        public string path;
        public string md5;
        public long size;
        public int index;
        public bool isCheckMd5;
        public DownloadFileInfo(int index)
        {
            this.index = index;
            this.isCheckMd5 = false;
        }

        public DownloadFileInfo(string path,string md5,long size)
        {
            this.path = path;
            this.md5 = md5;
            this.size = size;
            this.isCheckMd5 = true;
        }
        
    }
}
