namespace ComercialAPP.ViewsModels
{
    /// <summary>
    /// Server address and database name of the shop's own database, kept in Preferences.
    /// </summary>
    public class ConfiguracaoViewModel
    {
        public string IpServidor { get; set; } = Preferences.Get("ip_servidor", string.Empty);
        public string BancoDados { get; set; } = Preferences.Get("banco_dados", string.Empty);

        public void Salvar()
        {
            Preferences.Set("ip_servidor", IpServidor?.Trim() ?? "");
            Preferences.Set("banco_dados", BancoDados?.Trim() ?? "");
        }
    }
}
