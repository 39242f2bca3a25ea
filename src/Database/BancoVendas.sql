-- The central database BancoVendas (external access): each row belongs to a shop by its CNPJ, kept
-- as digits only.

CREATE TABLE Usuario (
    Codigo INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CodVendedor INT NOT NULL,
    Usuario VARCHAR(30) NOT NULL,
    Senha VARCHAR(30) NOT NULL,
    CNPJ VARCHAR(14) NOT NULL
);

-- Sales, their lines and their receivables as the shop's system sends them.
CREATE TABLE VendaC (
    CodVenda INT NOT NULL,
    CNPJ VARCHAR(14) NOT NULL,
    TotalVenda DECIMAL(18,2) NOT NULL,
    DataMovimento DATE NOT NULL,
    DataHoraVenda DATETIME NOT NULL,
    NomeCliente VARCHAR(100),
    PRIMARY KEY (CNPJ, CodVenda)
);

CREATE TABLE VendaD (
    CodVendaC INT NOT NULL,
    CNPJ VARCHAR(14) NOT NULL,
    NomeProduto VARCHAR(100) NOT NULL,
    Quantidade DECIMAL(18,3) NOT NULL,
    PrecoVenda DECIMAL(18,2) NOT NULL,
    PrecoTotal DECIMAL(18,2) NOT NULL
);

-- TipoPagamento: DIN cash, CRC card, PIX, CRD store credit.
CREATE TABLE ContaReceber (
    Codigo INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CNPJ VARCHAR(14) NOT NULL,
    TipoPagamento VARCHAR(3) NOT NULL,
    Valor DECIMAL(18,2) NOT NULL,
    DataMovimento DATE NOT NULL
);

CREATE TABLE Produto (
    CodProduto INT NOT NULL,
    CNPJ VARCHAR(14) NOT NULL,
    Descricao VARCHAR(100) NOT NULL,
    PrecoCusto DECIMAL(18,2) NOT NULL,
    PrecoVenda DECIMAL(18,2) NOT NULL,
    EstoqueAtual DECIMAL(18,3) NOT NULL,
    EstoqueMinimo DECIMAL(18,3) NOT NULL,
    PRIMARY KEY (CNPJ, CodProduto)
);

-- What a new sale is made of: products, clients and payment methods sent to the sales force (AFV).
CREATE TABLE ProdutoAFV (
    Codigo INT NOT NULL,
    CNPJ VARCHAR(14) NOT NULL,
    Descricao VARCHAR(100) NOT NULL,
    PrecoVenda DECIMAL(18,2) NOT NULL,
    PRIMARY KEY (CNPJ, Codigo)
);

CREATE TABLE ClienteAFV (
    Codigo INT NOT NULL,
    CNPJ VARCHAR(14) NOT NULL,
    Nome VARCHAR(100) NOT NULL,
    Endereco VARCHAR(150),
    PRIMARY KEY (CNPJ, Codigo)
);

-- TipoPagamento: DIN, CHV and PIX are paid at once; CHP, CRC and CRD in Parcelas instalments.
CREATE TABLE FormaPagamentoAFV (
    Codigo INT NOT NULL,
    CNPJ VARCHAR(14) NOT NULL,
    Descricao VARCHAR(60) NOT NULL,
    TipoPagamento VARCHAR(3) NOT NULL,
    Parcelas INT NOT NULL DEFAULT 1,
    Dias INT,
    CodCliente INT NOT NULL DEFAULT 0,
    CodFormaPagamentoAFV INT NOT NULL,
    PRIMARY KEY (CNPJ, Codigo)
);

-- Sales made on the phone, waiting ('P') for the shop's system.
CREATE TABLE VendaCAFV (
    Codigo INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Status CHAR(1) NOT NULL,
    CodCliente INT NOT NULL,
    CodVendedor INT NOT NULL,
    CodEmp INT NOT NULL,
    TotalVenda DECIMAL(18,2) NOT NULL,
    Observacao VARCHAR(200),
    CNPJ VARCHAR(14) NOT NULL,
    DataHoraMovimento DATETIME NOT NULL,
    DataMovimento DATE NOT NULL,
    NomeCliente VARCHAR(100),
    Usuario VARCHAR(30)
);

CREATE TABLE VendaDAFV (
    Codigo INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CodVendaC INT NOT NULL,
    CodProduto INT NOT NULL,
    NomeProduto VARCHAR(100) NOT NULL,
    Quantidade DECIMAL(18,3) NOT NULL,
    PrecoUnitario DECIMAL(18,2) NOT NULL,
    PrecoTotal DECIMAL(18,2) NOT NULL,
    PrecoCusto DECIMAL(18,2) NOT NULL,
    CodVendedor INT NOT NULL,
    CNPJ VARCHAR(14) NOT NULL
);

CREATE TABLE ContaReceberAFV (
    Codigo INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CodVendaC INT NOT NULL,
    CodCliente INT NOT NULL,
    FormaPagamento VARCHAR(3) NOT NULL,
    DataMovimento DATE NOT NULL,
    DataVencimento DATETIME NOT NULL,
    Observacao VARCHAR(200),
    CNPJ VARCHAR(14) NOT NULL,
    Usuario VARCHAR(30),
    CodEmp INT NOT NULL,
    DataPagamento DATETIME,
    Valor DECIMAL(18,2) NOT NULL,
    ValorPago DECIMAL(18,2)
);
