-- The shop's own database (internal access): the tables and columns that the services' SQL names.

CREATE TABLE Empresa (
    Codigo INT NOT NULL PRIMARY KEY,
    NomeReduzido VARCHAR(60) NOT NULL
);

CREATE TABLE Usuario (
    Codigo INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Usuario VARCHAR(30) NOT NULL,
    Senha VARCHAR(30) NOT NULL
);

CREATE TABLE Produto (
    Codigo INT NOT NULL PRIMARY KEY,
    Descricao VARCHAR(100) NOT NULL,
    PermiteDecimal CHAR(1) NOT NULL DEFAULT 'N'
);

CREATE TABLE EAN (
    EAN VARCHAR(14) NOT NULL PRIMARY KEY,
    CodProduto INT NOT NULL
);

CREATE TABLE ProdutoEstoque (
    CodProduto INT NOT NULL,
    CodEmp INT NOT NULL,
    EstoqueAtual DECIMAL(18,3) NOT NULL DEFAULT 0,
    PRIMARY KEY (CodProduto, CodEmp)
);

CREATE TABLE ProdutoPreco (
    CodProduto INT NOT NULL,
    CodEmp INT NOT NULL,
    PrecoVenda DECIMAL(18,2) NOT NULL DEFAULT 0,
    PRIMARY KEY (CodProduto, CodEmp)
);

-- Status: 'I' while the count is open. Tipo: 'P' product, 'S' section, 'F' family, or 'TOTAL'.
CREATE TABLE InventarioC (
    Codigo INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CodEmp INT NOT NULL,
    Status CHAR(1) NOT NULL,
    Tipo VARCHAR(10) NOT NULL,
    UsuarioUltimaGravacao VARCHAR(30),
    DataHoraInicio DATETIME NOT NULL,
    CodSecao INT,
    CodProduto INT,
    CodFamilia INT
);

CREATE TABLE InventarioD (
    CodInventarioC INT NOT NULL,
    CodProduto INT NOT NULL,
    Contagem1 DECIMAL(18,3),
    DatahoraContagem1 DATETIME,
    PRIMARY KEY (CodInventarioC, CodProduto)
);

-- Status: 'P' while the entry is pending.
CREATE TABLE PreEntradaMercadoriaD (
    Codigo INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CodProduto INT NOT NULL,
    Quantidade DECIMAL(18,3) NOT NULL,
    Status CHAR(1) NOT NULL,
    CodEmp INT NOT NULL,
    Usuario VARCHAR(30) NOT NULL
);
