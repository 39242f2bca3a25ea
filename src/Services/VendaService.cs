/*
 * Reads payment methods, products and customers for a company identified by its CNPJ, and records
 * a sale with its items and receivable entries. Every public method first strips punctuation from
 * the CNPJ and opens its own connection to the commercial database. A sale is recorded in one
 * transaction: the header insert yields the new sale id, each item row refers to it, and the
 * receivable rows go through the same command so they join that transaction. Any failure rolls
 * back and is reported as false instead of being thrown.
 */
using ComercialAPP.Models;
using ComercialAPP.Utils;
using Microsoft.Data.SqlClient;
using System.Data;

namespace ComercialAPP.Services;

public class VendaService
{
    /// <summary>
    /// Strips dots, hyphens, slashes and commas so that a formatted value such as
    /// 12.345.678/0001-90 is compared as 12345678000190; null becomes an empty string.
    /// </summary>
    private static string LimparCnpj(string? cnpj)
    {
        return (cnpj ?? "")
            .Replace(".", "")
            .Replace("-", "")
            .Replace("/", "")
            .Replace(",", "");
    }

    /// <summary>
    /// Dias defaults to 30 in the query when it is NULL. The other integer columns are read with
    /// GetInt32, which throws if any of them is NULL. Descricao and TipoPagamento fall back to an
    /// empty string.
    /// </summary>
    public async Task<List<FormaPagamentoModel>> BuscarFormasPagamentoAsync(string cnpj)
    {
        cnpj = LimparCnpj(cnpj);

        var lista = new List<FormaPagamentoModel>();

        using var conn = new SqlConnection(
            ConnectionHelper.GetConnectionStringComercial());

        using var cmd = new SqlCommand(@"
                SELECT Codigo, Descricao, Parcelas, CodCliente, TipoPagamento,
                       CodFormaPagamentoAFV, ISNULL(Dias, 30) Dias
                FROM FormaPagamentoAFV
                WHERE CNPJ = @CNPJ", conn);

        cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;

        await conn.OpenAsync();

        using var reader = await cmd.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            lista.Add(new FormaPagamentoModel
            {
                Codigo = reader.GetInt32(
                    reader.GetOrdinal("Codigo")),

                Descricao = reader["Descricao"]?.ToString() ?? "",

                Parcelas = reader.GetInt32(
                    reader.GetOrdinal("Parcelas")),

                Dias = reader.GetInt32(
                    reader.GetOrdinal("Dias")),

                CodCliente = reader.GetInt32(
                    reader.GetOrdinal("CodCliente")),

                CodFormaPagamento = reader.GetInt32(
                    reader.GetOrdinal("CodFormaPagamentoAFV")),

                TipoPagamento =
                    reader["TipoPagamento"]?.ToString() ?? ""
            });
        }

        return lista;
    }

    /// <summary>
    /// Returns at most 100 distinct rows whose description contains busca, ordered by description.
    /// The single Codigo column fills the entry, internal and barcode codes alike. Quantity and
    /// stock start at zero because this table supplies neither.
    /// </summary>
    public async Task<List<ProdutoModel>> BuscarProdutosAsync(
        string busca,
        string cnpj)
    {
        cnpj = LimparCnpj(cnpj);

        var lista = new List<ProdutoModel>();

        using var conn = new SqlConnection(
            ConnectionHelper.GetConnectionStringComercial());

        using var cmd = new SqlCommand(@"
                SELECT DISTINCT TOP 100 Codigo, Descricao, PrecoVenda
                FROM ProdutoAFV
                WHERE CNPJ = @CNPJ
                  AND Descricao LIKE @Descricao
                ORDER BY Descricao", conn);

        cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
        // Concatenating a null busca yields "%%", which matches every description for the company.
        cmd.Parameters.Add("@Descricao", SqlDbType.VarChar).Value = "%" + busca + "%";

        await conn.OpenAsync();

        using var reader = await cmd.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            string codigo = reader["Codigo"]?.ToString() ?? "";
            string descricao = reader["Descricao"]?.ToString() ?? "";

            lista.Add(new ProdutoModel
            {
                CodigoEntrada = codigo,
                CodigoInterno = codigo,
                CodigoBarras = codigo,

                Descricao = descricao,
                DescricaoCompleta = descricao,

                PrecoVenda = reader.GetDecimal(
                    reader.GetOrdinal("PrecoVenda")),

                Quantidade = 0,
                Estoque = 0
            });
        }

        return lista;
    }

    /// <summary>
    /// Uses the same pattern as the product search: up to 100 distinct customers whose name
    /// contains busca, ordered by name. Codigo must be non-null because GetInt32 reads it.
    /// </summary>
    public async Task<List<ClienteModel>> BuscarClientesAsync(
        string busca,
        string cnpj)
    {
        cnpj = LimparCnpj(cnpj);

        var lista = new List<ClienteModel>();

        using var conn = new SqlConnection(
            ConnectionHelper.GetConnectionStringComercial());

        using var cmd = new SqlCommand(@"
                SELECT DISTINCT TOP 100 Codigo, Endereco, Nome
                FROM ClienteAFV
                WHERE CNPJ = @CNPJ
                  AND Nome LIKE @Nome
                ORDER BY Nome", conn);

        cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
        cmd.Parameters.Add("@Nome", SqlDbType.VarChar).Value = "%" + busca + "%";

        await conn.OpenAsync();

        using var reader = await cmd.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            lista.Add(new ClienteModel
            {
                Codigo = reader.GetInt32(
                    reader.GetOrdinal("Codigo")),

                Nome = reader["Nome"]?.ToString() ?? "",

                Endereco = reader["Endereco"]?.ToString() ?? ""
            });
        }

        return lista;
    }

    /// <summary>
    /// Returns true only after the commit. The input checks run before any connection opens, so a
    /// null customer or a null or empty item list returns false without touching the database. If
    /// formaPagamento is null, the sale and its items are still committed, with no receivable rows.
    /// </summary>
    public async Task<bool> InserirVendaAsync(
        ClienteModel cliente,
        string cnpj,
        int codVendedor,
        List<ProdutoSelecionadoModel> produtos,
        string usuario,
        FormaPagamentoModel formaPagamento)
    {
        cnpj = LimparCnpj(cnpj);

        if (cliente == null || produtos == null || produtos.Count == 0)
            return false;

        using var conn = new SqlConnection(
            ConnectionHelper.GetConnectionStringComercial());

        await conn.OpenAsync();

        // The transaction spans the header, every item and every receivable row, so a failure in
        // any of them leaves none of them stored.
        using var transaction = conn.BeginTransaction();

        using var cmd = conn.CreateCommand();
        // One command is reused for every statement. It must carry the transaction, because
        // SqlClient refuses to run a command without it on a connection that has a pending local
        // transaction.
        cmd.Transaction = transaction;

        try
        {
            // The total is recomputed from the items and not taken from the caller. For example,
            // items 2 × 10.50 and 1 × 5.00 give 26.00, and that figure is later split into
            // receivables.
            decimal totalVenda = produtos.Sum(
                p => p.PrecoUnitario * p.Quantidade);

            cmd.CommandText = @"
                    INSERT INTO VendaCAFV
                        (Status, CodCliente, CodVendedor, CodEmp, TotalVenda, Observacao,
                         CNPJ, DataHoraMovimento, DataMovimento, NomeCliente, Usuario)
                    VALUES
                        ('P', @CodCliente, @CodVendedor, 1, @TotalVenda, @Observacao,
                         @CNPJ, GETDATE(), GETDATE(), @NomeCliente, @Usuario);

                    SELECT SCOPE_IDENTITY();";


            // Clearing is needed because the same command object runs several statements, and each
            // adds parameters with names the others also use.
            cmd.Parameters.Clear();

            cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = cliente.Codigo;
            cmd.Parameters.Add("@CodVendedor", SqlDbType.Int).Value = codVendedor;
            cmd.Parameters.Add("@TotalVenda", SqlDbType.Decimal).Value = totalVenda;
            cmd.Parameters.Add("@Observacao", SqlDbType.VarChar).Value = "VENDA REALIZADA PELA FORCA DE VENDA";
            cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
            cmd.Parameters.Add("@NomeCliente", SqlDbType.VarChar).Value = cliente.Nome;
            cmd.Parameters.Add("@Usuario", SqlDbType.VarChar).Value = usuario;

            // SCOPE_IDENTITY returns the identity created by this insert as a numeric value, hence
            // the conversion to int. This id links the items and receivables to the header.
            int idVenda = Convert.ToInt32(await cmd.ExecuteScalarAsync());

            foreach (var item in produtos)
            {
                decimal totalItem = item.PrecoUnitario * item.Quantidade;

                cmd.CommandText = @"
                        INSERT INTO VendaDAFV
                            (CodVendaC, CodProduto, NomeProduto, Quantidade, PrecoUnitario,
                             PrecoTotal, PrecoCusto, CodVendedor, CNPJ)
                        VALUES
                            (@CodVendaC, @CodProduto, @NomeProduto, @Quantidade, @PrecoUnitario,
                             @PrecoTotal, @PrecoCusto, @CodVendedor, @CNPJ)";

                // Cleared on every pass so the command holds only this item's values and no copies
                // from the previous iteration.
                cmd.Parameters.Clear();

                cmd.Parameters.Add("@CodVendaC", SqlDbType.Int).Value = idVenda;
                cmd.Parameters.Add("@CodProduto", SqlDbType.VarChar).Value = item.Codigo;
                cmd.Parameters.Add("@NomeProduto", SqlDbType.VarChar).Value = item.Descricao;
                cmd.Parameters.Add("@Quantidade", SqlDbType.Decimal).Value = item.Quantidade;
                cmd.Parameters.Add("@PrecoUnitario", SqlDbType.Decimal).Value = item.PrecoUnitario;
                cmd.Parameters.Add("@PrecoTotal", SqlDbType.Decimal).Value = totalItem;
                cmd.Parameters.Add("@PrecoCusto", SqlDbType.Decimal).Value = 0;
                cmd.Parameters.Add("@CodVendedor", SqlDbType.Int).Value = codVendedor;
                cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;

                await cmd.ExecuteNonQueryAsync();
            }

            // Runs on the same command, and so inside the same transaction, after all the items
            // are inserted.
            await InserirContasReceberAsync(
                cmd,
                idVenda,
                cliente,
                cnpj,
                usuario,
                totalVenda,
                formaPagamento);

            transaction.Commit();

            return true;
        }
        catch
        {
            // A broken connection has already ended the transaction, and Rollback then throws.
            try
            {
                transaction.Rollback();
            }
            catch
            {
            }
            // Every exception, including those from the receivable step, ends here, so callers see
            // only false and get no error details.
            return false;
        }
    }

    /// <summary>
    /// Writes receivable rows according to the payment type code. DIN, CHV and PIX produce one row
    /// settled in full today, CHP, CRC and CRD produce one row per installment, and any other code
    /// writes nothing. The command passed in must already be bound to the open transaction.
    /// </summary>
    private static async Task InserirContasReceberAsync(
        SqlCommand cmd,
        int idVenda,
        ClienteModel cliente,
        string cnpj,
        string usuario,
        decimal totalVenda,
        FormaPagamentoModel formaPagamento)
    {
        // Returning here leaves the sale without receivables, and the caller still commits it.
        if (formaPagamento == null)
            return;

        string tipo = formaPagamento.TipoPagamento;

        // DataVencimento and DataPagamento both come from the server clock, and ValorPago equals
        // Valor, so the entry is recorded as already paid.
        if (tipo == "DIN" || tipo == "CHV" || tipo == "PIX")
        {
            cmd.CommandText = @"
                    INSERT INTO ContaReceberAFV
                        (CodVendaC, CodCliente, FormaPagamento, DataMovimento, DataVencimento,
                         Observacao, CNPJ, Usuario, CodEmp, DataPagamento, Valor, ValorPago)
                    VALUES
                        (@CodVendaC, @CodCliente, @FormaPagamento, GETDATE(), GETDATE(),
                         @Observacao, @CNPJ, @Usuario, 1, GETDATE(), @Valor, @ValorPago)";

            cmd.Parameters.Clear();

            cmd.Parameters.Add("@CodVendaC", SqlDbType.Int).Value = idVenda;
            cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = cliente.Codigo;
            cmd.Parameters.Add("@FormaPagamento", SqlDbType.VarChar).Value = tipo;
            cmd.Parameters.Add("@Observacao", SqlDbType.VarChar).Value =
                "Venda AFV, Cod Forma Pagamento AFV " + formaPagamento.CodFormaPagamento;
            cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
            cmd.Parameters.Add("@Usuario", SqlDbType.VarChar).Value = usuario;
            cmd.Parameters.Add("@Valor", SqlDbType.Decimal).Value = totalVenda;
            cmd.Parameters.Add("@ValorPago", SqlDbType.Decimal).Value = totalVenda;

            await cmd.ExecuteNonQueryAsync();

            return;
        }

        if (tipo == "CHP" || tipo == "CRC" || tipo == "CRD")
        {
            // Values of zero or less fall back to one installment and a 30-day interval, so the
            // division below never divides by zero.
            int parcelas = formaPagamento.Parcelas <= 0 ? 1 : formaPagamento.Parcelas;
            int diasBase = formaPagamento.Dias <= 0 ? 30 : formaPagamento.Dias;

            // Instalments are rounded to cents and the last takes the remainder, so the rows add
            // back to the total. For example, 100 / 3 gives 33.33, 33.33 and 33.34.
            decimal valorParcela = Math.Round(totalVenda / parcelas, 2);

            // Only CRD spreads the due dates. With Dias 30 and three installments they fall 30, 60
            // and 90 days from now, while CHP and CRC rows are all due at once. These dates come
            // from the client clock, but DataMovimento comes from the server.
            for (int i = 1; i <= parcelas; i++)
            {
                DateTime dataVencimento =
                    tipo == "CRD"
                    ? DateTime.Now.AddDays(diasBase * i)
                    : DateTime.Now;

                cmd.CommandText = @"
                        INSERT INTO ContaReceberAFV
                            (CodVendaC, CodCliente, FormaPagamento, DataMovimento, DataVencimento,
                             Observacao, CNPJ, Usuario, CodEmp, Valor)
                        VALUES
                            (@CodVendaC, @CodCliente, @FormaPagamento, GETDATE(), @DataVencimento,
                             @Observacao, @CNPJ, @Usuario, 1, @Valor)";

                cmd.Parameters.Clear();

                cmd.Parameters.Add("@CodVendaC", SqlDbType.Int).Value = idVenda;
                cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = cliente.Codigo;
                cmd.Parameters.Add("@FormaPagamento", SqlDbType.VarChar).Value = tipo;
                cmd.Parameters.Add("@DataVencimento", SqlDbType.DateTime).Value = dataVencimento;
                cmd.Parameters.Add("@Observacao", SqlDbType.VarChar).Value =
                    "Venda AFV, Cod Forma Pagamento AFV " + formaPagamento.CodFormaPagamento;
                cmd.Parameters.Add("@CNPJ", SqlDbType.VarChar).Value = cnpj;
                cmd.Parameters.Add("@Usuario", SqlDbType.VarChar).Value = usuario;
                // With a single installment this branch is taken immediately and the row holds the
                // whole total.
                cmd.Parameters.Add("@Valor", SqlDbType.Decimal).Value =
                    i == parcelas ? totalVenda - valorParcela * (parcelas - 1) : valorParcela;

                await cmd.ExecuteNonQueryAsync();
            }
        }
    }
}
