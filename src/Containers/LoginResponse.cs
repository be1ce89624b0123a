/*
 * Models a login reply: a numeric code and message wrap a LoginValue holding the response text,
 * the customer's id, names and company.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    public class LoginResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public LoginValue Value { get; set; }
    }

    public class LoginValue
    {
        public string Response { get; set; }
        public int CustomerId { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string CustomerCompanyName { get; set; }
    }
}
