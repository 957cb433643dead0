// Stand-in for the NModbus package, which the package registry here does not serve. It holds only
// the members that src/CallModbus calls and speaks real Modbus TCP over the given TcpClient.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NModbus
{
    public interface IModbusMaster
    {
        Task<bool[]> ReadCoilsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        Task<bool[]> ReadInputsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
    }

    public class ModbusFactory
    {
        public IModbusMaster CreateMaster(TcpClient client)
        {
            return new ModbusTcpMaster(client);
        }
    }

    /// <summary>
    /// One request at a time: MBAP header (transaction id, protocol 0, length, unit id) + PDU.
    /// </summary>
    internal class ModbusTcpMaster : IModbusMaster
    {
        private readonly TcpClient Client;
        private ushort TransactionId;

        public ModbusTcpMaster(TcpClient client)
        {
            Client = client;
        }

        /// <summary>
        /// NModbus rejects a count outside 1 to 2000 with an ArgumentException before sending
        /// anything; this stub sends any count as given.
        /// </summary>
        public Task<bool[]> ReadCoilsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadBitsAsync(1, slaveAddress, startAddress, numberOfPoints);
        }

        public Task<bool[]> ReadInputsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadBitsAsync(2, slaveAddress, startAddress, numberOfPoints);
        }

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            Exchange(slaveAddress, new byte[] { 5, (byte)(coilAddress >> 8), (byte)coilAddress, (byte)(value ? 0xFF : 0x00), 0x00 });
        }

        private Task<bool[]> ReadBitsAsync(byte function, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return Task.Run(() =>
            {
                byte[] pdu = Exchange(slaveAddress, new byte[] { function, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints });
                // pdu: function, byte count, packed bits (lowest address in the lowest bit)
                bool[] result = new bool[numberOfPoints];
                for (int i = 0; i < numberOfPoints; i++)
                    result[i] = (pdu[2 + i / 8] & (1 << (i % 8))) != 0;
                return result;
            });
        }

        private byte[] Exchange(byte unitId, byte[] pdu)
        {
            NetworkStream stream = Client.GetStream();
            ushort id = ++TransactionId;
            byte[] frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = unitId;
            Array.Copy(pdu, 0, frame, 7, pdu.Length);
            stream.Write(frame, 0, frame.Length);

            byte[] header = ReadExactly(stream, 7);
            if ((ushort)(header[0] << 8 | header[1]) != id)
                throw new IOException("Modbus reply has transaction id " + (header[0] << 8 | header[1]) + ", expected " + id + ".");
            byte[] reply = ReadExactly(stream, (header[4] << 8 | header[5]) - 1);
            // An exception reply throws IOException here, whereas NModbus throws its
            // SlaveException, so a handler written for the library type would not catch these.
            if ((reply[0] & 0x80) != 0)
                throw new IOException("Modbus exception " + reply[1] + " for function " + (reply[0] & 0x7F) + ".");
            return reply;
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }
}
