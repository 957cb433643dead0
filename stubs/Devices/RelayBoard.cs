// Stand-in for a site relay board: a Modbus TCP server on port 502 holding a table of coils.
// Function 01 reads coils, 02 reads discrete inputs (the relays' feedback: the coils' states),
// 05 writes one coil; other functions answer exception 01, addresses out of range exception 02.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace WelsaTro.Stubs.Devices
{
    /// <summary>
    /// Every write goes through function 05 in Answer, so each coil write a client sends is kept in
    /// the order the board got it.
    /// </summary>
    public class RelayBoard : IDisposable
    {
        public struct CoilWrite
        {
            public DateTime Time;
            public byte Unit;
            public ushort Coil;
            public bool On;
        }

        private readonly TcpListener Listener;
        private readonly bool[] Coils;
        private readonly List<CoilWrite> WriteLog = new List<CoilWrite>();

        public RelayBoard(string address, int coilCount = 256)
        {
            Coils = new bool[coilCount];
            Listener = new TcpListener(IPAddress.Parse(address), 502);
            Listener.Start();
            Address = address;
            _ = AcceptLoop();
        }

        public string Address { get; }

        public bool Coil(int number)
        {
            lock (Coils) return Coils[number];
        }

        /// <summary>Every coil write so far, in the order it came.</summary>
        public CoilWrite[] Writes
        {
            get { lock (Coils) return WriteLog.ToArray(); }
        }

        public void Dispose()
        {
            Listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await Listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Serve(client);
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] header = new byte[7];
                        await stream.ReadExactlyAsync(header);
                        byte[] pdu = new byte[(header[4] << 8 | header[5]) - 1];
                        await stream.ReadExactlyAsync(pdu);
                        byte[] reply = Answer(header[6], pdu);
                        byte[] frame = new byte[7 + reply.Length];
                        Array.Copy(header, frame, 4);
                        frame[4] = (byte)((reply.Length + 1) >> 8);
                        frame[5] = (byte)(reply.Length + 1);
                        frame[6] = header[6];
                        Array.Copy(reply, 0, frame, 7, reply.Length);
                        await stream.WriteAsync(frame);
                    }
                }
                catch (Exception ex) when (ex is EndOfStreamException || ex is IOException || ex is ObjectDisposedException)
                {
                }
            }
        }

        private byte[] Answer(byte unit, byte[] pdu)
        {
            byte function = pdu[0];
            int address = pdu[1] << 8 | pdu[2];
            int value = pdu[3] << 8 | pdu[4];
            if (function == 1 || function == 2)
            {
                // Modbus limits a read to 2000 bits; this stub checks only that the range fits its
                // own table, so with more than 2000 coils it would answer reads longer than the
                // standard allows.
                if (value < 1 || address + value > Coils.Length) return new byte[] { (byte)(function | 0x80), 2 };
                byte[] reply = new byte[2 + (value + 7) / 8];
                reply[0] = function;
                reply[1] = (byte)(reply.Length - 2);
                lock (Coils)
                    for (int i = 0; i < value; i++)
                        if (Coils[address + i]) reply[2 + i / 8] |= (byte)(1 << (i % 8));
                return reply;
            }
            if (function == 5)
            {
                if (address >= Coils.Length) return new byte[] { 0x85, 2 };
                if (value != 0xFF00 && value != 0x0000) return new byte[] { 0x85, 3 };
                CoilWrite write = new CoilWrite { Time = DateTime.Now, Unit = unit, Coil = (ushort)address, On = value == 0xFF00 };
                lock (Coils)
                {
                    Coils[address] = write.On;
                    WriteLog.Add(write);
                }
                Console.WriteLine("[relay board " + Address + "] " + write.Time.ToString("HH:mm:ss.fff") + " unit " + unit + " coil " + address + (write.On ? " on" : " off"));
                return pdu;
            }
            return new byte[] { (byte)(function | 0x80), 1 };
        }
    }
}
