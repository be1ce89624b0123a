/*
 * Groups the name, email, company, telephone and password a customer supplies to register; each
 * field is a plain settable string.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    public class CustomerRegistrationRequest
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmailAddress { get; set; }

        public string CompanyName { get; set; }

        public string TelephoneNumber { get; set; }

        public string Password { get; set; }
    }
}
