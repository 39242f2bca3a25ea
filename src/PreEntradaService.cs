/*
 * Handles pre-entry of goods against a SQL Server database: it looks up products, records pending
 * entry rows, lists them and deletes them. Each public method opens its own connection from
 * ConnectionHelper and disposes it when done. GetProdutoEntrada sends its queries through the
 * shared Buscar helper on a single open connection. Inserts and listings are scoped by the
 * "CodEmpresa" and "Usuario" values in Preferences, so rows recorded by InsereProdutoBanco show up
 * in BuscaProdutosPendentes for the same company and user.
 */
using ComercialAPP.Models;
using Microsoft.Data.SqlClient;
using Microsoft.Maui.Storage;
using System.Text.Json;
using ComercialAPP.Utils;
using Microsoft.Maui.Controls;

internal class PreEntradaService
{
    /// <summary>
    /// Chooses the query from the shape of the term and stops at the first step that applies. For
    /// example, "123" tries an EAN match and then a product-code match, while "cafe" goes straight
    /// to a description search. An empty term passes the digit check, gets no EAN match and fails
    /// int.TryParse, so it returns an empty list. A null term throws in All.
    /// </summary>
    public async Task<List<ProdutoModel>> GetProdutoEntrada(string termoBusca)
    {
        using (var connection = new SqlConnection(ConnectionHelper.GetConnectionString()))
        {
            await connection.OpenAsync();

            // A 13-digit barcode such as 7891234567890 passes this check but exceeds int range, so
            // only the EAN lookup runs for it.
            if (termoBusca.All(char.IsDigit))
            {
                // Primeira tentativa: EAN exato
                var listaExatoEAN = await Buscar(connection,
                    "SELECT prd.Codigo, prd.Descricao, ea.EAN FROM Produto prd " +
                    "JOIN EAN ea ON ea.CodProduto = prd.Codigo WHERE ea.EAN = @termo",
                    termoBusca);

                if (listaExatoEAN.Any()) return listaExatoEAN;

                // A digit-only term too large for int, such as a long unregistered barcode, is no
                // product code: the empty EAN result is returned without querying.
                if (!int.TryParse(termoBusca, out _)) return listaExatoEAN;

                // Segunda tentativa: Código exato
                var listaExatoCodigo = await Buscar(connection,
                    "SELECT prd.Codigo, prd.Descricao, ea.EAN FROM Produto prd " +
                    "LEFT JOIN EAN ea ON ea.CodProduto = prd.Codigo WHERE prd.Codigo = @termo",
                    termoBusca);

                // The LEFT JOIN keeps products that have no EAN and returns one row for each EAN a
                // product has.
                return listaExatoCodigo;
            }

            // Busca aproximada por descrição
            var listaDescricao = await Buscar(connection,
                "SELECT prd.Codigo, prd.Descricao, ea.EAN FROM Produto prd " +
                "LEFT JOIN EAN ea ON ea.CodProduto = prd.Codigo WHERE prd.Descricao LIKE @termo",
                $"%{termoBusca}%");

            // The term is wrapped in % on both sides, so it matches anywhere in the description.
            return listaDescricao;
        }
    }

    private async Task<List<ProdutoModel>> Buscar(SqlConnection connection, string sql, string parametro)
    {
        var lista = new List<ProdutoModel>();

        using (var command = new SqlCommand(sql, connection))
        {
            command.Parameters.AddWithValue("@termo", parametro);
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // When a LEFT JOIN finds no EAN, reader["EAN"] is DBNull.Value, not null. The
                    // ?. therefore does not apply, and ToString gives an empty CodigoBarras.
                    lista.Add(new ProdutoModel
                    {
                        CodigoInterno = reader["Codigo"].ToString(),
                        Descricao = reader["Descricao"].ToString(),
                        CodigoBarras = reader["EAN"]?.ToString()
                        
                    });
                }
            }
        }

        return lista;
    }

    /// <summary>
    /// The INSERT and SELECT SCOPE_IDENTITY() run in one batch, so the scalar returned is the
    /// identity generated by this insert.
    /// </summary>
    public async Task<int> InsereProdutoBanco(int codigoProduto, decimal quantidade)
    {
        using (var connection = new SqlConnection(ConnectionHelper.GetConnectionString()))
        {
            // A missing company defaults to "0" and a missing user to an empty string, and the
            // insert still runs.
            string codigoEmpresa = Preferences.Get("CodEmpresa", "0");
            string usuario = Preferences.Get("Usuario", string.Empty);

            await connection.OpenAsync();

            var command = new SqlCommand(@"
            INSERT INTO PreEntradaMercadoriaD (CodProduto, Quantidade, Status, CodEmp, Usuario)
            VALUES (@codigo, @quantidade, @status, @codEmp, @usuario);
            
            SELECT SCOPE_IDENTITY();
        ", connection);

            command.Parameters.AddWithValue("@codigo", codigoProduto);
            command.Parameters.AddWithValue("@quantidade", quantidade);
            // BuscaProdutosPendentes filters on this same 'P' value, so rows inserted here appear
            // there.
            command.Parameters.AddWithValue("@status", "P"); // Status padrão: Pendente
            command.Parameters.AddWithValue("@codEmp", codigoEmpresa);
            command.Parameters.AddWithValue("@usuario", usuario);

            var result = await command.ExecuteScalarAsync();
            // SCOPE_IDENTITY yields a numeric value, which Convert.ToInt32 narrows to the int
            // returned.
            return Convert.ToInt32(result);
        }
    }

    /// <summary>
    /// Reads the same preference keys as the insert, so it lists only this company's and user's
    /// pending rows. A product with several EANs appears once per EAN, each time with the same
    /// CodigoEntrada.
    /// </summary>
    public async Task<List<ProdutoModel>> BuscaProdutosPendentes()
    {
        var lista = new List<ProdutoModel>();

        string codigoEmpresa = Preferences.Get("CodEmpresa", "0");
        string usuario = Preferences.Get("Usuario", string.Empty);

        using (var connection = new SqlConnection(ConnectionHelper.GetConnectionString()))
        {
            await connection.OpenAsync();

            var command = new SqlCommand(@"
            SELECT ped.Codigo, ped.CodProduto, ped.Quantidade, ped.Status, prd.Descricao, ea.EAN
            FROM PreEntradaMercadoriaD ped
            JOIN Produto prd ON prd.Codigo = ped.CodProduto
            LEFT JOIN EAN ea ON ea.CodProduto = prd.Codigo
            WHERE ped.Status = 'P' AND ped.CodEmp = @codEmp and ped.Usuario = @usuario
        ", connection);

            command.Parameters.AddWithValue("@codEmp", codigoEmpresa);
            command.Parameters.AddWithValue("@usuario", usuario);

            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    lista.Add(new ProdutoModel
                    {
                        CodigoEntrada = reader["Codigo"].ToString(),
                        CodigoInterno = reader["CodProduto"].ToString(),
                        Descricao = reader["Descricao"].ToString(),
                        CodigoBarras = reader["EAN"]?.ToString(),
                        Quantidade = Convert.ToDecimal(reader["Quantidade"]),
                    });
                }
            }
        }

        return lista;
    }

    /// <summary>
    /// Deletes by entry code alone, whatever the row's status, company or user. It returns false
    /// when no row matched, for example an entry that was already removed.
    /// </summary>
    public async Task<bool> RemoveProdutoBanco(int codigoEntrada)
    {
        using (var connection = new SqlConnection(ConnectionHelper.GetConnectionString()))
        {
            await connection.OpenAsync();

            var command = new SqlCommand(@"DELETE FROM PreEntradaMercadoriaD WHERE Codigo = @codigoEntrada", connection);
            command.Parameters.AddWithValue("@codigoEntrada", codigoEntrada);

            int rowsAffected = await command.ExecuteNonQueryAsync();
            return rowsAffected > 0;
        }
    }
}
