/*
 * Contract for printing a sale receipt from the client, chosen products, payment method, total and
 * user name, done asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ComercialAPP.Models;

namespace ComercialAPP.Services
{
    public interface IReciboPrinter
    {
        Task ImprimirVendaAsync(
            ClienteModel cliente,
            List<ProdutoSelecionadoModel> produtos,
            FormaPagamentoModel formaPagamento,
            decimal total,
            string usuario);
    }
}
