/*
 * Plain holder for a name, a company name and a key, with no validation.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    // 包含激活信息的个人详细信息
    internal class PersonalDetail
    {
        internal string Name { get; set; }
        internal string CompanyName { get; set; }
        internal string Key { get; set; } // product key
    }
}
