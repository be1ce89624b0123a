/*
 * Property bag describing a user's machine, the installer source and version, and a list of
 * product transactions; it has no behavior of its own.
 */
using System.Collections.Generic;

namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    // 收集和记录 用户机器信息的类
    public class MachineInfo
    {
        public string MachineID { get; set; }
        public string VS { get; set; }
        public string OS { get; set; }
        public string Source { get; set; }
        public string SourceVersion { get; set; } 
        public string SN { get; set; }
        public string AddInfo { get; set; }
        public bool LogUsageData { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<TransactionInfo> Transactions { get; set; }
        public int CustomerId { get; set; }
        public int Mode { get; set; }

    }
}
