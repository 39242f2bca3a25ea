/*
 * Checks user credentials and lists companies against two SQL Server databases. LoginAsync and
 * GetEmpresasAsync use the connection built by ConnectionHelper.GetConnectionString, while
 * LoginExternoAsync uses the commercial one. Each method opens and disposes its own connection, so
 * no state is shared and the methods may be called in any order.
 */
using ComercialAPP.Models;
using ComercialAPP.Utils;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace ComercialAPP.Services
{
    public class AuthService
    {
        /// <summary>
        /// Counts rows whose user and password both match. The result is true only when at least
        /// one row matches and the model's Empresa is non-empty; the query still runs when Empresa
        /// is empty.
        /// </summary>
        public async Task<bool> LoginAsync(LoginModel login)
        {
            using var connection = new SqlConnection(ConnectionHelper.GetConnectionString());
            await connection.OpenAsync();

            var comando = new SqlCommand("SELECT COUNT(1) FROM Usuario WHERE Usuario = @usuario AND Senha = @senha", connection);

            comando.Parameters.AddWithValue("@usuario", login.Usuario);
            comando.Parameters.AddWithValue("@senha", login.Senha);

            int result = (int)await comando.ExecuteScalarAsync();

            return result > 0 && !string.IsNullOrEmpty(login.Empresa);
        }

        public async Task<List<LoginExternoModel>> LoginExternoAsync(string cnpj, string usuario, string senha)
        {
            var lista = new List<LoginExternoModel>();
            // Strips the punctuation of a formatted CNPJ so it can match stored digits, e.g.
            // "12.345.678/0001-90" becomes "12345678000190". A null cnpj throws here, before any
            // connection is made.
            cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "").Replace(",", "");
            using var conn = new SqlConnection(ConnectionHelper.GetConnectionStringComercial());

            using var cmd = new SqlCommand(@"SELECT Codigo, CodVendedor, Usuario, Senha, CNPJ
                                   FROM Usuario
                                   WHERE Usuario = @Usuario AND Senha = @Senha AND CNPJ = @CNPJ", conn);
            cmd.Parameters.AddWithValue("@Usuario", usuario);
            cmd.Parameters.AddWithValue("@Senha", senha);
            cmd.Parameters.AddWithValue("@CNPJ", cnpj);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            // Every matching row is returned, so an empty list means the credentials did not
            // match.
            while (await reader.ReadAsync())
            {
                lista.Add(new LoginExternoModel
                {
                    Codigo = reader.GetInt32(reader.GetOrdinal("Codigo")),
                    CodVendedor = reader.GetInt32(reader.GetOrdinal("CodVendedor")),
                    Usuario = reader["Usuario"].ToString(),
                    Senha = reader["Senha"].ToString(),
                    CNPJ = reader["CNPJ"].ToString(),
                });
            }

            return lista;
        }

        public async Task<List<EmpresaModel>> GetEmpresasAsync()
        {
            var empresas = new List<EmpresaModel>();
            try
            {
                using var connection = new SqlConnection(ConnectionHelper.GetConnectionString());
                await connection.OpenAsync();

                var command = new SqlCommand("SELECT Codigo, NomeReduzido FROM Empresa order by NomeReduzido", connection);
                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    // Columns are read by position, so the SELECT must keep Codigo first and
                    // NomeReduzido second.
                    empresas.Add(new EmpresaModel
                    {
                        Codigo = reader.GetInt32(0),
                        NomeReduzido = reader.GetString(1)
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure is only written to the console. The caller then receives whatever
                // was read so far, which may be an empty list.
                Console.WriteLine("Error fetching empresas: " + ex.Message);
            }
            return empresas;
        }
    }
}
