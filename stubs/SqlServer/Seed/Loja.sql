-- Stand-in data for a try-out of the shop database (SQL Server stand-in): two companies, a user,
-- products with EAN, stock and price, and open inventories.
INSERT INTO Empresa (Codigo, NomeReduzido) VALUES (1, 'LOJA CENTRO'), (2, 'LOJA BAIRRO');

INSERT INTO Usuario (Usuario, Senha) VALUES ('ADMIN', '123');

INSERT INTO Produto (Codigo, Descricao, PermiteDecimal) VALUES
    (1001, 'ARROZ TIPO 1 5KG', 'N'),
    (1002, 'FEIJAO CARIOCA 1KG', 'N'),
    (1003, 'CAFE TORRADO 500G', 'N'),
    (1004, 'QUEIJO MUSSARELA KG', 'S');

INSERT INTO EAN (EAN, CodProduto) VALUES
    ('7891000100103', 1001), ('7891000200209', 1002), ('7891000300305', 1003), ('2000000010043', 1004);

INSERT INTO ProdutoEstoque (CodProduto, CodEmp, EstoqueAtual) VALUES
    (1001, 1, 120), (1002, 1, 80.5), (1003, 1, 42), (1004, 1, 12.345),
    (1001, 2, 30), (1002, 2, 15), (1003, 2, 9), (1004, 2, 3.2);

INSERT INTO ProdutoPreco (CodProduto, CodEmp, PrecoVenda) VALUES
    (1001, 1, 27.90), (1002, 1, 8.49), (1003, 1, 15.99), (1004, 1, 49.90),
    (1001, 2, 28.50), (1002, 2, 8.99), (1003, 2, 16.49), (1004, 2, 52.00);

INSERT INTO InventarioC (CodEmp, Status, Tipo, UsuarioUltimaGravacao, DataHoraInicio, CodSecao) VALUES
    (1, 'I', 'S', 'ADMIN', GETDATE(), 10),
    (1, 'I', 'TOTAL', 'ADMIN', GETDATE(), NULL);

INSERT INTO InventarioD (CodInventarioC, CodProduto, Contagem1) VALUES
    (1, 1001, NULL), (1, 1002, 5), (1, 1004, NULL),
    (2, 1001, NULL), (2, 1002, NULL), (2, 1003, NULL), (2, 1004, NULL);
