/*
 * Reads and updates stock-count inventories in the database given by
 * ConnectionHelper.GetConnectionString. First, open inventories (Status 'I') of the company stored
 * in the CodEmpresa preference are listed. Their products, previous counts and counted items are
 * then looked up by inventory code, and AtualizarContagemAsync overwrites a product's count. The
 * update itself checks neither whether the inventory is open nor whether the product allows
 * decimals; InventarioEstaAbertoAsync and ProdutoPermiteDecimalAsync are separate calls a caller
 * runs beforehand. Every method opens and disposes its own connection.
 */
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;
using ComercialAPP.Models;
using ComercialAPP.Utils;
using Microsoft.Extensions.Configuration;


namespace ComercialAPP.Services
{
    public static class InventarioService
    {
        public static async Task<List<InventarioModel>> BuscarInventariosAsync()
        {
            // Without a stored company the code "0" is used, which only matches inventories saved
            // under that code.
            string codigoEmpresa = Preferences.Get("CodEmpresa", "0");

            using var connection = new SqlConnection(ConnectionHelper.GetConnectionString());
            await connection.OpenAsync();

            // Style 103 gives dd/mm/yyyy and style 14 gives hh:mi:ss:mmm, cut to its first 8
            // characters. The column therefore comes back as text like dd/mm/yyyy hh:mi:ss.
            string query = @"
                SELECT 
                    Codigo,
                    Status,
                    UsuarioUltimaGravacao,
                    CONVERT(VARCHAR(10), DataHoraInicio, 103) + ' ' + CONVERT(VARCHAR(8), DataHoraInicio, 14) AS DataHoraInicio,
                    Tipo,
                    CodSecao,
                    CodProduto,
                    CodFamilia
                FROM InventarioC
                WHERE CodEmp = @codigoEmpresa
                  AND Status = 'I'
            ";

            var lista = new List<InventarioModel>();

            using var command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@codigoEmpresa", codigoEmpresa);

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // P, S and F are expanded to readable names, and any other code is kept as is. A
                // NULL column reaches this point as an empty string, because DBNull.Value converts
                // to "".
                string tipo = reader["Tipo"]?.ToString();
                if (tipo == "P")
                    tipo = "PRODUTO";
                else if (tipo == "S")
                    tipo = "SEÇÃO";
                else if (tipo == "F")
                    tipo = "FAMÍLIA";

                // Only Codigo is checked for DBNull and mapped to 0. The other columns become
                // empty strings when NULL.
                lista.Add(new InventarioModel
                {
                    CodigoInventario = reader["Codigo"] != DBNull.Value ? Convert.ToInt32(reader["Codigo"]) : 0,
                    UsuarioInventario = reader["UsuarioUltimaGravacao"]?.ToString(),
                    DataInventario = reader["DataHoraInicio"]?.ToString(),
                    TipoInventario = tipo,
                    CodSecao = reader["CodSecao"]?.ToString(),
                    CodProduto = reader["CodProduto"]?.ToString(),
                    CodFamilia = reader["CodFamilia"]?.ToString()
                });
            }

            return lista;
        }

        public static async Task<List<ProdutoInventarioModel>> BuscarProdutosInventarioAsync(string codInventario)
        {
            var lista = new List<ProdutoInventarioModel>();

            using var connection = new SqlConnection(ConnectionHelper.GetConnectionString());
            await connection.OpenAsync();

            // The inner join leaves out inventory items whose product is missing from Produto.
            // Uncounted items show a count of 0.
            string query = @"
        SELECT d.CodProduto, p.Descricao, ISNULL(d.Contagem1, 0) AS Contagem
        FROM InventarioD d
        INNER JOIN Produto p ON d.CodProduto = p.Codigo
        WHERE d.CodInventarioC = @codInventario
        ORDER BY p.Descricao";

            using var command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@codInventario", codInventario);

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                lista.Add(new ProdutoInventarioModel
                {
                    CodigoProduto = reader["CodProduto"].ToString(),
                    Descricao = reader["Descricao"].ToString(),
                    Contagem = Convert.ToDecimal(reader["Contagem"])
                });
            }

            return lista;
        }


        public static async Task<float> ObterContagemAnteriorAsync(string codInventario, string codProduto)
        {
            using var connection = new SqlConnection(ConnectionHelper.GetConnectionString());
            await connection.OpenAsync();

            // SUM without GROUP BY always returns one row, and ISNULL makes it 0 when no item
            // matches, so the null check below is only a fallback. The decimal sum is narrowed to
            // float.
            string query = @"SELECT ISNULL(SUM(Contagem1), 0) FROM InventarioD WHERE CodProduto = @codProduto AND CodInventarioC = @codInventario";

            using var command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@codProduto", codProduto);
            command.Parameters.AddWithValue("@codInventario", codInventario);

            var result = await command.ExecuteScalarAsync();
            return result != null ? Convert.ToSingle(result) : 0;
        }

        public static async Task AtualizarContagemAsync(string codInventario, string codProduto, float novaContagem)
        {
            using var connection = new SqlConnection(ConnectionHelper.GetConnectionString());
            await connection.OpenAsync();

            // Replaces the count rather than adding to it, and stamps the server's current time.
            // When no item matches, nothing changes and no error is raised, since the affected-row
            // count is ignored.
            string query = @"UPDATE InventarioD 
                        SET Contagem1 = @novaContagem, DatahoraContagem1 = GETDATE()
                        WHERE CodInventarioC = @codInventario AND CodProduto = @codProduto";

            using var command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@novaContagem", novaContagem);
            command.Parameters.AddWithValue("@codInventario", codInventario);
            command.Parameters.AddWithValue("@codProduto", codProduto);

            await command.ExecuteNonQueryAsync();
        }

        public static async Task<bool> ProdutoPermiteDecimalAsync(string codigoProduto)
        {
            using var connection = new SqlConnection(ConnectionHelper.GetConnectionString());
            await connection.OpenAsync();

            string query = "SELECT PermiteDecimal FROM Produto WHERE Codigo = @codigoProduto";

            using var command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@codigoProduto", codigoProduto);

            var result = await command.ExecuteScalarAsync();
            // Returns false when the product does not exist (null result) or when PermiteDecimal
            // is NULL (its text is empty). Only the exact value "S" gives true.
            return result != null && result.ToString() == "S";
        }

        //Validar se o inventario e aberto
        public static async Task<bool> InventarioEstaAbertoAsync(string codInventario)
        {
            using var connection = new SqlConnection(ConnectionHelper.GetConnectionString());
            await connection.OpenAsync();

            string query = "SELECT Status FROM InventarioC WHERE Codigo = @codInventario";
            using var command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@codInventario", codInventario);

            var result = await command.ExecuteScalarAsync();
            // "I" is the same open status that BuscarInventariosAsync filters on. An unknown
            // inventory gives false.
            return result != null && result.ToString() == "I";
        }

        public static async Task<List<ProdutoInventarioModel>> BuscarProdutosContabilizadosAsync(string codInventario)
        {
            var lista = new List<ProdutoInventarioModel>();

            using var connection = new SqlConnection(ConnectionHelper.GetConnectionString());
            await connection.OpenAsync();

            // Works like BuscarProdutosInventarioAsync but keeps only counts above zero, so an
            // item explicitly counted as 0 is treated like an uncounted one.
            string query = @"
        SELECT d.CodProduto, p.Descricao, ISNULL(d.Contagem1, 0) AS Contagem
        FROM InventarioD d
        INNER JOIN Produto p ON d.CodProduto = p.Codigo
        WHERE d.CodInventarioC = @codInventario
          AND ISNULL(d.Contagem1, 0) > 0
        ORDER BY p.Descricao";

            using var command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@codInventario", codInventario);

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                lista.Add(new ProdutoInventarioModel
                {
                    CodigoProduto = reader["CodProduto"].ToString(),
                    Descricao = reader["Descricao"].ToString(),
                    Contagem = Convert.ToDecimal(reader["Contagem"])
                });
            }

            return lista;
        }


    }
}
