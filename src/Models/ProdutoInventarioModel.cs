/*
 * A product's code, description and counted quantity, which may be fractional.
 */
namespace ComercialAPP.Models
{
    public class ProdutoInventarioModel
    {
        public string CodigoProduto { get; set; }
        public string Descricao { get; set; }
        public decimal Contagem { get; set; }
    }
}
