/*
 * Looks up products for the company code stored in app preferences and picks the query from the
 * shape of the search term. An all-digit term is tried first as a barcode and then, only if that
 * finds nothing, as an internal product code. Any other term is matched as a substring of the
 * description. The public method opens one connection and hands it to the private helper for each
 * query, and the helper binds the parameters and maps the rows.
 */
using ComercialAPP.Models;
using ComercialAPP.Utils;
using Microsoft.Data.SqlClient;
using Microsoft.Maui.Storage;

namespace ComercialAPP.Services;

public static class ProdutoService
{
    /// <summary>
    /// termo must not be null, because All is called on it directly. An empty string passes the
    /// all-digit test, so it takes the numeric path and ends with an empty list when int.TryParse
    /// fails in the helper.
    /// </summary>
    public static async Task<List<ProdutoModel>> BuscarProdutosAsync(string termo)
    {
        // Read on every call, so a company change in preferences applies to the next search; with
        // nothing stored, the queries filter on company "0".
        string codigoEmpresa =
            Preferences.Get("CodEmpresa", "0");

        // One connection serves up to two queries in turn, which works because each helper call
        // disposes its reader before it returns.
        using var connection =
            new SqlConnection(
                ConnectionHelper.GetConnectionString());

        await connection.OpenAsync();

        // ==========================================
        // SOMENTE NUMÉRICO
        // Pode ser:
        // - EAN
        // - Código Interno
        // ==========================================
        if (termo.All(char.IsDigit))
        {
            // 1) PRIMEIRO: busca por EAN

            var resultadoPorEan =
                await BuscarListaAsync(
                    connection,

                    @"
                    SELECT 
                        prd.Codigo,
                        ean.EAN,
                        prd.Descricao,
                        pre.PrecoVenda,
                        est.EstoqueAtual
                    FROM Produto prd
                    INNER JOIN ProdutoEstoque est ON prd.Codigo = est.CodProduto
                    INNER JOIN Ean ean ON prd.Codigo = ean.CodProduto
                    INNER JOIN ProdutoPreco pre ON prd.Codigo = pre.CodProduto
                    WHERE ean.EAN = @termo
                      AND est.CodEmp = @codigoEmpresa
                      AND pre.CodEmp = @codigoEmpresa
                ",
                    termo,
                    codigoEmpresa);

            // The barcode query uses an inner join on Ean, so it finds only products that have a
            // barcode; the fallback below uses a left join. A product with several Ean rows comes
            // back once per row.
            if (resultadoPorEan.Any())
                return resultadoPorEan;

            // 2) DEPOIS: busca por Código Interno

            var resultadoPorCodigoInterno =
                await BuscarListaAsync(
                    connection,

                    @"
                    SELECT 
                        prd.Codigo,
                        ean.EAN,
                        prd.Descricao,
                        pre.PrecoVenda,
                        est.EstoqueAtual
                    FROM Produto prd
                    INNER JOIN ProdutoEstoque est ON prd.Codigo = est.CodProduto
                    LEFT JOIN Ean ean ON prd.Codigo = ean.CodProduto
                    INNER JOIN ProdutoPreco pre ON prd.Codigo = pre.CodProduto
                    WHERE prd.Codigo = @codigoInterno
                      AND est.CodEmp = @codigoEmpresa
                      AND pre.CodEmp = @codigoEmpresa
                ",
                    termo,
                    codigoEmpresa,
                    termoEhCodigoInterno: true);

            // A term of digits too long for int, such as 99999999999, fails TryParse in the
            // helper, so it returns an empty list without querying.
            return resultadoPorCodigoInterno;
        }

        // ==========================================
        // TEXTO LIVRE
        // ==========================================
        var resultadoPorDescricao =
            await BuscarListaAsync(
                connection,

                @"
                SELECT 
                    prd.Codigo,
                    ean.EAN,
                    prd.Descricao,
                    pre.PrecoVenda,
                    est.EstoqueAtual
                FROM Produto prd
                INNER JOIN ProdutoEstoque est ON prd.Codigo = est.CodProduto
                LEFT JOIN Ean ean ON prd.Codigo = ean.CodProduto
                INNER JOIN ProdutoPreco pre ON prd.Codigo = pre.CodProduto
                WHERE prd.Descricao LIKE @termo
                  AND est.CodEmp = @codigoEmpresa
                  AND pre.CodEmp = @codigoEmpresa
                ORDER BY prd.Descricao
            ",
                $"%{termo}%",
                codigoEmpresa);

        return resultadoPorDescricao;
    }

    private static async Task<List<ProdutoModel>> BuscarListaAsync(
        SqlConnection connection,
        string sql,
        string termo,
        string codigoEmpresa,
        bool termoEhCodigoInterno = false)
    {
        var lista = new List<ProdutoModel>();

        using var command = new SqlCommand(sql, connection);

        if (termoEhCodigoInterno)
        {
            if (!int.TryParse(termo, out var codigo))
                return lista;

            command.Parameters.AddWithValue(
                "@codigoInterno",
                codigo);
        }
        else
        {
            command.Parameters.AddWithValue(
                "@termo",
                termo);
        }

        command.Parameters.AddWithValue(
            "@codigoEmpresa",
            codigoEmpresa);

        using var reader =
            await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            // Under the left-join queries, a product without a barcode has DBNull in EAN, whose
            // ToString gives an empty string. A missing price or stock becomes 0.
            lista.Add(new ProdutoModel
            {
                CodigoInterno =
                    reader["Codigo"]?.ToString(),

                CodigoBarras =
                    reader["EAN"]?.ToString(),

                DescricaoCompleta =
                    reader["Descricao"]?.ToString(),

                PrecoVenda =
                    reader["PrecoVenda"] != DBNull.Value
                        ? Convert.ToDecimal(
                            reader["PrecoVenda"])
                        : 0,

                Estoque =
                    reader["EstoqueAtual"] != DBNull.Value
                        ? Convert.ToDecimal(
                            reader["EstoqueAtual"])
                        : 0
            });
        }

        return lista;
    }
}
