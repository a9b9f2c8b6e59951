// Stand-in for SharpOSC, which NuGet does not serve: a small OSC 1.0 encoder and decoder over UDP sockets,
// written from OSCPoint's calls. Argument types: int32 'i', float32 'f', string 's', blob 'b' and bool 'T'/'F'.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SharpOSC
{
    /// <summary>
    /// Covers fewer OSC types than SharpOSC, so packets or arguments of the other types fail here
    /// in both directions.
    /// </summary>
    public abstract class OscPacket
    {
        public abstract byte[] GetBytes();

        public static OscPacket GetPacket(byte[] data)
        {
            return Read(data, 0, data.Length);
        }

        private static OscPacket Read(byte[] data, int index, int end)
        {
            string address = ReadString(data, ref index);
            if (address == "#bundle")
            {
                ulong timetag = (ulong)(uint)ReadInt(data, ref index) << 32 | (uint)ReadInt(data, ref index);
                List<OscMessage> messages = new List<OscMessage>();
                while (index < end)
                {
                    int size = ReadInt(data, ref index);
                    messages.Add((OscMessage)Read(data, index, index + size));
                    index += size;
                }
                return new OscBundle(timetag, messages.ToArray());
            }

            List<object> arguments = new List<object>();
            foreach (char tag in ReadString(data, ref index).Substring(1))
            {
                switch (tag)
                {
                    case 'i': arguments.Add(ReadInt(data, ref index)); break;
                    case 'f': arguments.Add(BitConverter.ToSingle(BitConverter.GetBytes(ReadInt(data, ref index)), 0)); break;
                    case 's': arguments.Add(ReadString(data, ref index)); break;
                    case 'b':
                        int length = ReadInt(data, ref index);
                        arguments.Add(data.Skip(index).Take(length).ToArray());
                        index += Padded(length);
                        break;
                    case 'T': arguments.Add(true); break;
                    case 'F': arguments.Add(false); break;
                    // SharpOSC also decodes tags such as h and d; here they throw, and UDPListener
                    // drops the packet.
                    default: throw new FormatException("Unsupported OSC type tag " + tag);
                }
            }
            return new OscMessage(address, arguments.ToArray());
        }

        private static int ReadInt(byte[] data, ref int index)
        {
            int value = data[index] << 24 | data[index + 1] << 16 | data[index + 2] << 8 | data[index + 3];
            index += 4;
            return value;
        }

        private static string ReadString(byte[] data, ref int index)
        {
            int length = Array.IndexOf(data, (byte)0, index) - index;
            string value = Encoding.UTF8.GetString(data, index, length);
            index += Padded(length + 1);
            return value;
        }

        protected static int Padded(int length)
        {
            return (length + 3) & ~3;
        }

        protected static byte[] Int(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        protected static byte[] String(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Array.Resize(ref bytes, Padded(bytes.Length + 1));
            return bytes;
        }
    }

    public class OscMessage : OscPacket
    {
        public string Address;
        public List<object> Arguments;

        public OscMessage(string address, params object[] args)
        {
            Address = address;
            Arguments = args.ToList();
        }

        public override byte[] GetBytes()
        {
            StringBuilder tags = new StringBuilder(",");
            List<byte> body = new List<byte>();
            foreach (object argument in Arguments)
            {
                switch (argument)
                {
                    case int value: tags.Append('i'); body.AddRange(Int(value)); break;
                    case float value: tags.Append('f'); body.AddRange(Int(BitConverter.ToInt32(BitConverter.GetBytes(value), 0))); break;
                    case string value: tags.Append('s'); body.AddRange(String(value)); break;
                    case byte[] value:
                        tags.Append('b');
                        body.AddRange(Int(value.Length));
                        body.AddRange(value);
                        body.AddRange(new byte[Padded(value.Length) - value.Length]);
                        break;
                    case bool value: tags.Append(value ? 'T' : 'F'); break;
                    // long and double arguments, which SharpOSC encodes, throw here.
                    default: throw new ArgumentException("Unsupported OSC argument type " + argument?.GetType());
                }
            }
            return String(Address).Concat(String(tags.ToString())).Concat(body).ToArray();
        }
    }

    public class OscBundle : OscPacket
    {
        public ulong Timetag;
        public List<OscMessage> Messages;

        public OscBundle(ulong timetag, params OscMessage[] messages)
        {
            Timetag = timetag;
            Messages = messages.ToList();
        }

        public override byte[] GetBytes()
        {
            List<byte> bytes = new List<byte>(String("#bundle"));
            bytes.AddRange(Int((int)(Timetag >> 32)));
            bytes.AddRange(Int((int)Timetag));
            foreach (OscMessage message in Messages)
            {
                byte[] content = message.GetBytes();
                bytes.AddRange(Int(content.Length));
                bytes.AddRange(content);
            }
            return bytes.ToArray();
        }
    }

    public static class Utils
    {
        // OSC timetag: seconds since 1900-01-01 in the upper 32 bits, the fraction of a second in the lower 32
        public static ulong DateTimeToTimetag(DateTime value)
        {
            double seconds = (value - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            ulong whole = (ulong)Math.Floor(seconds);
            return whole << 32 | (ulong)((seconds - whole) * 4294967296.0);
        }
    }

    public class UDPSender
    {
        private readonly UdpClient client = new UdpClient();
        private readonly string host;
        private readonly int port;

        public UDPSender(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public void Send(OscPacket packet)
        {
            byte[] data = packet.GetBytes();
            client.Send(data, data.Length, host, port);
        }
    }

    public delegate void HandleOscPacket(OscPacket packet);

    public class UDPListener
    {
        private readonly UdpClient client;

        public UDPListener(int port, HandleOscPacket callback)
        {
            client = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            new Thread(() =>
            {
                IPEndPoint remote = null;
                while (true)
                {
                    byte[] data;
                    try
                    {
                        data = client.Receive(ref remote);
                    }
                    catch (Exception)
                    {
                        return; // closed
                    }
                    OscPacket packet;
                    try
                    {
                        packet = OscPacket.GetPacket(data);
                    }
                    catch (Exception)
                    {
                        continue; // not an OSC packet: dropped
                    }
                    callback(packet);
                }
            }) { IsBackground = true }.Start();
        }

        public void Close()
        {
            client.Close();
        }
    }
}
