/*
 * Four machine descriptors held as strings: RAM, CPU, MAC and system type, matching the keys
 * GetIniInfo and SetIniInfo keep in section "info".
 */
namespace LanderApplication
{
    class SystemInfo
    {
        public string m_ram;
        public string m_cpu;
        public string m_mac;
        public string m_system_type;

        public SystemInfo(string ram,string cpu,string mac,string system_type)
        {
            this.m_ram = ram;
            this.m_cpu = cpu;
            this.m_mac = mac;
            this.m_system_type = system_type;
        }

        public SystemInfo()
        {

        }
    }
}
