/*
 * Inventory session header with code, user, date and type, plus section, product and family codes,
 * all kept as strings.
 */
namespace ComercialAPP.Models
{
    public class InventarioModel
    {
        public int CodigoInventario { get; set; }
        public string UsuarioInventario { get; set; }
        public string DataInventario { get; set; }
        public string TipoInventario { get; set; }
        public string CodSecao { get; set; }
        public string CodProduto { get; set; }
        public string CodFamilia { get; set; }
    }
}
