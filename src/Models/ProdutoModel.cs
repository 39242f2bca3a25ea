namespace ComercialAPP.Models
{
    /// <summary>
    /// A product as found by a lookup, with its codes, price and stock.
    /// </summary>
    public class ProdutoModel
    {
        public string CodigoEntrada { get; set; }
        public string CodigoInterno { get; set; }
        public string CodigoBarras { get; set; }
        public string Descricao { get; set; }
        public string DescricaoCompleta { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal Estoque { get; set; }
        public decimal Quantidade { get; set; }
    }
}
