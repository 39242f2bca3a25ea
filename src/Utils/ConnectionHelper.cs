/*
 * Builds SQL Server connection strings from saved preferences: either the main database's server
 * and name, or the commercial server. The commercial database name is fixed, and that connection
 * enables MultipleActiveResultSets.
 */
namespace ComercialAPP.Utils
{
    public static class ConnectionHelper
    {
        public static string GetConnectionString()
        {
            // Unset preferences fall back to the local machine and the master database.
            string ipservidor = Preferences.Get("ip_servidor", "127.0.0.1");
            string banco = Preferences.Get("banco_dados", "master");

            return $"Server={ipservidor};Database={banco};User Id=sa;Password=YOUR_DB_PASSWORD;Encrypt=True;TrustServerCertificate=True;";
        }

        public static string GetConnectionStringComercial()
        {
            string servidor = Preferences.Get("servidor_comercial", "203.0.113.10, 14330");

            return $"Server = {servidor}; Database = BancoVendas; User id = app_sql; Password = YOUR_DB_PASSWORD; MultipleActiveResultSets = true; TrustServerCertificate = True";
        }
    }
}
