// Stand-in for SQL Server: a small TDS server on 127.0.0.1 that hands every statement it receives to one
// in-memory SQLite database (Microsoft.Data.Sqlite) and sends back its rows, counts and errors. It speaks
// only what System.Data.SqlClient sends for LoginMicroContext (see ../shared/TDS.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// SQL Server checks the login's user name and password, while this stub accepts any login. SQL
    /// Server also reports its own error numbers. This stub instead sends the SQLite error code as
    /// the ERROR number, or 50000 for any other exception.
    /// </summary>
    public class Program
    {
        private static readonly SqliteConnection Database = new SqliteConnection("Data Source=:memory:");
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Main(string[] Args)
        {
            int Port = Start(int.Parse(Args[0]), Args[1..]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1,{0}", Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs each file as one batch, then serves on 127.0.0.1 in background threads. Returns the bound port.
        /// </summary>
        public static int Start(int Port, IEnumerable<string> Files)
        {
            lock (Database)
            {
                Database.Open();
                foreach (string FileName in Files)
                {
                    using (SqliteCommand Command = new SqliteCommand(File.ReadAllText(FileName), Database))
                        Command.ExecuteNonQuery();
                }
            }
            TcpListener Listener = new TcpListener(IPAddress.Loopback, Port);
            Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient Client = Listener.AcceptTcpClient();
                    new Thread(() => Serve(Client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)Listener.LocalEndpoint).Port;
        }

        private static void Serve(TcpClient Client)
        {
            using (Client)
            {
                NetworkStream Stream = Client.GetStream();
                try
                {
                    byte Type;
                    byte[] Body;
                    while ((Body = ReadMessage(Stream, out Type)) != null)
                    {
                        BinaryWriter Writer = new BinaryWriter(new MemoryStream());
                        switch (Type)
                        {
                            case 0x12:
                                // VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID, MARS; data from offset 26.
                                Writer.Write(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                                    0x0F, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
                                break;
                            case 0x10:
                                // ENVCHANGE (collation), LOGINACK (TDS 7.4), DONE. Any login is accepted.
                                string Name = "SqlServer stand-in";
                                // After a login, SQL Server also sends ENVCHANGE tokens for the
                                // database, language and packet size. This stub sends only the
                                // collation change.
                                Writer.Write([0xE3, 8, 0, 7, 5, .. Collation, 0, 0xAD, (byte)(10 + Name.Length * 2), 0, 1, 0x74, 0, 0, 4]);
                                WriteBVarchar(Writer, Name);
                                Writer.Write(new byte[] { 0x0F, 0, 0x07, 0xD0 });
                                WriteDone(Writer, 0xFD, 0, 0, 0);
                                break;
                            case 0x01:
                                int Start = BitConverter.ToInt32(Body, 0);
                                Execute(Writer, Encoding.Unicode.GetString(Body, Start, Body.Length - Start), new List<KeyValuePair<string, object>>(), 0xFD);
                                WriteDone(Writer, 0xFD, 0, 0, 0);
                                break;
                            case 0x03:
                                RunExecuteSql(Writer, Body);
                                break;
                            case 0x06:
                                WriteDone(Writer, 0xFD, 0x20, 0, 0);
                                break;
                        }
                        SendMessage(Stream, ((MemoryStream)Writer.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        private static byte[] ReadMessage(Stream Stream, out byte Type)
        {
            MemoryStream Body = new MemoryStream();
            byte[] Header = new byte[8];
            Type = 0;
            do
            {
                if (Stream.ReadAtLeast(Header, 8, false) < 8)
                    return null;
                Type = Header[0];
                byte[] Part = new byte[(Header[2] << 8 | Header[3]) - 8];
                Stream.ReadExactly(Part);
                Body.Write(Part);
            }
            while ((Header[1] & 0x01) == 0);
            return Body.ToArray();
        }

        private static void SendMessage(Stream Stream, byte[] Body)
        {
            int Offset = 0;
            byte PacketId = 1;
            do
            {
                // Responses are always split at 4096-byte packets, whatever packet size the client
                // asked for at login. SQL Server uses the negotiated size.
                int Length = Math.Min(4096 - 8, Body.Length - Offset);
                byte Status = (byte)(Offset + Length == Body.Length ? 1 : 0);
                // The SPID bytes in the header are always zero here. SQL Server puts the session's
                // id there.
                Stream.Write(new byte[] { 0x04, Status, (byte)((Length + 8) >> 8), (byte)(Length + 8), 0, 0, PacketId++, 0 });
                Stream.Write(Body, Offset, Length);
                Offset += Length;
            }
            while (Offset < Body.Length);
        }

        /// <summary>
        /// An RPC to sp_executesql: @stmt, @params (the declarations, not needed), then the values.
        /// </summary>
        private static void RunExecuteSql(BinaryWriter Writer, byte[] Body)
        {
            int Offset = BitConverter.ToInt32(Body, 0) + 6;
            List<KeyValuePair<string, object>> Parameters = new List<KeyValuePair<string, object>>();
            while (Offset < Body.Length)
            {
                string Name = Encoding.Unicode.GetString(Body, Offset + 1, Body[Offset] * 2);
                Offset += 2 + Body[Offset] * 2;
                Parameters.Add(new KeyValuePair<string, object>(Name, ReadValue(Body, ref Offset)));
            }
            Execute(Writer, (string)Parameters[0].Value, Parameters.GetRange(2, Parameters.Count - 2), 0xFF);
            // The RETURNSTATUS sent for sp_executesql is always 0, and no RETURNVALUE tokens are
            // sent, so output parameters never get values back.
            Writer.Write(new byte[] { 0x79, 0, 0, 0, 0 });
            WriteDone(Writer, 0xFE, 0, 0, 0);
        }

        private static object ReadValue(byte[] Body, ref int Offset)
        {
            byte Type = Body[Offset];
            bool Text = Type == 0xE7;
            int Size = Text ? BitConverter.ToUInt16(Body, Offset + 8) : Body[Offset + 2];
            int Start = Offset + (Text ? 10 : 3);
            if (Text ? Size == 0xFFFF : Size == 0)
            {
                Offset = Start;
                return DBNull.Value;
            }
            Offset = Start + Size;
            if (Text)
                return Encoding.Unicode.GetString(Body, Start, Size);
            else if (Type == 0x68)
                return Body[Start] != 0;
            else if (Type == 0x6F)
                return Epoch1900.AddDays(BitConverter.ToInt32(Body, Start)).AddTicks(BitConverter.ToInt32(Body, Start + 4) * 10000000L / 300);
            else
                return Size == 8 ? BitConverter.ToInt64(Body, Start) : (object)BitConverter.ToInt32(Body, Start);
        }

        /// <summary>
        /// Runs the SQL on SQLite and writes each result set and the rows affected, or SQLite's error as ERROR.
        /// </summary>
        private static void Execute(BinaryWriter Writer, string Sql, List<KeyValuePair<string, object>> Parameters, byte DoneToken)
        {
            lock (Database)
            {
                long Mark = Writer.BaseStream.Position;
                try
                {
                    using (SqliteCommand Command = new SqliteCommand(Sql, Database))
                    {
                        foreach (KeyValuePair<string, object> Parameter in Parameters)
                            Command.Parameters.AddWithValue(Parameter.Key, Parameter.Value);
                        using (SqliteDataReader Reader = Command.ExecuteReader())
                        {
                            do
                            {
                                if (Reader.FieldCount > 0)
                                    WriteResults(Writer, Reader, DoneToken);
                                Mark = Writer.BaseStream.Position;
                            }
                            while (Reader.NextResult());
                            if (Reader.RecordsAffected >= 0)
                                WriteDone(Writer, DoneToken, 0x11, 0, Reader.RecordsAffected);
                        }
                    }
                }
                catch (Exception Error)
                {
                    Writer.BaseStream.SetLength(Mark);
                    string Server = "127.0.0.1";
                    Writer.Write((byte)0xAA);
                    Writer.Write((ushort)(14 + Error.Message.Length * 2 + Server.Length * 2));
                    Writer.Write(Error is SqliteException ? ((SqliteException)Error).SqliteErrorCode : 50000);
                    Writer.Write([1, 16, .. BitConverter.GetBytes((ushort)Error.Message.Length), .. Encoding.Unicode.GetBytes(Error.Message)]);
                    WriteBVarchar(Writer, Server);
                    WriteBVarchar(Writer, "");
                    Writer.Write(1);
                    WriteDone(Writer, DoneToken, 0x03, 0, 0);
                }
            }
        }

        /// <summary>
        /// Columns are typed from SQLite's declared types: BIGINT as INTN 8, other INT names as INTN 4, BIT as BITN,
        /// DATETIME as DATETIMN and anything else as NVARCHAR.
        /// </summary>
        private static void WriteResults(BinaryWriter Writer, SqliteDataReader Reader, byte DoneToken)
        {
            byte[] Types = new byte[Reader.FieldCount];
            Writer.Write((byte)0x81);
            Writer.Write((ushort)Reader.FieldCount);
            for (int i = 0; i < Reader.FieldCount; i++)
            {
                string Declared = Reader.GetDataTypeName(i).ToUpperInvariant();
                // Declared types are matched by name, so DECIMAL, FLOAT, BINARY and similar
                // columns reach the client as NVARCHAR text. SQL Server would send their real
                // types.
                Types[i] = Declared.StartsWith("BIGINT") ? (byte)8 : Declared.Contains("INT") ? (byte)4
                    : Declared == "BIT" ? (byte)0x68 : Declared == "DATETIME" ? (byte)0x6F : (byte)0xE7;
                // User type 0, flags 0x0001 (nullable), TYPE_INFO, name.
                Writer.Write(new byte[] { 0, 0, 0, 0, 1, 0 });
                if (Types[i] == 0xE7)
                    Writer.Write([0xE7, 0x40, 0x1F, .. Collation]);
                else
                    Writer.Write(Types[i] < 0x10 ? new byte[] { 0x26, Types[i] } : new byte[] { Types[i], (byte)(Types[i] == 0x68 ? 1 : 8) });
                WriteBVarchar(Writer, Reader.GetName(i));
            }
            long Rows = 0;
            for (; Reader.Read(); Rows++)
            {
                Writer.Write((byte)0xD1);
                for (int i = 0; i < Types.Length; i++)
                    Writer.Write(EncodeValue(Reader, i, Types[i]));
            }
            WriteDone(Writer, DoneToken, 0x11, 0xC1, Rows);
        }

        private static byte[] EncodeValue(SqliteDataReader Reader, int i, byte Type)
        {
            if (Reader.IsDBNull(i))
                return Type == 0xE7 ? [0xFF, 0xFF] : [0];
            switch (Type)
            {
                case 0xE7:
                    byte[] Text = Encoding.Unicode.GetBytes(Reader.GetString(i));
                    return [.. BitConverter.GetBytes((ushort)Text.Length), .. Text];
                case 0x68:
                    return [1, (byte)(Reader.GetBoolean(i) ? 1 : 0)];
                case 0x6F:
                    DateTime Value = Reader.GetDateTime(i);
                    return [8, .. BitConverter.GetBytes((Value.Date - Epoch1900).Days), .. BitConverter.GetBytes((int)(Value.TimeOfDay.Ticks * 300 / 10000000))];
                case 8:
                    return [8, .. BitConverter.GetBytes(Reader.GetInt64(i))];
                default:
                    return [4, .. BitConverter.GetBytes(Reader.GetInt32(i))];
            }
        }

        private static void WriteDone(BinaryWriter Writer, byte Token, ushort Status, ushort Command, long Rows)
        {
            Writer.Write(Token);
            Writer.Write(Status);
            Writer.Write(Command);
            Writer.Write(Rows);
        }

        private static void WriteBVarchar(BinaryWriter Writer, string Value)
        {
            Writer.Write((byte)Value.Length);
            Writer.Write(Encoding.Unicode.GetBytes(Value));
        }
    }
}
