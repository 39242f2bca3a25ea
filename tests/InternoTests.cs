/*
 * Tests for the internally logged-in screens: product lookup by EAN, code or description, the
 * barcode reader, the list of open inventories and the counting done in them. The Produtos helper
 * seeds products, EANs, stock and prices in Loja for companies 1 and 2, and the Inventarios helper
 * adds inventory headers and items on top of it. Login is always as company 1, so company 2's
 * stock, prices and inventory must never appear. The counting tests read InventarioD directly to
 * check what was really stored.
 */
namespace ComercialAPP.Tests;

/// <summary>Product lookup, barcode reading, open inventories and their count, logged in internally.</summary>
[Collection("App")]
public class InternoTests(Ambiente ambiente)
{
    /// <summary>
    /// Seeds two rice products and a cheese that allows decimal quantities ('S'); "1004" is both
    /// the EAN of product 1002 and the code of product 1004, and company 2 gets its own stock and
    /// price for 1001.
    /// </summary>
    void Produtos()
    {
        ambiente.Limpar();
        ambiente.Sql("Loja", """
            INSERT INTO Empresa VALUES (2, 'OUTRA LOJA');
            INSERT INTO Produto VALUES (1001, 'ARROZ TIPO 1', 'N'), (1002, 'ARROZ INTEGRAL', 'N'), (1004, 'QUEIJO KG', 'S');
            INSERT INTO EAN VALUES ('7891000100103', 1001), ('1004', 1002);
            INSERT INTO ProdutoEstoque VALUES (1001, 1, 12.5), (1002, 1, 3), (1004, 1, 1), (1001, 2, 99);
            INSERT INTO ProdutoPreco VALUES (1001, 1, 27.9), (1002, 1, 9.99), (1004, 1, 49.9), (1001, 2, 1);
            """);
    }

    [Fact]
    public void ConsultaPorEanCodigoEDescricao()
    {
        Produtos();
        var aparelho = ambiente.EntrarInterno();
        aparelho.Fazer("tocar Consulta de Produto");

        var tela = aparelho.Fazer("digitar 1 7891000100103", "tocar Buscar");
        // The result shows company 1's price and stock (27,90 and 12,500), not company 2's 1 and
        // 99, with stock given three decimals.
        Assert.Contains("ARROZ TIPO 1\nCódigo: 1001 / Barras: 7891000100103\nPreço de Venda: R$ 27,90\nEstoque: 12,500", tela);

        tela = aparelho.Fazer("digitar 1 1001", "tocar Buscar");
        Assert.Contains("Código: 1001 / Barras: 7891000100103", tela);

        // "arroz" matches two products, listed by description, and "> 2" picks the second one,
        // ARROZ TIPO 1.
        tela = aparelho.Fazer("digitar 1 arroz", "tocar Buscar", "> 2");
        Assert.Contains("1. ARROZ INTEGRAL | Cód: 1002 | EAN: 1004\n    2. ARROZ TIPO 1 | Cód: 1001 | EAN: 7891000100103", tela);
        Assert.Contains("ARROZ TIPO 1\nCódigo: 1001", tela);

        Assert.Contains("Produto não encontrado.", aparelho.Fazer("digitar 1 feijao", "tocar Buscar"));
        // Input made only of spaces counts as empty.
        Assert.Contains("Informe um código ou descrição para buscar.", aparelho.Fazer("digitar 1  ", "tocar Buscar"));
    }

    [Fact]
    public void NumeroQueEEanDeUmProdutoECodigoDeOutroAchaOEan()
    {
        Produtos();
        var aparelho = ambiente.EntrarInterno();

        var tela = aparelho.Fazer("tocar Consulta de Produto", "digitar 1 1004", "tocar Buscar");

        // When a number is both an EAN and a product code, the EAN match wins, so 1004 finds ARROZ
        // INTEGRAL rather than QUEIJO KG.
        Assert.Contains("ARROZ INTEGRAL\nCódigo: 1002 / Barras: 1004", tela);
    }

    [Fact]
    public void LeitorDeCodigoPreencheABuscaEConsulta()
    {
        Produtos();
        var aparelho = ambiente.EntrarInterno();
        aparelho.Fazer("tocar Consulta de Produto");

        // Button 3 opens the reader, and Fechar returns to the lookup, whose screen ends with the
        // barcode button.
        var tela = aparelho.Fazer("tocar 3", "tocar Fechar");
        Assert.Contains("===== Ler Código de Barras =====", tela);
        Assert.EndsWith("[3] (▌▌│▌▌│▌)", tela.TrimEnd());

        // The camera read fills field 1 with the code and runs the search without Buscar being
        // pressed.
        tela = aparelho.Fazer("tocar 3", "camera 7891000100103");
        Assert.Contains("===== Consulta de Produto =====\n[1] ✎ Código de barras, código interno ou descrição: 7891000100103", tela);
        Assert.Contains("ARROZ TIPO 1\nCódigo: 1001", tela);
    }

    /// <summary>
    /// Inventories 1 (type S) and 2 (TOTAL) are open for company 1, inventory 3 is finalized and
    /// inventory 4 belongs to company 2; inventory 1 holds 1001 counted 5 and 1004 not yet counted.
    /// </summary>
    void Inventarios()
    {
        Produtos();
        ambiente.Sql("Loja", """
            INSERT INTO InventarioC (Codigo, CodEmp, Status, Tipo, UsuarioUltimaGravacao, DataHoraInicio) VALUES
                (1, 1, 'I', 'S', 'ANA', '2026-03-05 14:30:15'), (2, 1, 'I', 'TOTAL', 'ANA', '2026-03-06 08:00:00'),
                (3, 1, 'F', 'P', 'ANA', '2026-03-01 08:00:00'), (4, 2, 'I', 'F', 'BIA', '2026-03-01 08:00:00');
            INSERT INTO InventarioD VALUES (1, 1001, 5, NULL), (1, 1004, NULL, NULL), (2, 1001, NULL, NULL), (2, 1002, 2, NULL);
            """);
    }

    [Fact]
    public void InventariosAbertosDaEmpresaEContagemDeCadaUm()
    {
        Inventarios();
        var aparelho = ambiente.EntrarInterno();

        var tela = aparelho.Fazer("tocar Inventários");
        // Only inventories 1 and 2 are listed, with type S shown as SEÇÃO and TOTAL as it is.
        Assert.Contains("-- 1 --\n   1\n   SEÇÃO\n   ANA\n   05/03/2026 14:30:15\n   [1] (Realizar Contagem)\n-- 2 --\n   2\n   TOTAL", tela);
        Assert.DoesNotContain("-- 3 --", tela);

        // Button 2 counts inventory 2, where only 1002, with a count of 2, is listed and the
        // uncounted 1001 is not.
        tela = aparelho.Fazer("tocar 2");
        Assert.Contains("Contagem do Inventário: 2", tela);
        Assert.Contains("-- 1 --\n   1002\n   ARROZ INTEGRAL\n   Contagem: 2,00", tela);
        Assert.DoesNotContain("-- 2 --", tela);

        tela = aparelho.Fazer("voltar", "tocar 1");
        // Inventory 1 lists the uncounted 1004 as 0,00.
        Assert.Contains("-- 1 --\n   1001\n   ARROZ TIPO 1\n   Contagem: 5,00\n-- 2 --\n   1004\n   QUEIJO KG\n   Contagem: 0,00", tela);
    }

    [Fact]
    public void ContagemSomaAoQueJaFoiContado()
    {
        Inventarios();
        var aparelho = ambiente.EntrarInterno();
        aparelho.Fazer("tocar Inventários", "tocar 1");

        // "> 3" adds to the 5 already counted, giving 8 on screen and in Contagem1.
        var tela = aparelho.Fazer("digitar 1 7891000100103", "tocar Buscar", "> 3");

        Assert.Contains("*** Quantidade Conferida: Produto: ARROZ TIPO 1", tela);
        Assert.Contains("ARROZ TIPO 1\n   Contagem: 8,00", tela);
        Assert.Equal(8m, ambiente.Sql("Loja", "SELECT Contagem1 FROM InventarioD WHERE CodInventarioC = 1 AND CodProduto = 1001"));
    }

    [Fact]
    public void QuantidadeDecimalSoParaProdutoQuePermite()
    {
        Inventarios();
        var aparelho = ambiente.EntrarInterno();
        aparelho.Fazer("tocar Inventários", "tocar 1");

        // Product 1001 is flagged 'N', so 2,5 is refused and the previous count of 5 is kept; the
        // cheese, flagged 'S', accepts 2,5.
        var tela = aparelho.Fazer("digitar 1 1001", "tocar Buscar", "> 2,5");
        Assert.Contains("*** Erro: Produto não permite quantidade decimal.", tela);
        Assert.Contains("Contagem anterior: 5", tela);

        tela = aparelho.Fazer("digitar 1 queijo", "tocar Buscar", "> 2,5");
        Assert.Contains("QUEIJO KG\n   Contagem: 2,50", tela);
        Assert.Equal(5m, ambiente.Sql("Loja", "SELECT Contagem1 FROM InventarioD WHERE CodInventarioC = 1 AND CodProduto = 1001"));
    }

    [Fact]
    public void ProdutoForaDaListaSoGravaNoInventarioTotalENadaGravaNoFinalizado()
    {
        Inventarios();
        var aparelho = ambiente.EntrarInterno();
        aparelho.Fazer("tocar Inventários", "tocar 1");

        // 1002 has no row in inventory 1, so it is refused there.
        var tela = aparelho.Fazer("digitar 1 1002", "tocar Buscar");
        Assert.Contains("*** Produto não permitido: Este produto não faz parte do inventário selecionado.", tela);

        // Clearing all counts of inventory 2 leaves nothing listed, so the screen afterwards ends
        // with the one item counted here.
        ambiente.Sql("Loja", "UPDATE InventarioD SET Contagem1 = NULL WHERE CodInventarioC = 2");
        tela = aparelho.Fazer("voltar", "tocar 2", "digitar 1 1001", "tocar Buscar", "> 4");
        Assert.EndsWith("-- 1 --\n   1001\n   ARROZ TIPO 1\n   Contagem: 4,00", tela.TrimEnd());
        Assert.Equal(4m, ambiente.Sql("Loja", "SELECT Contagem1 FROM InventarioD WHERE CodInventarioC = 2 AND CodProduto = 1001"));

        aparelho.Fazer("voltar", "tocar 1");
        // The inventory is finalized straight in the database while its count screen is open, and
        // the next count is refused with Contagem1 left at 5.
        ambiente.Sql("Loja", "UPDATE InventarioC SET Status = 'F' WHERE Codigo = 1");
        tela = aparelho.Fazer("digitar 1 1001", "tocar Buscar", "> 3");
        Assert.Contains("*** Inventário Finalizado: Este inventário foi finalizado e não pode mais ser alterado.", tela);
        Assert.Equal(5m, ambiente.Sql("Loja", "SELECT Contagem1 FROM InventarioD WHERE CodInventarioC = 1 AND CodProduto = 1001"));
    }
}
