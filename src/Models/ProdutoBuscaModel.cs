namespace ComercialAPP.Models
{
    /// <summary>
    /// A product of the product list, with prices and stock levels.
    /// </summary>
    public class ProdutoBuscaModel
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public decimal PrecoCusto { get; set; }
        public decimal PrecoVenda { get; set; }
        public int EstoqueAtual { get; set; }
        public int EstoqueMinimo { get; set; }
    }
}
