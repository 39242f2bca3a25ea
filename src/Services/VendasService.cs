/*
 * Reads sales for one CNPJ from the commercial database. BuscarVendas returns sale headers in a
 * date range, and BuscarProdutosVenda returns the items of one of those sales by its code. Each
 * call strips punctuation from the CNPJ, opens its own SqlConnection from ConnectionHelper and
 * runs a parameterized query, so no state is shared. Both return null instead of throwing on any
 * failure, so callers must tell null (failure) from an empty list (no rows).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ComercialAPP.Models;
using ComercialAPP.Utils;

namespace ComercialAPP.Services
{
    public class VendasService
    {
        public async Task<List<VendaCModel>> BuscarVendas(string cnpj, DateTime dataInicio, DateTime dataFim)
        {
            try
            {
                // Removes mask characters so the filter compares digits only, e.g.
                // "12.345.678/0001-90" becomes "12345678000190"; a null cnpj throws here and lands
                // in the catch.
                cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "").Replace(",", "");

                // Any time of day on either argument is dropped, and both bounds go to the query
                // as yyyy-MM-dd text.
                var dataInicial = dataInicio.ToString("yyyy-MM-dd");
                var dataFinal = dataFim.ToString("yyyy-MM-dd");

                var lista = new List<VendaCModel>();

                string connectionString = ConnectionHelper.GetConnectionStringComercial();

                using (var conn = new SqlConnection(connectionString))
                using (var cmd = new SqlCommand(@"
                SELECT CodVenda, TotalVenda, DataMovimento, DataHoraVenda, NomeCliente
                FROM VendaC
                WHERE CNPJ = @CNPJ
                  AND DataMovimento BETWEEN @DataInicio AND @DataFim
                ORDER BY DataMovimento DESC", conn))
                {
                    cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
                    cmd.Parameters.Add("@DataInicio", SqlDbType.VarChar).Value = dataInicial;
                    cmd.Parameters.Add("@DataFim", SqlDbType.VarChar).Value = dataFinal;

                    await conn.OpenAsync();

                    using var reader = await cmd.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // NomeCliente goes through the indexer and ToString, so a database NULL
                        // becomes an empty string, while a NULL in the typed columns makes the Get
                        // calls throw and the method return null; CNPJ gets the stripped value.
                        lista.Add(new VendaCModel()
                        {
                            Codigo = reader.GetInt32(reader.GetOrdinal("CodVenda")),
                            TotalVenda = reader.GetDecimal(reader.GetOrdinal("TotalVenda")),
                            DataMovimento = reader.GetDateTime(reader.GetOrdinal("DataMovimento")),
                            DataHoraVenda = reader.GetDateTime(reader.GetOrdinal("DataHoraVenda")),
                            NomeCliente = reader["NomeCliente"].ToString(),

                            CNPJ = cnpj
                        });
                    }

                    // Returning inside the using blocks disposes the reader, command and
                    // connection once the list is built.
                    return lista;
                }
            }
            catch (Exception ex)
            {
                var erro = ex.Message; 
                // Any exception from connecting, querying or reading yields null, never a partial
                // list.
                return null;
            }
        }
        public async Task<List<VendaDModel>> BuscarProdutosVenda(int codigoVenda, string cnpj)
        {
            try
            {
                // Same stripping as BuscarVendas, so both queries filter on the same CNPJ form.
                cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "").Replace(",", "");

                var lista = new List<VendaDModel>();

                string connectionString = ConnectionHelper.GetConnectionStringComercial();

                using (var conn = new SqlConnection(connectionString))
                using (var cmd = new SqlCommand(@"
                SELECT NomeProduto, Quantidade, PrecoVenda, PrecoTotal
                FROM VendaD
                WHERE CNPJ = @CNPJ
                 and CodVendaC = @CodVendaC", conn))
                {
                    cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
                    cmd.Parameters.Add("@CodVendaC", SqlDbType.VarChar).Value = codigoVenda;

                    await conn.OpenAsync();

                    using var reader = await cmd.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // A NULL NomeProduto makes GetString throw, so the whole call returns
                        // null.
                        lista.Add(new VendaDModel()
                        {
                            NomeProduto = reader.GetString(reader.GetOrdinal("NomeProduto")),
                            Quantidade = reader.GetDecimal(reader.GetOrdinal("Quantidade")),
                            PrecoVenda = reader.GetDecimal(reader.GetOrdinal("PrecoVenda")),
                            PrecoTotal = reader.GetDecimal(reader.GetOrdinal("PrecoTotal")),
                        });
                    }

                    return lista;
                }
            }
            catch (Exception ex)
            {
                var erro = ex.Message;
                return null;
            }
        }
    }
}
