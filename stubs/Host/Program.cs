// Stand-in for the phone: starts ComercialAPP in this terminal (see Telefone and Terminal).
// Options: --preferencias <arquivo>        where the phone keeps the app's Preferences
//          --servidor-comercial <servidor>  where BancoVendas is found (the SQL Server stand-in, 127.0.0.1, 1433)
using ComercialAPP.Host;

var opcoes = args.Chunk(2).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
var preferencias = opcoes.GetValueOrDefault("--preferencias",
    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".comercialapp-preferencias.json"));

var terminal = new Terminal(Console.Out, preferencias);
terminal.Telefone.Preferencias.Set("servidor_comercial", opcoes.GetValueOrDefault("--servidor-comercial", "127.0.0.1, 1433"));
terminal.Telefone.Ligar();
terminal.Rodar();
