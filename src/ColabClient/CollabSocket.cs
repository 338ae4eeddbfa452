/*
 * Frames messages over one TCP connection: each message is a 2-byte big-endian packet type
 * followed by a protobuf body with a 4-byte big-endian length prefix. Connect opens the socket and
 * wraps its stream in a reader and a writer, and IsReady then moves State from Connecting to
 * Connected. Senders lock on the stream, which LockTarget exposes, while they write. Readers call
 * GetNextPacketType, then FetchProto or SkipProto for the body. MumbleNum encodes and decodes
 * unsigned integers whose first byte's high bits give the total length.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using UnityEngine;

namespace ColabClient
{
    class CollabSocket
    {
        /// <summary>
        /// Connecting is set by Connect, Connected by the first IsReady read that finds a writer,
        /// and Disconnected by a failed connect or a failed close after a send error.
        /// </summary>
        public enum SocketState
        {
            Waiting =0,
            Connecting,
            Connected,
            Disconnected
        };
        private TcpClient m_client;
        private IPEndPoint m_host;
        /// <summary>
        /// Null before Connect and after Close, which is how IsDataAvailable tells there is no
        /// connection.
        /// </summary>
        private NetworkStream BaseStream;
        /// <summary>
        /// Holds the same object as BaseStream; SendProto and SkipProto lock on it, and Close sets
        /// it to null first so that later sends return false.
        /// </summary>
        private Stream SSL;

        public SocketState State;
        private BinaryReader Rdr;
        private BinaryWriter Wrtr;

        public void Connect(IPEndPoint Host, string Name)
        {
            State = SocketState.Connecting;
            m_host = Host;
            try
            {
                m_client = new TcpClient();
                m_client.Connect(Host);

            }
            catch (Exception e)
            {
                State = SocketState.Disconnected;
                throw e;
            }

            // The reader, the writer and SSL all wrap this one stream, so bytes from Wrtr and from
            // the serializer interleave on the same connection.
            BaseStream = m_client.GetStream();
            SSL = BaseStream;

            Rdr = new BinaryReader(SSL);
            Wrtr = new BinaryWriter(SSL);
        }

        // Make it public so that we can lock on the SSL object.
        public Stream LockTarget { get { return SSL; } }

        public bool IsDataAvailable
        {
            get
            {
                if (BaseStream == null)
                    return false;

                // A connection that the server closed reads as data, whose read then fails.
                return BaseStream.DataAvailable || m_client.Client.Poll(0, SelectMode.SelectRead);
            }
        }

        public void Close()
        {
            // The null check makes a second Close do nothing.
            if (SSL != null)
            {
                SSL = null;
                Rdr.Close();
                Wrtr.Close();
                BaseStream.Close();
                m_client.Close();
                m_client = null;
                BaseStream = null;
                Rdr = null;
                Wrtr = null;
            }
        }

        public bool IsReady
        {
            // Reading this property changes State: the first read after Connect moves Connecting
            // to Connected and returns true.
            get { if (Wrtr == null) return false;
                if (State == SocketState.Connecting)
                {
                    State = SocketState.Connected;
                    return true;
                }
                if (State == SocketState.Connected)
                    return true;
                return false;
            }
        }


        private bool ValidateCallback(object sender,X509Certificate certificate,X509Chain chain,SslPolicyErrors errors)
        {
            // Accepts a server certificate only when the policy check reported no errors.
            return errors == SslPolicyErrors.None;
        }

        private X509Certificate SelectCallback(System.Object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
        {
            // Returning null offers no client certificate.
            return null;
        }

        public CollabCx.PacketType GetNextPacketType()
        {
            // Reads the 2 type bytes in network order; bytes 00 05 give packet type 5.
            return (CollabCx.PacketType)(IPAddress.NetworkToHostOrder(Rdr.ReadInt16()));
        }

        public bool SendProto<T>(CollabCx.PacketType typ,T payload)
        {
            if (SSL == null)
                return false;
            // Locking on the stream keeps the type bytes and the body of one message together when
            // several threads send.
            lock (SSL)
            {
                try
                {
                    Wrtr.Write(IPAddress.HostToNetworkOrder((short)typ));
                    // Flushing here pushes the two type bytes out before the serializer writes to
                    // the stream directly, so the type always comes before the body.
                    Wrtr.Flush();
                    MemoryStream targ = new MemoryStream();
                    ProtoBuf.Serializer.Serialize(targ, payload);

                    ProtoBuf.Serializer.SerializeWithLengthPrefix(SSL, payload, ProtoBuf.PrefixStyle.Fixed32BigEndian);
                    SSL.Flush();
                    Wrtr.Flush();
                    return true;
                }catch(Exception e)
                {
                    Debug.LogError("Text Message Failure: " + e.Message);
                    try
                    {
                        // Closing drops the connection after any write failure; if Close itself
                        // throws, State is set to Disconnected instead, and the method returns
                        // false either way.
                        Close();
                    }
                    catch
                    {
                        // Just ignore the failure
                        this.State = SocketState.Disconnected;
                    }

                        return false;
                }
            }

        }

        public void SkipProto()
        {
            lock (SSL)
            {
                // A body of 3000000 bytes is read as 1200000, 1200000 and 600000 bytes and thrown
                // away.
                int MessageBytes = IPAddress.NetworkToHostOrder(Rdr.ReadInt32());
                // Skipped in pieces of at most 1200000 bytes, each read whole; the end of the connection ends it.
                while (MessageBytes > 0)
                {
                    byte[] Skipped = Rdr.ReadBytes(Math.Min(MessageBytes, 1200000));
                    MessageBytes = Skipped.Length > 0 ? MessageBytes - Skipped.Length : 0;
                    Skipped = null;
                }
            }

        }

        public void FetchProto<T>(out T payload)
        {
            // Reads the framing that SendProto writes, a 4-byte big-endian length and then the
            // message; it takes no lock, unlike SendProto and SkipProto.
            payload = ProtoBuf.Serializer.DeserializeWithLengthPrefix<T>(SSL, ProtoBuf.PrefixStyle.Fixed32BigEndian);
        }
    }

    public class MumbleNum
    {
        public ulong Value;

        /// <summary>
        /// Returns how many bytes the number used, so the caller can advance its offset by that
        /// count.
        /// </summary>
        public static int getValue(byte[] buf, int offset, out ulong value)
        {
            byte v = buf[offset];

            if ((v & 0x80) == 0)
            {
                value = buf[offset];
                return 1;
            }
            else if ((v & 0x40) == 0)
            {
                v -= 0x80;
                // Two-byte form keeps 14 bits: bytes 0x81 0x2C give (1 << 8) + 0x2C = 300.
                value = (ulong)(buf[offset + 1] + (v <<8));
                return 2;
            }
            else if ((v & 0xF0) != 0xF0)
            {
                // 110 and 1110 lead 3- and 4-byte numbers: the first byte's low bits, then 2 or 3 bytes, big-endian.
                int n = (v & 0x20) == 0 ? 2 : 3;
                value = (ulong)(v & (n == 2 ? 0x1F : 0x0F));
                for (int i = 1; i <= n; i++)
                    value = (value << 8) | buf[offset + i];
                return n + 1;
            }
            else if ((v & 0xF0) == 0xF0)
            {
                // 0xF0 and a 4-byte value, 0xF4 and an 8-byte one, big-endian.
                int n = (v & 0x04) == 0 ? 4 : 8;
                value = 0;
                for (int i = 1; i <= n; i++)
                    value = (value << 8) | buf[offset + i];
                return n + 1;
            }
            value = 0;
            return 9;


        }

        public static byte[] getBytes(ulong Value,bool IncludeHeaderSpace)
        {
            // This works quite nicely for values up to 127.
            if (Value < 128)
            {
                byte[] ret = new byte[1];
                ret[0] = (byte)Value;
                return ret;
            }
            else if(Value < 0x4000)
            {
                byte[] ret = new byte[2];
                // Mirrors the 2-byte decode: 300 becomes 0x81, 0x2C.
                ret[0] = (byte)(0x80 | (((Value & 0x3F00)) >> 8));
                ret[1] = (byte)(Value & 0x00FF);
                return ret;
            }
            else if(Value < 0x100000000)
            {
                // Values from 0x4000 up to 0xFFFFFFFF take the 5-byte form, 0xF0 then four
                // big-endian bytes; 0x12345 becomes F0 00 01 23 45.
                byte[] ret = new byte[5];
                ret[0] = 0xF0;
                for (int i = 1; i < 5; i++)
                    ret[i] = (byte)(Value >> (8 * (4 - i)));
                return ret;
            }

            // Anything larger takes 9 bytes, 0xF4 and then eight big-endian bytes.
            byte[] longForm = new byte[9];
            longForm[0] = 0xF4;
            for (int i = 1; i < 9; i++)
                longForm[i] = (byte)(Value >> (8 * (8 - i)));
            return longForm;
        }
    }
}
