/*
 * Searches the commercial database for one CNPJ's products whose description contains a filter
 * text, and returns them ordered by description. Errors are logged to the console and turned into
 * an empty list, so a failed search looks the same as one with no matches.
 */
using ComercialAPP.Models;
using ComercialAPP.Utils;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace ComercialAPP.Services
{
    public class BuscaProdutosService
    {
        /// <summary>
        /// The configuration passed in is neither kept nor read.
        /// </summary>
        public BuscaProdutosService(IConfiguration config)
        {

        }

        public async Task<List<ProdutoBuscaModel>> BuscarProdutosAsync(string cnpj, string filtro)
        {
            try
            {
                cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "").Replace(",", "");

                // A blank filter becomes "%", which matches every description; otherwise "cola"
                // becomes "%cola%". Any % or _ the user types also acts as a LIKE wildcard.
                if (string.IsNullOrWhiteSpace(filtro))
                {
                    filtro = "%";
                }
                else
                {
                    filtro = "%" + filtro + "%";
                }

                List<ProdutoBuscaModel> Lista = new List<ProdutoBuscaModel>();

                using var conn = new SqlConnection(ConnectionHelper.GetConnectionStringComercial());
                using var cmd = new SqlCommand(@"
                    SELECT CodProduto, Descricao, PrecoCusto, PrecoVenda, EstoqueAtual, EstoqueMinimo
                    FROM Produto
                    WHERE CNPJ = @CNPJ
                      AND Descricao LIKE @Filtro
                    ORDER BY Descricao", conn);

                cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
                cmd.Parameters.Add("@Filtro", SqlDbType.VarChar).Value = filtro;

                await conn.OpenAsync();
                using var reader = await cmd.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    // The integer product code is turned into text. Stock values are read as
                    // decimal and rounded by Convert.ToInt32 to the nearest integer, with halves
                    // going to the even one: 2.5 gives 2, 3.5 gives 4.
                    Lista.Add(new ProdutoBuscaModel
                    {
                        Codigo = reader.GetInt32(reader.GetOrdinal("CodProduto")).ToString(),
                        Descricao = reader.GetString(reader.GetOrdinal("Descricao")),
                        PrecoCusto = reader.GetDecimal(reader.GetOrdinal("PrecoCusto")),
                        PrecoVenda = reader.GetDecimal(reader.GetOrdinal("PrecoVenda")),
                        EstoqueAtual = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("EstoqueAtual"))),
                        EstoqueMinimo = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("EstoqueMinimo"))),
                    });
                }

                return Lista;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao buscar produtos: " + ex.Message);
                return new List<ProdutoBuscaModel>();
            }
        }
    }
}
