// Stand-in for SQL Server (see ServidorTds): listens on 127.0.0.1 and runs the statements on PostgreSQL.
// Options:
//   --porta <n>                         port to listen on (1433)
//   --postgres <conexão Npgsql>         the PostgreSQL server ("Host=/var/run/postgresql")
//   --banco <Nome>=<arquivo.sql>[,...]  (re)create the database Nome from these T-SQL files; repeatable
using ComercialAPP.SqlServer;

int porta = 1433;
string postgres = "Host=/var/run/postgresql";
var bancos = new List<string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--porta": porta = int.Parse(args[i + 1]); break;
        case "--postgres": postgres = args[i + 1]; break;
        case "--banco": bancos.Add(args[i + 1]); break;
        default: Console.Error.WriteLine("Opção desconhecida: " + args[i]); return 1;
    }
}

var servidor = new ServidorTds(porta, postgres);
foreach (var banco in bancos)
{
    var partes = banco.Split('=', 2);
    servidor.CriarBanco(partes[0], partes[1].Split(','));
    Console.WriteLine($"Banco {partes[0]} criado de {partes[1]}");
}
servidor.Iniciar();
Console.WriteLine($"SQL Server (stand-in sobre PostgreSQL) ouvindo em 127.0.0.1,{servidor.Porta}");
Thread.Sleep(Timeout.Infinite);
return 0;
