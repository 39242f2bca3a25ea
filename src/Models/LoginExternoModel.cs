namespace ComercialAPP.Models
{
    /// <summary>
    /// A user of the central database, as found by the external login.
    /// </summary>
    public class LoginExternoModel
    {
        public int Codigo { get; set; }
        public int CodVendedor { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public string CNPJ { get; set; }
    }
}
