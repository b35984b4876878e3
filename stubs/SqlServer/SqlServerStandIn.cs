// Stand-in for SQL Server, so that the library can run and be tested here: it speaks as much of
// TDS as System.Data.SqlClient needs for the library's calls and hands the SQL to SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Syvetix.EFP.Stubs
{
    /// <summary>
    /// Listens on 127.0.0.1 and serves every connection against one in-memory SQLite database that
    /// lives as long as the server. Stored procedures are kept in memory as one statement each.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private static readonly Regex CreateProcedure = new Regex(@"^\s*(?:--[^\n]*\n\s*)*CREATE\s+PROC(?:EDURE)?\s+([\[\]\w.]+)(.*?)\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex ProcedureParameter = new Regex(@"(@\w+)\s+\w+(?:\s*\([^)]*\))?(?:\s*=\s*(NULL|'[^']*'|[-\w.]+))?", RegexOptions.IgnoreCase);
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
        private const int PacketSize = 4096;

        private readonly TcpListener _listener;
        /// <summary>
        /// The database lives in memory and is dropped when Stop disposes it, unlike SQL Server,
        /// which keeps its data on disk across restarts.
        /// </summary>
        private readonly SqliteConnection _database = new SqliteConnection("Data Source=:memory:");
        private readonly Dictionary<string, Procedure> _procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly object _lock = new object();

        private SqlServerStandIn(int port)
        {
            _database.Open();
            // Binds to loopback only, so unlike SQL Server it cannot be reached from another
            // machine.
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        /// <summary>The port it listens on; the one asked for, or a free one when asked for 0.</summary>
        public int Port { get; }

        /// <summary>
        /// Runs each script, split into batches at lines that hold only GO, then accepts connections.
        /// </summary>
        public static SqlServerStandIn Start(int port, params string[] scripts)
        {
            var server = new SqlServerStandIn(port);
            foreach (var script in scripts)
            {
                foreach (var batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim().Length > 0))
                {
                    server.RunBatch(batch);
                }
            }
            Task.Run(server.AcceptAsync);
            return server;
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_lock)
            {
                _clients.ForEach(c => c.Close());
                _database.Dispose();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_lock)
                {
                    _clients.Add(client);
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        var payload = ReadMessage(stream, out byte type);
                        if (payload == null)
                        {
                            return;
                        }
                        var response = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        switch (type)
                        {
                            case 0x12:
                                WritePreLogin(response);
                                break;
                            case 0x10:
                                // Any login is acknowledged without looking at the user or
                                // password, whereas SQL Server rejects bad credentials.
                                WriteLoginAck(response);
                                break;
                            case 0x01:
                                var reader = SkipAllHeaders(payload);
                                Answer(response, false, () => RunBatch(Encoding.Unicode.GetString(reader.ReadBytes(payload.Length - (int)reader.BaseStream.Position))));
                                break;
                            case 0x03:
                                Answer(response, true, () => RunRpc(SkipAllHeaders(payload)));
                                break;
                            case 0x06:
                                // An attention is answered at once with the attention bit. Each
                                // request has already run to completion before the next packet is
                                // read, so nothing is cancelled, unlike SQL Server, which stops
                                // the running request.
                                WriteDone(response, 0xFD, 0x20, 0);
                                break;
                            // Any other packet type ends the connection, including the transaction
                            // manager request that SqlClient sends for BeginTransaction, which SQL
                            // Server serves.
                            default:
                                return;
                        }
                        WriteMessage(stream, ((MemoryStream)response.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                finally
                {
                    lock (_lock)
                    {
                        _clients.Remove(client);
                    }
                }
            }
        }

        /// <summary>Reads one client message, which may span several packets; null at the end of the stream.</summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            var header = new byte[8];
            do
            {
                if (stream.ReadAtLeast(header, header.Length, false) < header.Length)
                {
                    return null;
                }
                type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (stream.ReadAtLeast(body, body.Length, false) < body.Length)
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        /// <summary>Sends a token stream as server packets (type 0x04) of at most PacketSize bytes.</summary>
        private static void WriteMessage(Stream stream, byte[] data)
        {
            byte packetID = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetID++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        private static void WritePreLogin(BinaryWriter w)
        {
            // Options: VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off); then their data.
            byte[][] data = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                w.Write(tokens[i]);
                WriteBigEndian(w, offset);
                WriteBigEndian(w, data[i].Length);
                offset += data[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (var option in data)
            {
                w.Write(option);
            }
        }

        private static void WriteBigEndian(BinaryWriter w, int value)
        {
            w.Write((byte)(value >> 8));
            w.Write((byte)value);
        }

        private static void WriteLoginAck(BinaryWriter w)
        {
            // ENVCHANGE packet size, ENVCHANGE collation, LOGINACK, DONE.
            var size = PacketSize.ToString(CultureInfo.InvariantCulture);
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + 4 * size.Length));
            w.Write((byte)4);
            WriteBVarChar(w, size);
            WriteBVarChar(w, size);
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + Collation.Length));
            w.Write((byte)7);
            w.Write((byte)Collation.Length);
            w.Write(Collation);
            w.Write((byte)0);
            const string program = "Stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + 2 * program.Length));
            w.Write((byte)0x01);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(w, program);
            w.Write(new byte[] { 16, 0, 0, 0 });
            WriteDone(w, 0xFD, 0, 0);
        }

        private static void WriteBVarChar(BinaryWriter w, string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }

        private static void WriteDone(BinaryWriter w, byte token, ushort status, long rowCount)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(rowCount);
        }

        private static BinaryReader SkipAllHeaders(byte[] payload)
        {
            var reader = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
            reader.BaseStream.Position = reader.ReadInt32();
            return reader;
        }

        /// <summary>
        /// Writes the results of a request, or its error followed by a DONE that carries the error bit.
        /// </summary>
        private void Answer(BinaryWriter w, bool rpc, Func<Outcome> run)
        {
            Outcome outcome;
            try
            {
                // One lock serializes every request from every connection, where SQL Server runs
                // sessions concurrently.
                lock (_lock)
                {
                    outcome = run();
                }
            }
            catch (Exception e)
            {
                var message = e.Message;
                w.Write((byte)0xAA);
                w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 1 + 4));
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)message.Length);
                w.Write(Encoding.Unicode.GetBytes(message));
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write(1);
                WriteDone(w, rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
                return;
            }
            foreach (var set in outcome.ResultSets)
            {
                set.Write(w);
                WriteDone(w, rpc ? (byte)0xFF : (byte)0xFD, 0x11, set.Rows.Count);
            }
            if (rpc)
            {
                if (outcome.RecordsAffected >= 0)
                {
                    WriteDone(w, 0xFF, 0x11, outcome.RecordsAffected);
                }
                WriteDone(w, 0xFE, 0, 0);
            }
            else
            {
                WriteDone(w, 0xFD, (ushort)(outcome.RecordsAffected >= 0 ? 0x10 : 0), Math.Max(outcome.RecordsAffected, 0));
            }
        }

        /// <summary>Keeps a CREATE PROCEDURE; runs anything else in SQLite.</summary>
        private Outcome RunBatch(string sql)
        {
            var match = CreateProcedure.Match(sql);
            if (!match.Success)
            {
                // Batches run as SQLite SQL; T-SQL syntax that SQLite lacks fails here, though SQL
                // Server would accept it.
                return Execute(sql, new Dictionary<string, object>());
            }
            var procedure = new Procedure { Statement = match.Groups[3].Value };
            foreach (Match parameter in ProcedureParameter.Matches(match.Groups[2].Value))
            {
                var value = parameter.Groups[2].Value;
                // Defaults are kept as strings whatever the parameter's declared type, so a
                // numeric default such as 0 arrives as text, whereas SQL Server converts it to the
                // declared type.
                procedure.Defaults[parameter.Groups[1].Value] = value.Length == 0 || value.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null : value.Trim('\'');
            }
            _procedures[ProcedureName(match.Groups[1].Value)] = procedure;
            return new Outcome();
        }

        private static string ProcedureName(string name)
        {
            return name.Replace("[", "").Replace("]", "").Split('.').Last();
        }

        /// <summary>
        /// Runs a kept procedure by name, or sp_executesql (procedure ID 10), with the call's parameters.
        /// </summary>
        private Outcome RunRpc(BinaryReader r)
        {
            int nameLength = r.ReadUInt16();
            bool executeSql = nameLength == 0xFFFF && r.ReadUInt16() == 10;
            string name = executeSql ? null : Encoding.Unicode.GetString(r.ReadBytes(2 * nameLength));
            r.ReadUInt16();
            var positional = new List<object>();
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                var parameterName = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
                bool useDefault = (r.ReadByte() & 0x02) != 0;
                var value = ReadValue(r);
                if (parameterName.Length == 0)
                {
                    positional.Add(value);
                }
                else if (!useDefault)
                {
                    named[parameterName] = value;
                }
            }
            if (executeSql)
            {
                return Execute((string)positional[0], named);
            }
            Procedure procedure;
            if (!_procedures.TryGetValue(ProcedureName(name), out procedure))
            {
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            }
            // Named arguments that the procedure does not declare are dropped without error, where
            // SQL Server rejects a parameter the procedure lacks.
            var parameters = procedure.Defaults.ToDictionary(d => d.Key, d => named.ContainsKey(d.Key) ? named[d.Key] : d.Value);
            return Execute(procedure.Statement, parameters);
        }

        /// <summary>Reads a parameter's TYPE_INFO and value; NULL gives null.</summary>
        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                    r.ReadByte();
                    var bytes = r.ReadBytes(r.ReadByte());
                    if (bytes.Length == 0)
                    {
                        return null;
                    }
                    if (type == 0x68)
                    {
                        return bytes[0] != 0;
                    }
                    if (type == 0x6D)
                    {
                        return bytes.Length == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
                    }
                    if (type == 0x6F)
                    {
                        // Days since 1900-01-01 and 1/300 s since midnight; DateTime.MaxValue arrives rounded up.
                        long ticks = BitConverter.ToInt32(bytes, 0) * TimeSpan.TicksPerDay + (long)Math.Round(BitConverter.ToUInt32(bytes, 4) * 10.0 / 3.0) * TimeSpan.TicksPerMillisecond;
                        return ticks > DateTime.MaxValue.Ticks - SqlEpoch.Ticks ? DateTime.MaxValue : SqlEpoch.AddTicks(ticks);
                    }
                    return bytes.Length == 1 ? bytes[0] : bytes.Length == 2 ? BitConverter.ToInt16(bytes, 0) : bytes.Length == 4 ? BitConverter.ToInt32(bytes, 0) : (object)BitConverter.ToInt64(bytes, 0);
                case 0x6A:
                case 0x6C:
                    r.ReadBytes(2);
                    byte scale = r.ReadByte();
                    int length = r.ReadByte();
                    if (length == 0)
                    {
                        return null;
                    }
                    bool positive = r.ReadByte() == 1;
                    var magnitude = new byte[16];
                    r.ReadBytes(length - 1).CopyTo(magnitude, 0);
                    return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, scale);
                case 0xE7:
                case 0xEF:
                    int maxLength = r.ReadUInt16();
                    r.ReadBytes(Collation.Length);
                    if (maxLength != 0xFFFF)
                    {
                        int size = r.ReadUInt16();
                        return size == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(size));
                    }
                    if (r.ReadUInt64() == ulong.MaxValue)
                    {
                        return null;
                    }
                    var text = new MemoryStream();
                    for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
                    {
                        text.Write(r.ReadBytes(chunk), 0, chunk);
                    }
                    return Encoding.Unicode.GetString(text.ToArray());
                default:
                    throw new NotSupportedException("The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        /// <summary>Runs SQL in SQLite with parameters bound by name and buffers every result set.</summary>
        private Outcome Execute(string sql, Dictionary<string, object> parameters)
        {
            using (var command = _database.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var parameter in parameters)
                {
                    var value = parameter.Value is DateTime ? ((DateTime)parameter.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : parameter.Value;
                    command.Parameters.AddWithValue(parameter.Key, value ?? DBNull.Value);
                }
                var outcome = new Outcome();
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            outcome.ResultSets.Add(ResultSet.Read(reader));
                        }
                    }
                    while (reader.NextResult());
                    outcome.RecordsAffected = reader.RecordsAffected;
                }
                return outcome;
            }
        }

        private sealed class Procedure
        {
            public string Statement;
            public readonly Dictionary<string, object> Defaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        private sealed class Outcome
        {
            public readonly List<ResultSet> ResultSets = new List<ResultSet>();
            public int RecordsAffected = -1;
        }

        /// <summary>The rows of one result set, each column typed from its declared SQLite type.</summary>
        private sealed class ResultSet
        {
            private readonly List<string> _names = new List<string>();
            private readonly List<byte> _types = new List<byte>();
            private readonly List<byte> _scales = new List<byte>();
            public readonly List<object[]> Rows = new List<object[]>();

            public static ResultSet Read(SqliteDataReader reader)
            {
                var set = new ResultSet();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    set._names.Add(reader.GetName(i));
                    set._types.Add(TdsType(reader.GetDataTypeName(i).ToLowerInvariant()));
                }
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = reader.IsDBNull(i) ? null : Convert(reader.GetValue(i), set._types[i]);
                    }
                    set.Rows.Add(row);
                }
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // SQLite keeps no scale, so a decimal column takes the largest scale of its values.
                    set._scales.Add((byte)set.Rows.Select(row => row[i] is decimal ? (decimal.GetBits((decimal)row[i])[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max());
                }
                return set;
            }

            /// <summary>The TDS type that SQL Server would send for a column of that declared type.</summary>
            private static byte TdsType(string declared)
            {
                if (declared == "bigint")
                {
                    // INT8's code; sent as INTN of length 8.
                    return 0x7F;
                }
                if (declared.Contains("int"))
                {
                    return 0x26;
                }
                if (declared == "bit")
                {
                    return 0x68;
                }
                if (declared == "decimal" || declared == "numeric" || declared.Contains("money"))
                {
                    return 0x6A;
                }
                if (declared == "float" || declared == "real" || declared == "double")
                {
                    return 0x6D;
                }
                return declared.StartsWith("date") || declared == "smalldatetime" ? (byte)0x6F : (byte)0xE7;
            }

            private static object Convert(object value, byte type)
            {
                var culture = CultureInfo.InvariantCulture;
                switch (type)
                {
                    case 0x7F:
                        return System.Convert.ToInt64(value, culture);
                    case 0x26:
                        return System.Convert.ToInt32(value, culture);
                    case 0x68:
                        return System.Convert.ToInt64(value, culture) != 0;
                    case 0x6A:
                        return System.Convert.ToDecimal(value, culture);
                    case 0x6D:
                        return System.Convert.ToDouble(value, culture);
                    case 0x6F:
                        return System.Convert.ToDateTime(value, culture);
                    default:
                        return System.Convert.ToString(value, culture);
                }
            }

            /// <summary>Writes COLMETADATA and one ROW per row.</summary>
            public void Write(BinaryWriter w)
            {
                w.Write((byte)0x81);
                w.Write((ushort)_names.Count);
                for (int i = 0; i < _names.Count; i++)
                {
                    w.Write(0);
                    w.Write((ushort)0x0001);
                    switch (_types[i])
                    {
                        case 0x7F:
                            w.Write(new byte[] { 0x26, 8 });
                            break;
                        case 0x26:
                        case 0x68:
                            w.Write(new byte[] { _types[i], (byte)(_types[i] == 0x26 ? 4 : 1) });
                            break;
                        case 0x6A:
                            // Decimals always go out with precision 38 and the largest scale found
                            // among the rows, not the column's declared precision and scale as SQL
                            // Server sends them.
                            w.Write(new byte[] { 0x6A, 17, 38, _scales[i] });
                            break;
                        case 0x6D:
                        case 0x6F:
                            w.Write(new byte[] { _types[i], 8 });
                            break;
                        default:
                            w.Write((byte)0xE7);
                            // Every text column goes out as nvarchar with an 8000-byte limit,
                            // whatever its declared type or length.
                            w.Write((ushort)8000);
                            w.Write(Collation);
                            break;
                    }
                    WriteBVarChar(w, _names[i]);
                }
                foreach (var row in Rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                    {
                        WriteValue(w, row[i], _types[i], _scales[i]);
                    }
                }
            }

            private static void WriteValue(BinaryWriter w, object value, byte type, byte scale)
            {
                if (value == null)
                {
                    if (type == 0xE7)
                    {
                        w.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        w.Write((byte)0);
                    }
                    return;
                }
                switch (type)
                {
                    case 0x7F:
                        w.Write((byte)8);
                        w.Write((long)value);
                        break;
                    case 0x26:
                        w.Write((byte)4);
                        w.Write((int)value);
                        break;
                    case 0x68:
                        w.Write((byte)1);
                        w.Write((bool)value);
                        break;
                    case 0x6A:
                        var d = (decimal)value;
                        var bits = decimal.GetBits(decimal.Truncate(Math.Abs(d) * (decimal)Math.Pow(10, scale)));
                        w.Write((byte)17);
                        w.Write((byte)(d < 0 ? 0 : 1));
                        w.Write(bits[0]);
                        w.Write(bits[1]);
                        w.Write(bits[2]);
                        w.Write(0);
                        break;
                    case 0x6D:
                        w.Write((byte)8);
                        w.Write((double)value);
                        break;
                    case 0x6F:
                        var date = (DateTime)value;
                        long time = (long)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        w.Write((byte)8);
                        w.Write((int)(date.Date - SqlEpoch).TotalDays + (int)(time / (300L * 86400)));
                        w.Write((uint)(time % (300L * 86400)));
                        break;
                    default:
                        var text = Encoding.Unicode.GetBytes((string)value);
                        w.Write((ushort)text.Length);
                        w.Write(text);
                        break;
                }
            }
        }
    }
}
