/*
 * Holds sales statistics: revenue, number of sales, average ticket, and totals split by payment
 * type.
 */
namespace ComercialAPP.Models
{
    public class EstatisticasModel
    {
        public decimal Faturamento { get; set; }
        public int QuantidadeVendas { get; set; }
        public decimal TicketMedio { get; set; }

        // Tipos de pagamento
        public decimal Dinheiro { get; set; }
        public decimal Cartao { get; set; }
        public decimal PIX { get; set; }
        public decimal Crediario { get; set; }
    }
}
