/*
 * Company identified by a numeric code and a short name.
 */
namespace ComercialAPP.Models
{
    public class EmpresaModel
    {
        public int Codigo { get; set; }
        public string NomeReduzido { get; set; }
    }
}
