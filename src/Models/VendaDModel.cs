/*
 * One item line of a sale, filled per row by VendasService.BuscarProdutosVenda.
 */
namespace ComercialAPP.Models
{
    public class VendaDModel
    {
        public string NomeProduto { get; set; }
        public decimal Quantidade { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal PrecoTotal { get; set; }
    }
}
