// Stand-in for SQL Server: a TDS 7.4 server, enough for Microsoft.Data.SqlClient as the app uses it
// (pre-login with or without TLS, login, SQL batches, sp_executesql calls, transactions), that runs
// each statement on PostgreSQL through Npgsql and sends the results back typed as SQL Server would.
using System.Buffers.Binary;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace ComercialAPP.SqlServer;

public class ServidorTds
{
    readonly TcpListener _ouvinte;
    readonly string _conexaoPostgres;
    readonly string _prefixo;
    readonly X509Certificate2 _certificado;

    /// <param name="prefixo">Put before each database name, so that several stand-ins share one PostgreSQL.</param>
    public ServidorTds(int porta, string conexaoPostgres, string prefixo = "")
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        _ouvinte = new TcpListener(IPAddress.Loopback, porta);
        _conexaoPostgres = conexaoPostgres;
        _prefixo = prefixo;
        using var rsa = RSA.Create(2048);
        var pedido = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var proprio = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        _certificado = X509CertificateLoader.LoadPkcs12(proprio.Export(X509ContentType.Pfx), null);
    }

    public int Porta => ((IPEndPoint)_ouvinte.LocalEndpoint).Port;

    /// <summary>The PostgreSQL database that a login's database name stands for.</summary>
    public string NomeNoPostgres(string banco) => (_prefixo + banco).ToLowerInvariant();

    public void CriarBanco(string banco, params string[] arquivos) =>
        TradutorSql.CriarBanco(_conexaoPostgres, NomeNoPostgres(banco), arquivos);

    public void Iniciar()
    {
        _ouvinte.Start();
        new Thread(() =>
        {
            while (true)
            {
                var cliente = _ouvinte.AcceptTcpClient();
                new Thread(() => new Sessao(this, cliente).Atender()) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    class Sessao(ServidorTds servidor, TcpClient cliente)
    {
        const byte Resultado = 0x04;
        /// <summary>
        /// Every database reports this one Latin1 collation, at login and on every nvarchar column,
        /// where SQL Server reports each database's and column's own collation.
        /// </summary>
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1, code page 1252
        static readonly DateTime Base1900 = new(1900, 1, 1);

        Stream _fluxo = cliente.GetStream();
        int _tamanhoPacote = 4096;
        NpgsqlConnection? _pg;
        long _transacao;

        public void Atender()
        {
            try
            {
                using (cliente)
                using (_pg)
                {
                    if (!Entrar())
                        return;
                    while (Ler() is var (tipo, dados))
                    {
                        var saida = new Saida();
                        switch (tipo)
                        {
                            case 0x01: Executar(saida, Encoding.Unicode.GetString(dados.AsSpan(PularCabecalhos(dados))), new(), false); break;
                            case 0x03: Rpc(saida, dados); break;
                            case 0x0E: Transacao(saida, dados); break;
                            // An attention gets a DONE with the attention flag at once, with
                            // nothing cancelled, because each request here has already run to its
                            // end; SQL Server stops the running request first.
                            case 0x06: saida.Done(0xFD, 0x20, 0); break;
                            // Packet types other than SQL batch, RPC and transaction manager, such
                            // as bulk load, end the connection here, while SQL Server accepts
                            // them.
                            default: throw new NotSupportedException($"Pacote TDS 0x{tipo:X2}");
                        }
                        Enviar(saida);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException or SocketException or EndOfStreamException or AuthenticationException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Conexão encerrada: " + ex);
            }
        }

        // ---------------------------------------------------------------- pre-login and login

        bool Entrar()
        {
            var (_, prelogin) = Ler() ?? throw new EndOfStreamException();
            byte criptografia = 2;
            for (int i = 0; prelogin[i] != 0xFF; i += 5)
                if (prelogin[i] == 1)
                    criptografia = prelogin[BinaryPrimitives.ReadUInt16BigEndian(prelogin.AsSpan(i + 1))];
            bool tls = criptografia is 1 or 3;

            // VERSION 16.0.1000, ENCRYPTION, INSTOPT, MARS (not supported)
            var resposta = new Saida();
            // MARS is always answered as off and the version is fixed at 16.0.1000, where SQL
            // Server reports its own build and can turn MARS on.
            byte[] opcoes = { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF };
            resposta.Escrever(opcoes);
            // A client that asks for no encryption is answered "not supported" and its login
            // travels in clear, whereas SQL Server answers "off" and still encrypts the login
            // packet.
            resposta.Escrever(new byte[] { 16, 0, 0x03, 0xE8, 0, 0, (byte)(tls ? 1 : 2), 0, 0 });
            Enviar(resposta);

            if (tls)
            {
                var envelope = new TlsDentroDoTds(_fluxo);
                var ssl = new SslStream(envelope);
                ssl.AuthenticateAsServer(new SslServerAuthenticationOptions
                {
                    ServerCertificate = servidor._certificado,
                    EnabledSslProtocols = SslProtocols.Tls12,
                });
                envelope.HandshakeConcluido = true;
                _fluxo = ssl;
            }

            var (_, login) = Ler() ?? throw new EndOfStreamException();
            int tamanhoPedido = BinaryPrimitives.ReadInt32LittleEndian(login.AsSpan(8));
            // Only the database name is read from the login: user name and password are ignored,
            // so any login gets in, where SQL Server checks them.
            string banco = Encoding.Unicode.GetString(login, BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(68)),
                2 * BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(70)));

            var saida = new Saida();
            try
            {
                _pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(servidor._conexaoPostgres)
                    { Database = servidor.NomeNoPostgres(banco) }.ConnectionString);
                _pg.Open();
            }
            catch (NpgsqlException ex)
            {
                saida.Erro(4060, $"Cannot open database \"{banco}\" requested by the login. {ex.Message}");
                saida.Done(0xFD, 0x02, 0);
                Enviar(saida);
                return false;
            }

            saida.EnvChange(1, Saida.Texto(banco), Saida.Texto("master"));
            saida.EnvChange(7, [(byte)Collation.Length, .. Collation], [0]);
            saida.EnvChange(4, Saida.Texto(tamanhoPedido.ToString()), Saida.Texto(_tamanhoPacote.ToString()));
            var ack = new Saida();
            ack.Escrever(new byte[] { 1, 0x74, 0, 0, 0x04 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Escrever(new byte[] { 16, 0, 0x03, 0xE8 });
            saida.Token(0xAD, ack);
            saida.Done(0xFD, 0, 0);
            Enviar(saida);
            _tamanhoPacote = tamanhoPedido;
            return true;
        }

        // ---------------------------------------------------------------- requests

        static int PularCabecalhos(byte[] dados) => BinaryPrimitives.ReadInt32LittleEndian(dados);

        void Rpc(Saida saida, byte[] dados)
        {
            var leitor = new Leitor(dados, PularCabecalhos(dados));
            int tamanhoNome = leitor.U16();
            // Only sp_executesql runs, named or as procedure id 10; every other procedure gets
            // error 2812, even ones SQL Server has, such as sp_prepare.
            string proc = tamanhoNome == 0xFFFF ? (leitor.U16() == 10 ? "sp_executesql" : "?") : leitor.Unicode(tamanhoNome);
            leitor.U16();
            var valores = new List<(string Nome, object? Valor)>();
            while (!leitor.Fim)
            {
                string nome = leitor.Unicode(leitor.U8());
                leitor.U8();
                valores.Add((nome.TrimStart('@'), leitor.Valor()));
            }
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                saida.Erro(2812, $"Could not find stored procedure '{proc}'.");
                saida.Done(0xFE, 0x02, 0);
                return;
            }
            // The parameter declarations are skipped, so each value keeps the type it was sent
            // with, where SQL Server converts it to the declared type.
            Executar(saida, (string)valores[0].Valor!, valores.Skip(2).ToDictionary(p => p.Nome, p => p.Valor, StringComparer.OrdinalIgnoreCase), true);
        }

        void Executar(Saida saida, string lote, Dictionary<string, object?> parametros, bool emProcedimento)
        {
            byte tokenDone = emProcedimento ? (byte)0xFF : (byte)0xFD;
            var comandos = TradutorSql.Separar(lote);
            bool erro = false;
            // The batch stops at the first failing statement, whereas SQL Server goes on after
            // most errors that end just one statement.
            for (int i = 0; i < comandos.Count && !erro; i++)
            {
                ushort mais = (ushort)(i < comandos.Count - 1 || emProcedimento ? 0x01 : 0);
                try
                {
                    using var comando = new NpgsqlCommand(TradutorSql.Traduzir(comandos[i]), _pg);
                    foreach (Match m in Regex.Matches(comandos[i], @"@(\w+)"))
                        if (parametros.TryGetValue(m.Groups[1].Value, out var valor) && !comando.Parameters.Contains(m.Groups[1].Value))
                            comando.Parameters.Add(Parametro(m.Groups[1].Value, valor));
                    using var leitor = comando.ExecuteReader();
                    bool consulta = leitor.FieldCount > 0;
                    long linhas = consulta ? EscreverResultado(saida, leitor) : Fechar(leitor);
                    // CurCmd: SqlClient counts the rows of a DONE as affected only when it is not a SELECT's
                    var verbo = comandos[i].Split(' ', 2)[0].ToUpperInvariant();
                    ushort curCmd = consulta ? (ushort)0xC1 : verbo == "INSERT" ? (ushort)0xC3 : verbo == "DELETE" ? (ushort)0xC4 : (ushort)0xC5;
                    saida.Done(tokenDone, (ushort)(mais | 0x10), linhas, curCmd);
                }
                catch (NpgsqlException ex)
                {
                    // Every database error goes out as number 50000 with PostgreSQL's text, where
                    // SQL Server sends its own number, such as 2627 for a duplicate key.
                    saida.Erro(50000, ex is PostgresException pg ? pg.MessageText : ex.Message);
                    saida.Done(tokenDone, (ushort)(mais | 0x02), 0);
                    erro = true;
                }
            }
            if (emProcedimento)
            {
                saida.Escrever(new byte[] { 0x79, 0, 0, 0, 0 });
                saida.Done(0xFE, (ushort)(erro ? 0x02 : 0), 0);
            }
            else if (comandos.Count == 0)
                saida.Done(0xFD, 0, 0);
        }

        static int Fechar(NpgsqlDataReader leitor)
        {
            leitor.Close();
            return leitor.RecordsAffected;
        }

        static NpgsqlParameter Parametro(string nome, object? valor) => valor switch
        {
            null => new NpgsqlParameter(nome, NpgsqlDbType.Unknown) { Value = DBNull.Value },
            string s => new NpgsqlParameter(nome, NpgsqlDbType.Unknown) { Value = s },
            _ => new NpgsqlParameter(nome, valor),
        };

        void Transacao(Saida saida, byte[] dados)
        {
            var leitor = new Leitor(dados, PularCabecalhos(dados));
            int pedido = leitor.U16();
            var descritor = new byte[8];
            if (pedido == 5)
            {
                // Only begin, commit and rollback act; isolation level and the option to begin a
                // new transaction are ignored, and any other request just gets DONE.
                new NpgsqlCommand("BEGIN", _pg).ExecuteNonQuery();
                BinaryPrimitives.WriteInt64LittleEndian(descritor, ++_transacao);
                saida.EnvChange(8, [8, .. descritor], [0]);
            }
            else if (pedido is 7 or 8)
            {
                new NpgsqlCommand(pedido == 7 ? "COMMIT" : "ROLLBACK", _pg).ExecuteNonQuery();
                BinaryPrimitives.WriteInt64LittleEndian(descritor, _transacao);
                saida.EnvChange((byte)(pedido == 7 ? 9 : 10), [0], [8, .. descritor]);
            }
            saida.Done(0xFD, 0, 0);
        }

        // ---------------------------------------------------------------- results

        /// <summary>Writes one result set, typed as SQL Server types its columns, and returns its row count.</summary>
        static long EscreverResultado(Saida saida, NpgsqlDataReader leitor)
        {
            var linhas = new List<object?[]>();
            while (leitor.Read())
            {
                var linha = new object?[leitor.FieldCount];
                for (int i = 0; i < linha.Length; i++)
                    linha[i] = leitor.IsDBNull(i) ? null : leitor.GetValue(i);
                linhas.Add(linha);
            }

            var esquema = leitor.GetColumnSchema();
            var colunas = new (int Tipo, int Tamanho, int Escala)[leitor.FieldCount];
            var metadados = new Saida();
            metadados.Escrever(BitConverter.GetBytes((ushort)colunas.Length));
            for (int i = 0; i < colunas.Length; i++)
            {
                var tipo = leitor.GetFieldType(i);
                // Columns are typed by their .NET value type, not their declared SQL type;
                // anything unlisted, such as uuid or text, goes as nvarchar(4000), formatted as
                // text.
                colunas[i] = tipo == typeof(int) || tipo == typeof(long) ? (0x26, 4, 0)
                    : tipo == typeof(short) ? (0x26, 2, 0)
                    : tipo == typeof(bool) ? (0x68, 1, 0)
                    : tipo == typeof(decimal) ? (0x6A, 17, (esquema[i].NumericScale
                        ?? linhas.Select(l => l[i] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max()))
                    : tipo == typeof(double) ? (0x6D, 8, 0)
                    : tipo == typeof(float) ? (0x6D, 4, 0)
                    : tipo == typeof(DateOnly) ? (0x28, 3, 0)
                    : tipo == typeof(DateTime) ? (0x6F, 8, 0)
                    : (0xE7, 0, 0);
                metadados.Escrever(new byte[] { 0, 0, 0, 0, 0x01, 0 });
                metadados.Escrever(colunas[i].Tipo switch
                {
                    0x6A => [0x6A, 17, 38, (byte)colunas[i].Escala],
                    0x28 => [0x28],
                    0xE7 => [0xE7, 0x40, 0x1F, .. Collation],
                    _ => [(byte)colunas[i].Tipo, (byte)colunas[i].Tamanho],
                });
                metadados.BVarChar(leitor.GetName(i));
            }
            saida.Token(0x81, metadados);

            foreach (var linha in linhas)
            {
                saida.Escrever(new byte[] { 0xD1 });
                for (int i = 0; i < linha.Length; i++)
                    saida.Escrever(Valor(linha[i], colunas[i]));
            }
            return linhas.Count;
        }

        static byte[] Valor(object? valor, (int Tipo, int Tamanho, int Escala) coluna)
        {
            if (valor == null)
                return coluna.Tipo == 0xE7 ? [0xFF, 0xFF] : [0];
            switch (coluna.Tipo)
            {
                case 0x26:
                    return coluna.Tamanho == 2 ? [2, .. BitConverter.GetBytes((short)valor)] : [4, .. BitConverter.GetBytes(Convert.ToInt32(valor))];
                case 0x68:
                    return [1, (byte)((bool)valor ? 1 : 0)];
                case 0x6A:
                    var d = (decimal)valor;
                    var bits = decimal.GetBits(d);
                    var mantissa = new BigInteger(new ReadOnlySpan<byte>(
                        [.. BitConverter.GetBytes(bits[0]), .. BitConverter.GetBytes(bits[1]), .. BitConverter.GetBytes(bits[2])]), isUnsigned: true);
                    mantissa = d.Scale <= coluna.Escala
                        ? mantissa * BigInteger.Pow(10, coluna.Escala - d.Scale)
                        : (mantissa + BigInteger.Pow(10, d.Scale - coluna.Escala) / 2) / BigInteger.Pow(10, d.Scale - coluna.Escala);
                    var magnitude = new byte[16];
                    mantissa.TryWriteBytes(magnitude, out _, isUnsigned: true);
                    return [17, (byte)(d < 0 ? 0 : 1), .. magnitude];
                case 0x6D:
                    return coluna.Tamanho == 4 ? [4, .. BitConverter.GetBytes((float)valor)] : [8, .. BitConverter.GetBytes((double)valor)];
                case 0x6F:
                    var data = (DateTime)valor;
                    return [8, .. BitConverter.GetBytes((data.Date - Base1900).Days),
                            .. BitConverter.GetBytes((uint)Math.Round(data.TimeOfDay.TotalMilliseconds * 0.3))];
                case 0x28:
                    int dias = ((DateOnly)valor).DayNumber;
                    return [3, (byte)dias, (byte)(dias >> 8), (byte)(dias >> 16)];
                default:
                    var texto = Encoding.Unicode.GetBytes(Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture) ?? "");
                    return [.. BitConverter.GetBytes((ushort)texto.Length), .. texto];
            }
        }

        // ---------------------------------------------------------------- packets

        (byte Tipo, byte[] Dados)? Ler()
        {
            var dados = new MemoryStream();
            var cabecalho = new byte[8];
            while (true)
            {
                if (!LerExato(cabecalho))
                    return null;
                var corpo = new byte[BinaryPrimitives.ReadUInt16BigEndian(cabecalho.AsSpan(2)) - 8];
                if (!LerExato(corpo))
                    return null;
                dados.Write(corpo);
                if ((cabecalho[1] & 0x01) != 0)
                    return (cabecalho[0], dados.ToArray());
            }
        }

        bool LerExato(byte[] buffer)
        {
            try
            {
                _fluxo.ReadExactly(buffer);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        void Enviar(Saida saida)
        {
            var dados = saida.ToArray();
            int maximo = _tamanhoPacote - 8;
            byte id = 1;
            for (int inicio = 0; inicio < dados.Length || inicio == 0; inicio += maximo)
            {
                int tamanho = Math.Min(maximo, dados.Length - inicio);
                bool ultimo = inicio + tamanho >= dados.Length;
                var pacote = new byte[tamanho + 8];
                pacote[0] = Resultado;
                pacote[1] = (byte)(ultimo ? 1 : 0);
                BinaryPrimitives.WriteUInt16BigEndian(pacote.AsSpan(2), (ushort)pacote.Length);
                pacote[6] = id++;
                Array.Copy(dados, inicio, pacote, 8, tamanho);
                _fluxo.Write(pacote);
                if (ultimo)
                    break;
            }
            _fluxo.Flush();
        }
    }

    /// <summary>Reads the values of an RPC call's parameters.</summary>
    class Leitor(byte[] dados, int posicao)
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding(1252);

        public bool Fim => posicao >= dados.Length;
        public byte U8() => dados[posicao++];
        public ushort U16() => Avancar(2, BinaryPrimitives.ReadUInt16LittleEndian);
        public string Unicode(int caracteres) => Encoding.Unicode.GetString(Bytes(2 * caracteres));

        T Avancar<T>(int n, Func<ReadOnlySpan<byte>, T> ler)
        {
            var valor = ler(dados.AsSpan(posicao, n));
            posicao += n;
            return valor;
        }

        byte[] Bytes(int n) => Avancar(n, s => s.ToArray());

        public object? Valor()
        {
            byte tipo = U8();
            switch (tipo)
            {
                case 0x26 or 0x68 or 0x6D or 0x6F: // INTN, BITN, FLTN, DATETIMN
                    U8();
                    var b = Bytes(U8());
                    return (tipo, b.Length) switch
                    {
                        (_, 0) => null,
                        (0x26, 1) => (int)b[0],
                        (0x26, 2) => (int)BitConverter.ToInt16(b),
                        (0x26, 4) => BitConverter.ToInt32(b),
                        (0x26, _) => BitConverter.ToInt64(b),
                        (0x68, _) => b[0] != 0,
                        (0x6D, 4) => BitConverter.ToSingle(b),
                        (0x6D, _) => BitConverter.ToDouble(b),
                        (_, 4) => new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2)),
                        _ => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3)),
                    };
                case 0x6A or 0x6C: // DECIMALN, NUMERICN
                    U8();
                    U8();
                    byte escala = U8();
                    var d = Bytes(U8());
                    if (d.Length == 0)
                        return null;
                    var valor = (decimal)new BigInteger(d.AsSpan(1), isUnsigned: true) / (decimal)BigInteger.Pow(10, escala);
                    return d[0] == 1 ? valor : -valor;
                case 0x28: // DATEN
                    var dia = Bytes(U8());
                    return dia.Length == 0 ? null : DateTime.MinValue.AddDays(dia[0] | dia[1] << 8 | dia[2] << 16);
                case 0xE7 or 0xA7 or 0xEF or 0xAF: // NVARCHAR, VARCHAR, NCHAR, CHAR
                    ushort maximo = U16();
                    Bytes(5);
                    var texto = maximo == 0xFFFF ? Plp() : U16() is var n && n == 0xFFFF ? null : Bytes(n);
                    // VARCHAR and CHAR values are decoded as code page 1252, whatever collation
                    // the client sent with them.
                    return texto == null ? null : (tipo is 0xE7 or 0xEF ? Encoding.Unicode : Latin1).GetString(texto);
                default:
                    // Other parameter types, such as uniqueidentifier, varbinary or datetime2,
                    // throw and end the connection, while SQL Server accepts them.
                    throw new NotSupportedException($"Tipo de parâmetro TDS 0x{tipo:X2}");
            }
        }

        byte[]? Plp()
        {
            if (Avancar(8, BinaryPrimitives.ReadUInt64LittleEndian) == ulong.MaxValue)
                return null;
            var partes = new MemoryStream();
            for (uint n; (n = Avancar(4, BinaryPrimitives.ReadUInt32LittleEndian)) != 0;)
                partes.Write(Bytes((int)n));
            return partes.ToArray();
        }
    }

    /// <summary>A response being written: tokens in TDS order.</summary>
    class Saida : MemoryStream
    {
        public void Escrever(byte[] bytes) => Write(bytes);

        /// <summary>B_VARCHAR: the length in characters, then the UTF-16 text.</summary>
        public static byte[] Texto(string s) => [(byte)s.Length, .. Encoding.Unicode.GetBytes(s)];

        public void BVarChar(string s) => Escrever(Texto(s));

        public void Token(byte token, Saida corpo)
        {
            WriteByte(token);
            if (token != 0x81)
                Escrever(BitConverter.GetBytes((ushort)corpo.Length));
            corpo.WriteTo(this);
        }

        public void EnvChange(byte tipo, byte[] novo, byte[] antigo) =>
            Escrever([0xE3, .. BitConverter.GetBytes((ushort)(1 + novo.Length + antigo.Length)), tipo, .. novo, .. antigo]);

        public void Done(byte token, ushort estado, long linhas, ushort curCmd = 0) =>
            Escrever([token, .. BitConverter.GetBytes(estado), .. BitConverter.GetBytes(curCmd), .. BitConverter.GetBytes(linhas)]);

        public void Erro(int numero, string mensagem)
        {
            var corpo = new Saida();
            corpo.Escrever([.. BitConverter.GetBytes(numero), 1, 16, .. BitConverter.GetBytes((ushort)mensagem.Length), .. Encoding.Unicode.GetBytes(mensagem)]);
            corpo.BVarChar("SqlServer");
            corpo.BVarChar("");
            corpo.Escrever(BitConverter.GetBytes(1));
            Token(0xAA, corpo);
        }
    }

    /// <summary>
    /// TLS for TDS 7.x: the handshake travels inside pre-login packets, and once it is done the TLS
    /// records go on the socket as they are, with the TDS packets inside them.
    /// </summary>
    class TlsDentroDoTds(Stream rede) : Stream
    {
        byte[] _pendente = [];
        int _posicao;

        public bool HandshakeConcluido { get; set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (HandshakeConcluido)
                return rede.Read(buffer, offset, count);
            if (_posicao == _pendente.Length)
            {
                var cabecalho = new byte[8];
                rede.ReadExactly(cabecalho);
                _pendente = new byte[BinaryPrimitives.ReadUInt16BigEndian(cabecalho.AsSpan(2)) - 8];
                rede.ReadExactly(_pendente);
                _posicao = 0;
            }
            int n = Math.Min(count, _pendente.Length - _posicao);
            Array.Copy(_pendente, _posicao, buffer, offset, n);
            _posicao += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!HandshakeConcluido)
            {
                var cabecalho = new byte[8];
                cabecalho[0] = 0x12;
                cabecalho[1] = 0x01;
                BinaryPrimitives.WriteUInt16BigEndian(cabecalho.AsSpan(2), (ushort)(count + 8));
                rede.Write(cabecalho);
            }
            rede.Write(buffer, offset, count);
        }

        public override void Flush() => rede.Flush();
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
