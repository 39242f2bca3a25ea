-- Stand-in data for a try-out of BancoVendas (SQL Server stand-in): a user of the shop with CNPJ
-- 12.345.678/0001-90, sales of today with lines and receivables, products, and what a new sale needs.
INSERT INTO Usuario (CodVendedor, Usuario, Senha, CNPJ) VALUES (7, 'VENDEDOR', '123', '12345678000190');

INSERT INTO VendaC (CodVenda, CNPJ, TotalVenda, DataMovimento, DataHoraVenda, NomeCliente) VALUES
    (501, '12345678000190', 55.80, CAST(GETDATE() AS DATE), GETDATE(), 'MARIA DA SILVA'),
    (502, '12345678000190', 31.98, CAST(GETDATE() AS DATE), GETDATE(), 'JOSE SANTOS');

INSERT INTO VendaD (CodVendaC, CNPJ, NomeProduto, Quantidade, PrecoVenda, PrecoTotal) VALUES
    (501, '12345678000190', 'ARROZ TIPO 1 5KG', 2, 27.90, 55.80),
    (502, '12345678000190', 'CAFE TORRADO 500G', 2, 15.99, 31.98);

INSERT INTO ContaReceber (CNPJ, TipoPagamento, Valor, DataMovimento) VALUES
    ('12345678000190', 'DIN', 55.80, CAST(GETDATE() AS DATE)),
    ('12345678000190', 'PIX', 31.98, CAST(GETDATE() AS DATE));

INSERT INTO Produto (CodProduto, CNPJ, Descricao, PrecoCusto, PrecoVenda, EstoqueAtual, EstoqueMinimo) VALUES
    (1001, '12345678000190', 'ARROZ TIPO 1 5KG', 19.50, 27.90, 120, 20),
    (1002, '12345678000190', 'FEIJAO CARIOCA 1KG', 5.90, 8.49, 80, 15),
    (1003, '12345678000190', 'CAFE TORRADO 500G', 11.20, 15.99, 42, 10);

INSERT INTO ProdutoAFV (Codigo, CNPJ, Descricao, PrecoVenda) VALUES
    (1001, '12345678000190', 'ARROZ TIPO 1 5KG', 27.90),
    (1002, '12345678000190', 'FEIJAO CARIOCA 1KG', 8.49),
    (1003, '12345678000190', 'CAFE TORRADO 500G', 15.99);

INSERT INTO ClienteAFV (Codigo, CNPJ, Nome, Endereco) VALUES
    (1, '12345678000190', 'MARIA DA SILVA', 'RUA DAS FLORES, 10'),
    (2, '12345678000190', 'JOSE SANTOS', 'AV. BRASIL, 200');

INSERT INTO FormaPagamentoAFV (Codigo, CNPJ, Descricao, TipoPagamento, Parcelas, Dias, CodCliente, CodFormaPagamentoAFV) VALUES
    (1, '12345678000190', 'DINHEIRO', 'DIN', 1, NULL, 0, 1),
    (2, '12345678000190', 'PIX', 'PIX', 1, NULL, 0, 2),
    (3, '12345678000190', 'CREDIARIO 3X', 'CRD', 3, 30, 0, 3);
