/*
 * Payment method record with description, type, installments and days; its string fields start
 * empty rather than null.
 */
namespace ComercialAPP.Models
{
    public class FormaPagamentoModel
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; } = "";
        public string TipoPagamento { get; set; } = "";
        public int Parcelas { get; set; }
        public int Dias { get; set; }
        public int CodCliente { get; set; }
        public int CodFormaPagamento { get; set; }
    }
}
