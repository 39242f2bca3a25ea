using ComercialAPP.Host;
using ComercialAPP.SqlServer;
using Npgsql;

namespace ComercialAPP.Tests;

/// <summary>
/// The SQL Server stand-in on a free port, with fresh shop and BancoVendas databases made from
/// src/Database; each test empties them and inserts its own rows.
/// </summary>
public class Ambiente
{
    public const string Cnpj = "12345678000190";
    static readonly string Postgres = Environment.GetEnvironmentVariable("POSTGRES") ?? "Host=/var/run/postgresql";
    static readonly string Raiz = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    public ServidorTds Servidor { get; } = new(0, Postgres, "teste_");

    public Ambiente()
    {
        Servidor.CriarBanco("Loja", Path.Combine(Raiz, "src/Database/Loja.sql"));
        Servidor.CriarBanco("BancoVendas", Path.Combine(Raiz, "src/Database/BancoVendas.sql"));
        Servidor.Iniciar();
    }

    public string Endereco => $"127.0.0.1,{Servidor.Porta}";

    /// <summary>Runs SQL on the stand-in's PostgreSQL database for Loja or BancoVendas.</summary>
    public object? Sql(string banco, string sql)
    {
        using var conexao = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Postgres) { Database = Servidor.NomeNoPostgres(banco) }.ConnectionString);
        conexao.Open();
        return new NpgsqlCommand(sql, conexao).ExecuteScalar();
    }

    public void Limpar()
    {
        foreach (var banco in new[] { "Loja", "BancoVendas" })
            Sql(banco, "DO $$ DECLARE t text; BEGIN FOR t IN SELECT tablename FROM pg_tables WHERE schemaname = 'public' " +
                       "LOOP EXECUTE 'TRUNCATE ' || t || ' RESTART IDENTITY'; END LOOP; END $$");
    }

    /// <summary>A phone with the app started on it, its Preferences set as given beforehand.</summary>
    public Aparelho Ligar(params (string Chave, string Valor)[] preferencias) => Ligar(null, preferencias);

    public Aparelho Ligar(string? arquivo, params (string Chave, string Valor)[] preferencias)
    {
        var aparelho = new Aparelho(arquivo);
        aparelho.Terminal.Telefone.Preferencias.Set("servidor_comercial", Endereco);
        foreach (var (chave, valor) in preferencias)
            aparelho.Terminal.Telefone.Preferencias.Set(chave, valor);
        aparelho.Terminal.Telefone.Ligar();
        aparelho.Terminal.Mostrar();
        return aparelho;
    }

    public Aparelho LigarInterno() => Ligar(("ip_servidor", Endereco), ("banco_dados", "Loja"));

    /// <summary>Logs in as ADMIN of company 1 (LOJA CENTRO) and leaves the phone on the menu.</summary>
    public Aparelho EntrarInterno()
    {
        Sql("Loja", "INSERT INTO Empresa VALUES (1, 'LOJA CENTRO'); INSERT INTO Usuario (Usuario, Senha) VALUES ('ADMIN', '123')");
        var aparelho = LigarInterno();
        aparelho.Fazer("digitar 5 admin", "digitar 6 123", "tocar Entrar");
        return aparelho;
    }

    /// <summary>Logs in as VENDEDOR (seller 7) of the shop with CNPJ 12.345.678/0001-90 and leaves the phone on the menu.</summary>
    public Aparelho EntrarExterno()
    {
        Sql("BancoVendas", $"INSERT INTO Usuario (CodVendedor, Usuario, Senha, CNPJ) VALUES (7, 'VENDEDOR', '123', '{Cnpj}')");
        var aparelho = Ligar();
        aparelho.Fazer("digitar 4 12.345.678/0001-90", "digitar 5 vendedor", "digitar 6 123", "tocar Entrar");
        return aparelho;
    }
}

[CollectionDefinition("App")]
public class Colecao : ICollectionFixture<Ambiente>;

/// <summary>stubs/Host's phone, driven by the commands a person types there.</summary>
public class Aparelho(string? arquivo)
{
    public Terminal Terminal { get; } = new(TextWriter.Null, arquivo) { EsperaPorResposta = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// Runs the commands in turn; a line "> x" after a command is the answer typed to a dialog it
    /// opens. Returns everything shown meanwhile, dialogs included.
    /// </summary>
    public string Fazer(params string[] comandos)
    {
        var texto = new System.Text.StringBuilder();
        for (int i = 0; i < comandos.Length; i++)
        {
            for (int j = i + 1; j < comandos.Length && comandos[j].StartsWith("> "); j++)
                Terminal.Entrada.Add(comandos[j][2..]);
            if (!comandos[i].StartsWith("> "))
                texto.Append(Terminal.Executar(comandos[i]));
        }
        return texto.ToString();
    }

    public string Preferencia(string chave) => Terminal.Telefone.Preferencias.Get(chave, "");
}
