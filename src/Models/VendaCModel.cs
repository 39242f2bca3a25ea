/*
 * Header of one sale as filled by VendasService.BuscarVendas: code, total, both dates, client name
 * and stripped CNPJ; that method leaves CodCliente and CodEmp unset.
 */
using System;

namespace ComercialAPP.Models
{
    public class VendaCModel
    {
        public int Codigo { get; set; }
        public string CodCliente { get; set; }
        public string CodEmp { get; set; }
        public decimal TotalVenda { get; set; }
        public string CNPJ { get; set; }
        public DateTime DataHoraVenda { get; set; }
        public DateTime DataMovimento { get; set; }
        public string NomeCliente { get; set; }
    }
}
