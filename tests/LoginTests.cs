/*
 * Login tests for both modes. The internal test points the app at a local relay that stands
 * between it and the shop database, and checks the encryption option that every connection sends.
 * It walks the login through missing fields, a wrong password and the right company, then checks
 * the preferences saved on success. The external test logs in by a punctuated CNPJ where the same
 * user name exists for two stores, so the password has to match the typed store.
 */
using System.Net;
using System.Net.Sockets;

namespace ComercialAPP.Tests;

[Collection("App")]
public class LoginTests(Ambiente ambiente)
{
    [Fact]
    public void LoginInternoNaEmpresaEscolhida()
    {
        ambiente.Limpar();
        ambiente.Sql("Loja", "INSERT INTO Empresa VALUES (1, 'LOJA CENTRO'), (2, 'LOJA BAIRRO'); " +
                             "INSERT INTO Usuario (Usuario, Senha) VALUES ('ADMIN', '123')");
        // The app talks to the relay's address, and the relay forwards everything to the server's
        // real port.
        var (endereco, criptografia) = Retransmissor(ambiente.Servidor.Porta);
        var aparelho = ambiente.Ligar(("ip_servidor", endereco), ("banco_dados", "Loja"));

        var tela = aparelho.Fazer("mostrar");
        // Companies are listed by name, and the first one, LOJA BAIRRO, is preselected.
        Assert.Contains("▾ Selecione a empresa: LOJA BAIRRO  (1. LOJA BAIRRO | 2. LOJA CENTRO)", tela);

        tela = aparelho.Fazer("digitar 5 admin", "tocar Entrar");
        Assert.Contains("*** Atenção: Preencha usuário, senha e empresa.", tela);

        // With the wrong password the login fails, and TipoAcesso is left empty.
        tela = aparelho.Fazer("digitar 6 999", "tocar Entrar");
        Assert.Contains("*** Erro: Usuário, senha ou empresa inválidos.", tela);
        Assert.Equal("", aparelho.Preferencia("TipoAcesso"));

        // Option 2 of field 4 selects LOJA CENTRO, whose code 1 is saved as CodEmpresa.
        tela = aparelho.Fazer("escolher 4 2", "digitar 6 123", "tocar Entrar");
        Assert.Contains("===== Menu =====\n[1] (Consulta de Produto)", tela);
        Assert.Equal(("ADMIN", "1", "INTERNO", "LOJA CENTRO"),
            (aparelho.Preferencia("Usuario"), aparelho.Preferencia("CodEmpresa"), aparelho.Preferencia("TipoAcesso"), aparelho.Preferencia("EmpresaNome")));
        // Every connection to the shop's server asked for encryption (ENCRYPT_ON) in its pre-login.
        Assert.NotEmpty(criptografia);
        Assert.All(criptografia, c => Assert.Equal(1, c));
    }

    /// <summary>
    /// A relay to the stand-in on the given port that keeps the ENCRYPTION option of each
    /// connection's pre-login packet (8-byte header, then token, offset and length per option).
    /// </summary>
    static (string Endereco, List<byte> Criptografia) Retransmissor(int porta)
    {
        // Port 0 lets the system choose a free port, read back from LocalEndpoint when the address
        // is returned.
        var ouvinte = new TcpListener(IPAddress.Loopback, 0);
        ouvinte.Start();
        var criptografia = new List<byte>();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var cliente = (await ouvinte.AcceptTcpClientAsync()).GetStream();
                var servidor = new TcpClient();
                await servidor.ConnectAsync(IPAddress.Loopback, porta);
                var pacote = new byte[4096];
                // The first read of each connection is taken as the whole pre-login packet.
                int lidos = await cliente.ReadAsync(pacote);
                // Options start after the 8-byte header, 5 bytes each, until the 0xFF terminator;
                // token 1 is ENCRYPTION, and its big-endian offset counts from the end of the
                // header, so an offset of 0x001A points to byte 8 + 26 = 34.
                for (int i = 8; pacote[i] != 0xFF; i += 5)
                    if (pacote[i] == 1)
                        lock (criptografia) criptografia.Add(pacote[8 + (pacote[i + 1] << 8 | pacote[i + 2])]);
                // The packet that was read goes to the server first, then both directions are
                // piped without waiting, so the handshake carries on through the relay.
                await servidor.GetStream().WriteAsync(pacote.AsMemory(0, lidos));
                _ = cliente.CopyToAsync(servidor.GetStream());
                _ = servidor.GetStream().CopyToAsync(cliente);
            }
        });
        // The address uses the "host,port" form the app takes in ip_servidor.
        return ($"127.0.0.1,{((IPEndPoint)ouvinte.LocalEndpoint).Port}", criptografia);
    }

    [Fact]
    public void LoginExternoPeloCnpjDigitadoComPontuacao()
    {
        ambiente.Limpar();
        ambiente.Sql("BancoVendas", "INSERT INTO Usuario (CodVendedor, Usuario, Senha, CNPJ) VALUES " +
                                    $"(7, 'VENDEDOR', '123', '{Ambiente.Cnpj}'), (8, 'VENDEDOR', '456', '99999999000199')");
        var aparelho = ambiente.Ligar();

        // Password 456 belongs to the VENDEDOR of the other CNPJ, so the login fails for the typed
        // CNPJ.
        var tela = aparelho.Fazer("digitar 4 12.345.678/0001-90", "digitar 5 vendedor", "digitar 6 456", "tocar Entrar");
        Assert.Contains("*** Erro: Usuário, senha ou CNPJ inválidos.", tela);

        tela = aparelho.Fazer("digitar 6 123", "tocar Entrar");
        Assert.Contains("===== Menu =====\n[1] (Vendas)", tela);
        // CNPJ is saved as Ambiente.Cnpj, the value the sales rows are keyed by, while
        // Cnpj_Empresa keeps the punctuation as typed.
        Assert.Equal((Ambiente.Cnpj, "12.345.678/0001-90", "EXTERNO", "VENDEDOR"),
            (aparelho.Preferencia("CNPJ"), aparelho.Preferencia("Cnpj_Empresa"), aparelho.Preferencia("TipoAcesso"), aparelho.Preferencia("Usuario")));
    }
}
