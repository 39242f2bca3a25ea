/*
 * Builds sales statistics for one CNPJ over a date range from the commercial database: payment
 * totals per type, the number and sum of sales, and their average. Two queries run one after
 * another on a single open connection, and each reader is disposed before the next command runs.
 * Both queries fill the same EstatisticasModel. Any exception yields null rather than a partial
 * model.
 */
using ComercialAPP.Models;
using ComercialAPP.Utils;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;

namespace ComercialAPP.Services
{
    public class BuscaEstatisticasService
    {
        public async Task<EstatisticasModel> BuscarEstatisticaPagamentosAsync(string cnpj, DateTime dataInicio, DateTime dataFim)
        {
            try
            {
                cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "").Replace(",", "");

                // Dates are sent as yyyy-MM-dd text in VarChar parameters, which drops the time
                // part. BETWEEN includes both ends of the range.
                string datainicial = dataInicio.ToString("yyyy-MM-dd");
                string datafinal = dataFim.ToString("yyyy-MM-dd");
                var estatistica = new EstatisticasModel();

                // Configuração da conexão
                using var conn = new SqlConnection(ConnectionHelper.GetConnectionStringComercial());
                await conn.OpenAsync();

                // Consulta 1: Valores brutos dos pagamentos
                using (var cmd = new SqlCommand(@"
                    SELECT TipoPagamento, SUM(Valor) Valor 
                    FROM ContaReceber 
                    WHERE CNPJ = @CNPJ 
                      AND DataMovimento BETWEEN @DataInicio AND @DataFim
                    GROUP BY TipoPagamento", conn))
                {
                    cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
                    cmd.Parameters.Add("@DataInicio", SqlDbType.VarChar).Value = datainicial;
                    cmd.Parameters.Add("@DataFim", SqlDbType.VarChar).Value = datafinal;

                    using var reader = await cmd.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        var tipoPagamento = reader.GetString(reader.GetOrdinal("TipoPagamento"));
                        var valor = reader.GetDecimal(reader.GetOrdinal("Valor"));

                        // Only DIN, CRC, CRD and PIX are mapped. Rows of other types are read and
                        // ignored, and a type absent from the period leaves its property at its
                        // default.
                        if (tipoPagamento == "DIN")
                            estatistica.Dinheiro = valor;

                        if (tipoPagamento == "CRC")
                            estatistica.Cartao = valor;

                        if (tipoPagamento == "CRD")
                            estatistica.Crediario = valor;

                        if (tipoPagamento == "PIX")
                            estatistica.PIX = valor;
                    }
                }


                // Consulta 2: Informações de vendas
                using (var cmd = new SqlCommand(@"
                    SELECT COUNT(*) AS QtdVendas, SUM(TotalVenda) AS TotalVendas
                    FROM VendaC
                    WHERE CNPJ = @CNPJ
                      AND DataMovimento BETWEEN @DataInicio AND @DataFim", conn))
                {
                    cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
                    cmd.Parameters.Add("@DataInicio", SqlDbType.VarChar).Value = datainicial;
                    cmd.Parameters.Add("@DataFim", SqlDbType.VarChar).Value = datafinal;

                    using var reader = await cmd.ExecuteReaderAsync();
                    // COUNT(*) without GROUP BY always returns one row. SUM gives NULL when no
                    // sale matches, and that NULL is mapped to 0.
                    if (await reader.ReadAsync())
                    {
                        estatistica.QuantidadeVendas = reader["QtdVendas"] != DBNull.Value
                            ? Convert.ToInt32(reader["QtdVendas"]) : 0;

                        estatistica.Faturamento = reader["TotalVendas"] != DBNull.Value
                            ? Convert.ToDecimal(reader["TotalVendas"]) : 0;
                    }
                }

                // Calcula ticket médio
                if (estatistica.QuantidadeVendas > 0)
                {
                    // For example, Faturamento 1500 and 4 sales give a ticket of 375. The guard
                    // above avoids dividing by zero and leaves TicketMedio at its default when
                    // there are no sales.
                    estatistica.TicketMedio = estatistica.Faturamento / estatistica.QuantidadeVendas;
                }

                return estatistica;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao buscar estatísticas: " + ex.Message);
                // Callers must check for null, which stands for any failure, including a null
                // cnpj.
                return null;
            }
        }
    }
}
