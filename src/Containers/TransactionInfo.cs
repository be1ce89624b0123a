/*
 * Records one action on a product SKU and version, and whether that action succeeded.
 */
using System;

namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    // 交易信息
    public class TransactionInfo
    {
        public string ProductSKU { get; set; }
        public string ProductVersion { get; set; }
        public string Action { get; set; }
        public bool Success { get; set; }
    }
}
