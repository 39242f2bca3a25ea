/*
 * A product picked for a sale, with quantity defaulting to 1.
 */
namespace ComercialAPP.Models
{
    public class ProdutoSelecionadoModel
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; } = "";
        public int Quantidade { get; set; } = 1;
        public decimal PrecoUnitario { get; set; }
        /// <summary>
        /// Recomputed on each read, e.g. 3 × 2.50 gives 7.50.
        /// </summary>
        public decimal Total => PrecoUnitario * Quantidade;
    }
}
