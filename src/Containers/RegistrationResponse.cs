/*
 * Plain result holding a numeric code, a message and a string value.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    // 注册响应
    public class RegistrationResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string Value { get; set; }
    }
}
