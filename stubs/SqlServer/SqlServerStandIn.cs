// Stand-in for Microsoft SQL Server, for the tests and the example only: SQL Server cannot run on these
// machines. It listens on 127.0.0.1, speaks enough of the TDS 7.4 wire protocol for System.Data.SqlClient
// to log in (no TLS) and run plain SQL batches, and runs each batch on one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Microsoft.Data.Sqlite;

namespace Stubs
{
    public class SqlServerStandIn
    {
        public SqlServerStandIn(
            int port)
        {
            Sqlite.Open();
            Listener = new TcpListener(IPAddress.Loopback, port);
            Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get
            {
                return ((IPEndPoint)Listener.LocalEndpoint).Port;
            }
        }

        public static void Main(
            string[] args)
        {
            SqlServerStandIn server = new SqlServerStandIn(int.Parse(args[0]));
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = Listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(
            TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        MemoryStream message = new MemoryStream();
                        byte[] header = new byte[8];
                        do
                        {
                            stream.ReadExactly(header);
                            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                            stream.ReadExactly(payload);
                            message.Write(payload);
                        }
                        while ((header[1] & 0x01) == 0);

                        byte[] data = message.ToArray();
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(reply);
                        switch (header[0])
                        {
                            case 0x12:
                                writer.Write(Convert.FromHexString("00000B00060100110001FF10000000000002"));
                                break;
                            case 0x10:
                                Login(writer, Encoding.Unicode.GetString(data,
                                    BitConverter.ToUInt16(data, 68), 2 * BitConverter.ToUInt16(data, 70)));
                                break;
                            case 0x01:
                                int headersLength = BitConverter.ToInt32(data, 0);
                                Batch(writer, Encoding.Unicode.GetString(data, headersLength, data.Length - headersLength));
                                break;
                            default:
                                WriteDone(writer, 0x0020, 0);
                                break;
                        }
                        Send(stream, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private void Login(
            BinaryWriter writer,
            string database)
        {
            lock (Sqlite)
            {
                // User name and password are never checked, and an unseen database name is
                // attached as a new empty in-memory schema. SQL Server instead rejects bad
                // credentials and refuses a database that does not exist.
                if (database != string.Empty && Schemas.Add(database))
                {
                    SqliteCommand attach = new SqliteCommand("ATTACH ':memory:' AS @name", Sqlite);
                    attach.Parameters.AddWithValue("@name", database);
                    attach.ExecuteNonQuery();
                }
            }

            const string serverName = "Stand-in";
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + 2 * serverName.Length + 4));
            writer.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            WriteText(writer, serverName, false);
            writer.Write(new byte[] { 0x10, 0x00, 0x00, 0x00 });
            WriteDone(writer, 0, 0);
        }

        private void Batch(
            BinaryWriter writer,
            string sql)
        {
            // Only OUTPUT Inserted.Id or Deleted.Id is understood, rewritten as RETURNING Id at
            // the end. All other SQL reaches SQLite as written, so T-SQL that SQLite lacks fails
            // here although SQL Server would run it.
            Match output = Regex.Match(sql, @"\s*OUTPUT\s+(Inserted|Deleted)\.Id\b", RegexOptions.IgnoreCase);
            if (output.Success)
            {
                sql = sql.Remove(output.Index, output.Length) + " RETURNING Id";
            }
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);

            lock (Sqlite)
            {
                try
                {
                    using (SqliteDataReader reader = new SqliteCommand(sql, Sqlite).ExecuteReader())
                    {
                        bool resultSet = false;
                        do
                        {
                            if (reader.FieldCount > 0)
                            {
                                resultSet = true;
                                WriteResultSet(writer, reader);
                            }
                        }
                        while (reader.NextResult());
                        WriteDone(writer, resultSet ? 0 : 0x0010, resultSet ? 0 : Math.Max(reader.RecordsAffected, 0));
                    }
                }
                catch (SqliteException exception)
                {
                    writer.Write((byte)0xAA);
                    writer.Write((ushort)(14 + 2 * exception.Message.Length));
                    // Every SQLite failure gets these same fixed codes, with only SQLite's message
                    // text, whereas SQL Server sends codes that match the actual error.
                    writer.Write(50000);
                    writer.Write(new byte[] { 1, 16 });
                    WriteText(writer, exception.Message, true);
                    writer.Write(new byte[] { 0, 0 });
                    writer.Write(0);
                    WriteDone(writer, 0x0002, 0);
                }
            }
        }

        private static void WriteResultSet(
            BinaryWriter writer,
            SqliteDataReader reader)
        {
            bool[] isInt = new bool[reader.FieldCount];
            writer.Write((byte)0x81);
            writer.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Columns whose declared type contains INT are sent as 4-byte integers, cutting
                // larger values. Every other column is sent as Unicode text, so SQL Server's own
                // column types, such as dates or decimals, are not kept.
                isInt[i] = reader.GetDataTypeName(i).ToUpperInvariant().Contains("INT");
                writer.Write(0);
                writer.Write((ushort)0x0001);
                writer.Write(Convert.FromHexString(isInt[i] ? "2604" : "E7401F0904D00034"));
                WriteText(writer, reader.GetName(i), false);
            }

            long rows = 0;
            while (reader.Read())
            {
                rows++;
                writer.Write((byte)0xD1);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.IsDBNull(i))
                    {
                        writer.Write(isInt[i] ? new byte[] { 0x00 } : new byte[] { 0xFF, 0xFF });
                    }
                    else if (isInt[i])
                    {
                        writer.Write((byte)4);
                        writer.Write((int)reader.GetInt64(i));
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                        writer.Write((ushort)text.Length);
                        writer.Write(text);
                    }
                }
            }
            WriteDone(writer, 0x0011, rows);
        }

        private static void WriteText(
            BinaryWriter writer,
            string text,
            bool longLength)
        {
            if (longLength)
            {
                writer.Write((ushort)text.Length);
            }
            else
            {
                writer.Write((byte)text.Length);
            }
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        private static void WriteDone(
            BinaryWriter writer,
            int status,
            long rowCount)
        {
            writer.Write((byte)0xFD);
            writer.Write((ushort)status);
            writer.Write((ushort)0);
            writer.Write(rowCount);
        }

        private static void Send(
            NetworkStream stream,
            byte[] reply)
        {
            int offset = 0;
            do
            {
                int length = Math.Min(4088, reply.Length - offset);
                byte[] packet = new byte[8 + length];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length == reply.Length ? 0x01 : 0x00);
                packet[2] = (byte)((8 + length) >> 8);
                packet[3] = (byte)(8 + length);
                packet[6] = 1;
                Array.Copy(reply, offset, packet, 8, length);
                stream.Write(packet);
                offset += length;
            }
            while (offset < reply.Length);
        }

        private readonly SqliteConnection Sqlite = new SqliteConnection("Data Source=:memory:");
        private readonly HashSet<string> Schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly TcpListener Listener;
    }
}
