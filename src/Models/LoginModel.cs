/*
 * Holds the user, password and company fields of a login.
 */
namespace ComercialAPP.Models
{
    public class LoginModel
    {
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public string Empresa { get; set; }
    }
}
