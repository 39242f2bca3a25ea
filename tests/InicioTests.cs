/*
 * Tests for the app's start: which login form opens with and without saved settings, how the
 * Externo and Interno buttons switch it, which menu each login mode gets, and the date mask on the
 * sales screen. Ligar starts the app either with a settings file path or with preference pairs,
 * and EntrarInterno and EntrarExterno log in directly. Saved settings decide the mode, internal
 * showing a company picker and external a CNPJ field.
 */
namespace ComercialAPP.Tests;

/// <summary>Start, settings, the login form and the menu.</summary>
[Collection("App")]
public class InicioTests(Ambiente ambiente)
{
    [Fact]
    public void SemConfiguracaoAbreOLoginExterno()
    {
        // With no settings the external login opens, asking for a CNPJ and showing no company
        // picker.
        var tela = ambiente.Ligar().Fazer("mostrar");

        Assert.Contains("===== Login =====", tela);
        Assert.Contains("[4] ✎ CNPJ:", tela);
        Assert.DoesNotContain("Selecione a empresa", tela);
    }

    [Fact]
    public void ConfiguracaoSalvaSobreviveAoReinicioEAbreOModoInterno()
    {
        ambiente.Limpar();
        ambiente.Sql("Loja", "INSERT INTO Empresa VALUES (1, 'LOJA CENTRO')");
        // The temp file is deleted right away, so the app starts with no settings file at that
        // path and has to create it.
        var arquivo = Path.GetTempFileName();
        File.Delete(arquivo);

        // Button 1 opens the settings, where fields 1 and 2 take the server address and the
        // database name.
        var tela = ambiente.Ligar(arquivo).Fazer("tocar 1", "digitar 1 " + ambiente.Endereco, "digitar 2 Loja", "tocar Salvar");
        Assert.EndsWith("[7] (Entrar)", tela.TrimEnd());

        // A second start with the same file reads the saved settings and lists the company seeded
        // in Loja.
        tela = ambiente.Ligar(arquivo).Fazer("mostrar");
        Assert.Contains("▾ Selecione a empresa: LOJA CENTRO", tela);
        Assert.DoesNotContain("✎ CNPJ", tela);
    }

    [Fact]
    public void BotoesDeModoTrocamOFormularioEUsuarioFicaEmMaiusculas()
    {
        var aparelho = ambiente.Ligar(("ip_servidor", ambiente.Endereco), ("banco_dados", "Loja"), ("Cnpj_Empresa", "12.345.678/0001-90"));

        // Field 5 is the user; "joão" is shown uppercased, and the saved Cnpj_Empresa fills the
        // CNPJ field.
        var tela = aparelho.Fazer("tocar Externo", "digitar 5 joão");
        Assert.Contains("Acesse externamente com usuário, senha e CNPJ", tela);
        Assert.Contains("✎ CNPJ: 12.345.678/0001-90", tela);
        Assert.Contains("✎ Usuário: JOÃO", tela);
        Assert.DoesNotContain("Selecione a empresa", tela);

        tela = aparelho.Fazer("tocar Interno");
        Assert.Contains("Acesse usando a configuração interna da empresa", tela);
        Assert.Contains("▾ Selecione a empresa", tela);
        Assert.DoesNotContain("✎ CNPJ", tela);
    }

    [Fact]
    public void MenuAbreAsFuncoesDoModoDoLogin()
    {
        ambiente.Limpar();
        var interno = ambiente.EntrarInterno();
        var menu = interno.Fazer("mostrar");
        // Internal login gets product lookup, inventories and goods pre-entry; external login gets
        // sales, statistics and products.
        Assert.Contains("[1] (Consulta de Produto)\n[2] (Inventários)\n[3] (Pré-Entrada de Mercadoria)", menu);
        Assert.DoesNotContain("(Vendas)", menu);
        Assert.Contains("===== Consulta de Produto =====", interno.Fazer("tocar Consulta de Produto"));

        var externo = ambiente.EntrarExterno();
        menu = externo.Fazer("mostrar");
        Assert.Contains("[1] (Vendas)\n[2] (Estatísticas)\n[3] (Produtos)", menu);
        Assert.DoesNotContain("Consulta de Produto", menu);
        Assert.Contains("===== Vendas =====", externo.Fazer("tocar Vendas"));
    }

    [Fact]
    public void DataDeVendasTemMascaraEDataImpossivelEAvisada()
    {
        ambiente.Limpar();
        var aparelho = ambiente.EntrarExterno();

        // The digits 25122024 are masked as 25/12/2024.
        var tela = aparelho.Fazer("tocar Vendas", "digitar 5 25122024");
        Assert.Contains("✎ Data inicial: 25/12/2024", tela);

        // 31/02/2024 passes the mask but is not a real date, and the error appears only when
        // Buscar is pressed.
        tela = aparelho.Fazer("digitar 5 31022024", "tocar Buscar");
        Assert.Contains("*** Atenção: Data inicial inválida.", tela);
    }
}
