/*
 * Tests for goods pre-entry: products found by EAN, code or description are added with a quantity
 * and stay pending in PreEntradaMercadoriaD until removed. The list shows only the logged-in
 * user's rows, and removing an item deletes its row. The second test checks that an empty search,
 * an unknown code or EAN, or a quantity that is not a number writes nothing.
 */
namespace ComercialAPP.Tests;

[Collection("App")]
public class PreEntradaTests(Ambiente ambiente)
{
    [Fact]
    public void ProdutosAdicionadosFicamPendentesAteRemover()
    {
        ambiente.Limpar();
        ambiente.Sql("Loja", """
            INSERT INTO Produto VALUES (1001, 'ARROZ TIPO 1', 'N'), (1002, 'FEIJAO CARIOCA', 'N');
            INSERT INTO EAN VALUES ('7891000100103', 1001), ('7891000200209', 1002);
            INSERT INTO PreEntradaMercadoriaD (CodProduto, Quantidade, Status, CodEmp, Usuario) VALUES (1002, 9, 'P', 1, 'OUTRO');
            """);
        var aparelho = ambiente.EntrarInterno();

        var tela = aparelho.Fazer("tocar Pré-Entrada de Mercadoria");
        Assert.DoesNotContain("-- 1 --", tela);

        // "> 2" answers the quantity prompt that Adicionar opens.
        aparelho.Fazer("digitar 1 7891000100103", "tocar Buscar", "tocar Adicionar", "> 2");
        tela = aparelho.Fazer("digitar 1 feijao", "tocar Buscar", "tocar Adicionar", "> 2,5");
        Assert.Contains("Pendentes\n-- 1 --\n   ARROZ TIPO 1\n   Código: 1001\n   Quantidade: 2\n   [4] (Remover)\n-- 2 --\n   FEIJAO CARIOCA\n   Código: 1002\n   Quantidade: 2,5", tela);
        // The row is stored with ADMIN's user name, company 1, status P and the decimal quantity
        // 2,5 as 2.500.
        Assert.Equal("1002:2.500:P:1:ADMIN", ambiente.Sql("Loja",
            "SELECT string_agg(CodProduto || ':' || Quantidade || ':' || Status || ':' || CodEmp || ':' || Usuario, ',') FROM PreEntradaMercadoriaD WHERE CodProduto = 1002 AND Usuario = 'ADMIN'"));

        // Button 4 is the Remover of the first pending item, ARROZ.
        tela = aparelho.Fazer("tocar 4");
        Assert.Contains("Pendentes\n-- 1 --\n   FEIJAO CARIOCA", tela);
        Assert.DoesNotContain("-- 2 --", tela);
        // Two rows remain, the other user's and the feijão, so removal deletes the row.
        Assert.Equal(2L, ambiente.Sql("Loja", "SELECT COUNT(*) FROM PreEntradaMercadoriaD"));
    }

    [Fact]
    public void BuscaSemResultadoOuQuantidadeQueNaoENumeroNaoGravam()
    {
        ambiente.Limpar();
        ambiente.Sql("Loja", "INSERT INTO Produto VALUES (1001, 'ARROZ TIPO 1', 'N')");
        var aparelho = ambiente.EntrarInterno();
        aparelho.Fazer("tocar Pré-Entrada de Mercadoria");

        Assert.Contains("*** Atenção: Informe o EAN, código ou descrição do produto.", aparelho.Fazer("tocar Buscar"));
        // An unknown code and an unknown EAN give the same message.
        Assert.Contains("*** Produto não encontrado", aparelho.Fazer("digitar 1 1009", "tocar Buscar"));
        Assert.Contains("*** Produto não encontrado", aparelho.Fazer("digitar 1 7890000000000", "tocar Buscar"));
        // "duas" is not a number, so nothing is written, as the final count of zero confirms.
        Assert.Contains("*** Erro: Quantidade inválida.", aparelho.Fazer("digitar 1 arroz", "tocar Buscar", "tocar Adicionar", "> duas"));
        Assert.Equal(0L, ambiente.Sql("Loja", "SELECT COUNT(*) FROM PreEntradaMercadoriaD"));
    }
}
