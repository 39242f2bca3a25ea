// The receipt printer of a finished sale. On this machine there is no printer: the receipt is written
// to standard output, which stands in for the device.
using System.Text;
using ComercialAPP.Models;

namespace ComercialAPP.Services
{
    public class ReciboPrinter : IReciboPrinter
    {
        public Task ImprimirVendaAsync(
            ClienteModel cliente,
            List<ProdutoSelecionadoModel> produtos,
            FormaPagamentoModel formaPagamento,
            decimal total,
            string usuario)
        {
            var recibo = new StringBuilder();
            recibo.AppendLine("========== RECIBO DE VENDA ==========");
            recibo.AppendLine($"Cliente: {cliente.Nome}");
            foreach (var produto in produtos)
                recibo.AppendLine($"{produto.Quantidade} x {produto.Descricao} {produto.PrecoUnitario:C} = {produto.Total:C}");
            recibo.AppendLine($"Pagamento: {formaPagamento.Descricao}");
            recibo.AppendLine($"Total: {total:C}");
            recibo.AppendLine($"Usuário: {usuario}");
            recibo.AppendLine($"Data: {DateTime.Now:dd/MM/yyyy HH:mm:ss}");
            recibo.AppendLine("=====================================");

            Console.Out.Write(recibo.ToString());
            return Task.CompletedTask;
        }
    }
}
