/*
 * Tests for the externally logged-in screens: the sales list and each sale's products, the
 * statistics, and the product list. Each test clears the databases with ambiente.Limpar, seeds
 * rows into BancoVendas with ambiente.Sql, logs in with EntrarExterno, and drives the app through
 * Fazer commands that return the rendered screen text. Every seed also adds rows for a second
 * CNPJ, and the assertions check that they never show up. Dates are typed as bare digits and
 * appear formatted. Statistics are seeded relative to today so that the Hoje, Mês and Trimestre
 * buttons each cover a different number of rows.
 */
namespace ComercialAPP.Tests;

/// <summary>Sales and their products, statistics and the product list, logged in externally.</summary>
[Collection("App")]
public class ExternoTests(Ambiente ambiente)
{
    /// <summary>
    /// A second store's CNPJ, used only for rows that must be filtered out of every screen.
    /// </summary>
    const string Outro = "99999999000199";

    [Fact]
    public void VendasDoPeriodoComAsPontasEProdutosDaVenda()
    {
        ambiente.Limpar();
        // Sales sit one day before 01/12/2024, on the first day, mid-period, on the last day and
        // one day after, so the search shows whether both ends of the period are inclusive; only
        // sale 3 has product rows, plus one product row that belongs to the other store.
        ambiente.Sql("BancoVendas", $"""
            INSERT INTO VendaC VALUES
                (1, '{Ambiente.Cnpj}', 10, '2024-11-30', '2024-11-30 09:00', 'FORA ANTES'),
                (2, '{Ambiente.Cnpj}', 20, '2024-12-01', '2024-12-01 09:00', 'ANA'),
                (3, '{Ambiente.Cnpj}', 30.5, '2024-12-15', '2024-12-15 10:30', 'BIA'),
                (4, '{Ambiente.Cnpj}', 40, '2024-12-31', '2024-12-31 18:00', 'CAIO'),
                (5, '{Ambiente.Cnpj}', 50, '2025-01-01', '2025-01-01 09:00', 'FORA DEPOIS'),
                (6, '{Outro}', 60, '2024-12-15', '2024-12-15 09:00', 'OUTRA LOJA');
            INSERT INTO VendaD VALUES (3, '{Ambiente.Cnpj}', 'CAFE 500G', 2, 15.25, 30.5), (3, '{Outro}', 'NAO E DESTA LOJA', 1, 1, 1);
            """);
        var aparelho = ambiente.EntrarExterno();
        aparelho.Fazer("tocar Vendas");

        // Fields 5 and 7 are the start and end dates; the expected text lists sale #4 (31/12)
        // before #3, so newer sales come first and the button numbering starts at [10].
        var tela = aparelho.Fazer("digitar 5 01122024", "digitar 7 31122024", "tocar Buscar");
        Assert.Contains("""
            -- 1 --
               🧾
               Venda #4
               CAIO
               R$ 40,00
               Data:
               31/12/2024 18:00
               [10] (Ver Produtos)
            -- 2 --
               🧾
               Venda #3
            """.Replace("\r", ""), tela);
        Assert.Contains("Venda #2", tela);
        Assert.DoesNotContain("FORA", tela);
        Assert.DoesNotContain("OUTRA LOJA", tela);
        // The period total is 20 + 30,50 + 40 = R$ 90,50, leaving out the sales of 30/11, 01/01
        // and the other store.
        Assert.Contains("R$ 90,50", tela);

        // Button 11 is the second card's Ver Produtos, sale #3; only its own CNPJ row is listed,
        // hence no second item.
        tela = aparelho.Fazer("tocar 11");
        Assert.Contains("Produtos da venda #3\n-- 1 --\n   CAFE 500G\n   Qtd: 2,00\n   Preço: R$ 15,25\n   Total: R$ 30,50\n[1] (Fechar)", tela);
        Assert.DoesNotContain("-- 2 --", tela);
        Assert.Contains("===== Vendas =====", aparelho.Fazer("tocar Fechar"));

        // Button 10 opens sale #4, which has no product rows.
        Assert.Contains("*** Produtos: Nenhum produto encontrado para esta venda.", aparelho.Fazer("tocar 10"));
        // An end date of 30/11/2024 comes before the start date still in field 5, 01/12/2024.
        Assert.Contains("*** Atenção: A data final não pode ser menor que a data inicial.",
            aparelho.Fazer("digitar 7 30112024", "tocar Buscar"));
    }

    [Fact]
    public void CalendarioProdutosEMenuDasVendas()
    {
        ambiente.Limpar();
        var aparelho = ambiente.EntrarExterno();
        aparelho.Fazer("tocar Vendas");

        // Button 6 opens the date picker, and the "> 02/03/2025" step answers it.
        Assert.Contains("✎ Data inicial: 02/03/2025", aparelho.Fazer("tocar 6", "> 02/03/2025"));
        Assert.Contains("===== Produtos =====", aparelho.Fazer("tocar 4"));
        Assert.Contains("===== Menu =====", aparelho.Fazer("voltar", "tocar Menu"));
    }

    [Fact]
    public void EstatisticasDeHojeDoMesEDoTrimestre()
    {
        // With today at 20/05, fimMesPassado is 30/04 and inicioTrimestre is 01/03, so the quarter
        // spans the current month and the two before it, and the day before, 29/02, falls outside.
        var hoje = DateTime.Today;
        string Data(DateTime d) => d.ToString("yyyy-MM-dd");
        var fimMesPassado = new DateTime(hoje.Year, hoje.Month, 1).AddDays(-1);
        var inicioTrimestre = new DateTime(hoje.Year, hoje.Month, 1).AddMonths(-2);
        ambiente.Limpar();
        ambiente.Sql("BancoVendas", $"""
            INSERT INTO VendaC VALUES
                (1, '{Ambiente.Cnpj}', 10, '{Data(hoje)}', now(), 'A'), (2, '{Ambiente.Cnpj}', 20, '{Data(fimMesPassado)}', now(), 'B'),
                (3, '{Ambiente.Cnpj}', 40, '{Data(inicioTrimestre)}', now(), 'C'), (4, '{Ambiente.Cnpj}', 80, '{Data(inicioTrimestre.AddDays(-1))}', now(), 'D'),
                (5, '{Outro}', 160, '{Data(hoje)}', now(), 'E');
            INSERT INTO ContaReceber (CNPJ, TipoPagamento, Valor, DataMovimento) VALUES
                ('{Ambiente.Cnpj}', 'DIN', 6, '{Data(hoje)}'), ('{Ambiente.Cnpj}', 'CRD', 4, '{Data(hoje)}'),
                ('{Ambiente.Cnpj}', 'CRC', 20, '{Data(fimMesPassado)}'), ('{Ambiente.Cnpj}', 'PIX', 40, '{Data(inicioTrimestre)}'),
                ('{Ambiente.Cnpj}', 'PIX', 80, '{Data(inicioTrimestre.AddDays(-1))}'), ('{Outro}', 'DIN', 160, '{Data(hoje)}');
            """);
        var aparelho = ambiente.EntrarExterno();

        var tela = aparelho.Fazer("tocar Estatísticas");
        // Only sale A falls on today; the other store's 160 is left out, and the payments of today
        // are DIN 6 and CRD 4, so Cartão and PIX are zero.
        Assert.Contains("Faturamento\nR$ 10,00", tela);
        Assert.Contains("🛒 Vendas\n1\n📈 Ticket Médio\nR$ 10,00", tela);
        Assert.Contains("💵 Dinheiro\nR$ 6,00\n💳 Cartão\nR$ 0,00\n📱 PIX\nR$ 0,00\n🏬 Crediário\nR$ 4,00", tela);

        // Last month's sale B is not counted for the month, so the month shows the same 10.
        Assert.Contains("Faturamento\nR$ 10,00", aparelho.Fazer("tocar Mês"));

        tela = aparelho.Fazer("tocar Trimestre");
        // The quarter counts A, B and C: 10 + 20 + 40 = 70 over 3 sales, a ticket of 70 / 3 =
        // 23,33; CRC adds to Cartão and the PIX 40 of the first day counts, while D's 80 does not.
        Assert.Contains("Faturamento\nR$ 70,00", tela);
        Assert.Contains("🛒 Vendas\n3\n📈 Ticket Médio\nR$ 23,33", tela);
        Assert.Contains("💵 Dinheiro\nR$ 6,00\n💳 Cartão\nR$ 20,00\n📱 PIX\nR$ 40,00\n🏬 Crediário\nR$ 4,00", tela);

        // BancoVendas out of reach (a server that drops each connection): an alert, and the app
        // goes on with the figures shown.
        var queda = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        queda.Start();
        // Every connection is accepted and closed at once, so the app's query fails instead of
        // hanging.
        _ = Task.Run(async () => { while (true) (await queda.AcceptTcpClientAsync()).Close(); });
        // The app's server preference is pointed at the closing listener, in the same "host,port"
        // form used for the server address.
        aparelho.Terminal.Telefone.Preferencias.Set("servidor_comercial", $"127.0.0.1,{((System.Net.IPEndPoint)queda.LocalEndpoint).Port}");
        tela = aparelho.Fazer("tocar Hoje");
        Assert.Contains("*** Erro: Não foi possível carregar as estatísticas.", tela);
        // After the error the screen keeps the quarter figures from the previous load.
        Assert.Contains("Faturamento\nR$ 70,00", aparelho.Fazer("mostrar"));
    }

    [Fact]
    public void ListagemDeProdutosFiltraAoDigitar()
    {
        ambiente.Limpar();
        ambiente.Sql("BancoVendas", $"""
            INSERT INTO Produto VALUES (1001, '{Ambiente.Cnpj}', 'ARROZ 5KG', 19.5, 27.9, 120, 20),
                (1003, '{Ambiente.Cnpj}', 'CAFE 500G', 11.2, 15.99, 42, 10), (1009, '{Outro}', 'CAFE DE OUTRA LOJA', 1, 2, 3, 4);
            """);
        var aparelho = ambiente.EntrarExterno();

        var tela = aparelho.Fazer("tocar Produtos");
        // Each card shows price, cost, code, stock and minimum; the other store's product must be
        // missing.
        Assert.Contains("-- 1 --\n   ARROZ 5KG\n   R$ 27,90\n   Custo: R$ 19,50\n   Cód: 1001\n   •\n   Estoque: 120\n   •\n   Mín: 20\n-- 2 --\n   CAFE 500G", tela);
        Assert.DoesNotContain("OUTRA LOJA", tela);

        aparelho.Fazer("digitar 2 caf");
        // The filter runs as the text is typed rather than on a button, so the test waits before
        // re-reading the screen with "mostrar".
        Thread.Sleep(1000);
        tela = aparelho.Fazer("mostrar");
        Assert.Contains("-- 1 --\n   CAFE 500G", tela);
        Assert.DoesNotContain("ARROZ", tela);

        // The back arrow returns to the menu.
        Assert.Contains("===== Menu =====", aparelho.Fazer("tocar ←"));
    }
}
