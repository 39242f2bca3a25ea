/*
 * Tests for creating a sale: the Venda helper logs in externally, seeds clients, products and
 * payment methods, and builds a cart, and Finalizar saves it while capturing the receipt printed
 * to the console. The checks then read back the sale header, its items and the receivables from
 * BancoVendas. Installment sales get one open receivable per installment, and cash sales get a
 * single paid one. A CHECK constraint added partway through makes the save fail, and nothing may
 * be left in any of the three tables.
 */
namespace ComercialAPP.Tests;

[Collection("App")]
public class NovaVendaTests(Ambiente ambiente)
{
    /// <summary>Logs in externally, opens Vendas → Nova and picks client, payment method and products.</summary>
    Aparelho Venda(int formaPagamento)
    {
        // Payment 1 is cash in one installment; payment 2 is CRD in 3 installments 30 days apart.
        ambiente.Limpar();
        ambiente.Sql("BancoVendas", $"""
            INSERT INTO ClienteAFV VALUES (1, '{Ambiente.Cnpj}', 'MARIA DA SILVA', 'RUA A'), (2, '{Ambiente.Cnpj}', 'JOSE SOUZA', 'RUA B');
            INSERT INTO ProdutoAFV VALUES (1001, '{Ambiente.Cnpj}', 'ARROZ 5KG', 27.9), (1003, '{Ambiente.Cnpj}', 'CAFE 500G', 15.99);
            INSERT INTO FormaPagamentoAFV VALUES (1, '{Ambiente.Cnpj}', 'DINHEIRO', 'DIN', 1, NULL, 0, 11),
                (2, '{Ambiente.Cnpj}', 'CREDIARIO 3X', 'CRD', 3, 30, 0, 12);
            """);
        var aparelho = ambiente.EntrarExterno();
        aparelho.Fazer("tocar Vendas", "tocar Nova");
        // Finalizar on an empty form only warns.
        Assert.Contains("*** Atenção: Informe o cliente, os produtos e a forma de pagamento.", aparelho.Fazer("tocar Finalizar"));

        // Searching "a" lists both products; button 6 adds ARROZ, 7 adds CAFE, and 6 again raises
        // ARROZ to 2, for 2 × 27,90 + 15,99 = 71,79.
        var tela = aparelho.Fazer("digitar 1 silva", "tocar Buscar Cliente", $"escolher 3 {formaPagamento}",
            "digitar 4 a", "tocar Buscar Produto", "tocar 6", "tocar 7", "tocar 6");
        Assert.Contains("Cliente: MARIA DA SILVA", tela);
        Assert.Contains("ARROZ 5KG\n   Qtd: 2\n   Preço: R$ 27,90\n   Total: R$ 55,80", tela);
        Assert.Contains("Total: R$ 71,79", tela);
        return aparelho;
    }

    string Finalizar(Aparelho aparelho)
    {
        // The receipt goes to standard output, so it is captured and appended to the screen text.
        var impressora = new StringWriter();
        var saida = Console.Out;
        Console.SetOut(impressora);
        try
        {
            return aparelho.Fazer("tocar Finalizar") + impressora;
        }
        finally
        {
            // Standard output is restored even when Fazer throws, so later tests print normally.
            Console.SetOut(saida);
        }
    }

    [Fact]
    public void VendaNoCrediarioGravaParcelasEImprimeORecibo()
    {
        var tela = Finalizar(Venda(2));

        Assert.Contains("*** Venda: Venda gravada com sucesso.", tela);
        // After saving, the form is cleared, so the cart total is back at R$ 0,00.
        Assert.Contains("Total: R$ 0,00", tela);
        Assert.Contains("Cliente: MARIA DA SILVA\n2 x ARROZ 5KG R$ 27,90 = R$ 55,80\n1 x CAFE 500G R$ 15,99 = R$ 15,99\nPagamento: CREDIARIO 3X\nTotal: R$ 71,79\nUsuário: VENDEDOR", tela);
        Assert.Equal($"P|1|7|{Ambiente.Cnpj}|71.79", ambiente.Sql("BancoVendas",
            "SELECT string_agg(Status || '|' || CodCliente || '|' || CodVendedor || '|' || CNPJ || '|' || TotalVenda, ',') FROM VendaCAFV"));
        Assert.Equal("1001:2.000:55.80,1003:1.000:15.99", ambiente.Sql("BancoVendas",
            "SELECT string_agg(CodProduto || ':' || Quantidade || ':' || PrecoTotal, ',' ORDER BY CodProduto) FROM VendaDAFV"));
        // 71,79 / 3 = 23,93 per installment, which adds back to exactly 71,79, due 30, 60 and 90
        // days from today.
        Assert.Equal("CRD:23.93:30,CRD:23.93:60,CRD:23.93:90", ambiente.Sql("BancoVendas",
            "SELECT string_agg(FormaPagamento || ':' || Valor || ':' || (DataVencimento::date - current_date), ',' ORDER BY DataVencimento) FROM ContaReceberAFV WHERE DataPagamento IS NULL"));
    }

    [Fact]
    public void VendaEmDinheiroGravaUmRecebimentoPago()
    {
        Assert.Contains("Venda gravada com sucesso.", Finalizar(Venda(1)));

        // A cash sale produces one receivable that is already paid in full, with ValorPago equal
        // to Valor.
        Assert.Equal("DIN:71.79:71.79", ambiente.Sql("BancoVendas",
            "SELECT string_agg(FormaPagamento || ':' || Valor || ':' || ValorPago, ',') FROM ContaReceberAFV WHERE DataPagamento IS NOT NULL"));
        Assert.Equal(1L, ambiente.Sql("BancoVendas", "SELECT COUNT(*) FROM ContaReceberAFV"));
    }

    [Fact]
    public void FalhaNoMeioDaGravacaoNaoDeixaNadaGravado()
    {
        var aparelho = Venda(2);
        // The constraint rejects every positive receivable, so the save fails after the header and
        // items and before the installments are written.
        ambiente.Sql("BancoVendas", "ALTER TABLE ContaReceberAFV ADD CONSTRAINT recusa CHECK (Valor < 0)");
        try
        {
            var tela = Finalizar(aparelho);

            Assert.Contains("*** Erro: Não foi possível gravar a venda.", tela);
            Assert.DoesNotContain("RECIBO", tela);
            // Zero rows across all three tables shows the header and items were rolled back too.
            Assert.Equal(0L, ambiente.Sql("BancoVendas",
                "SELECT (SELECT COUNT(*) FROM VendaCAFV) + (SELECT COUNT(*) FROM VendaDAFV) + (SELECT COUNT(*) FROM ContaReceberAFV)"));
        }
        finally
        {
            // The constraint is dropped even if an assertion fails, since every test shares the
            // same database.
            ambiente.Sql("BancoVendas", "ALTER TABLE ContaReceberAFV DROP CONSTRAINT recusa");
        }
    }
}
