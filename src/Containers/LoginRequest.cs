/*
 * Pairs the UserDetails value with a password for a login request.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    public class LoginRequest
    {
        public string UserDetails { get; set; }

        public string Password { get; set; }
    }
}
