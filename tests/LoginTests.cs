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
        var aparelho = ambiente.LigarInterno();

        var tela = aparelho.Fazer("mostrar");
        Assert.Contains("▾ Selecione a empresa: LOJA BAIRRO  (1. LOJA BAIRRO | 2. LOJA CENTRO)", tela);

        tela = aparelho.Fazer("digitar 5 admin", "tocar Entrar");
        Assert.Contains("*** Atenção: Preencha usuário, senha e empresa.", tela);

        tela = aparelho.Fazer("digitar 6 999", "tocar Entrar");
        Assert.Contains("*** Erro: Usuário, senha ou empresa inválidos.", tela);
        Assert.Equal("", aparelho.Preferencia("TipoAcesso"));

        tela = aparelho.Fazer("escolher 4 2", "digitar 6 123", "tocar Entrar");
        Assert.Contains("===== Menu =====\n[1] (Consulta de Produto)", tela);
        Assert.Equal(("ADMIN", "1", "INTERNO", "LOJA CENTRO"),
            (aparelho.Preferencia("Usuario"), aparelho.Preferencia("CodEmpresa"), aparelho.Preferencia("TipoAcesso"), aparelho.Preferencia("EmpresaNome")));
    }

    [Fact]
    public void LoginExternoPeloCnpjDigitadoComPontuacao()
    {
        ambiente.Limpar();
        ambiente.Sql("BancoVendas", "INSERT INTO Usuario (CodVendedor, Usuario, Senha, CNPJ) VALUES " +
                                    $"(7, 'VENDEDOR', '123', '{Ambiente.Cnpj}'), (8, 'VENDEDOR', '456', '99999999000199')");
        var aparelho = ambiente.Ligar();

        var tela = aparelho.Fazer("digitar 4 12.345.678/0001-90", "digitar 5 vendedor", "digitar 6 456", "tocar Entrar");
        Assert.Contains("*** Erro: Usuário, senha ou CNPJ inválidos.", tela);

        tela = aparelho.Fazer("digitar 6 123", "tocar Entrar");
        Assert.Contains("===== Menu =====\n[1] (Vendas)", tela);
        Assert.Equal((Ambiente.Cnpj, "12.345.678/0001-90", "EXTERNO", "VENDEDOR"),
            (aparelho.Preferencia("CNPJ"), aparelho.Preferencia("Cnpj_Empresa"), aparelho.Preferencia("TipoAcesso"), aparelho.Preferencia("Usuario")));
    }
}
