using System;
using System.IO;
using System.IO.Ports;

using VelocimetrADV.Drive;

namespace VelocimetrADV.Modbus
{
    /// <summary>
    /// Modbus RTU master on the RS-485 bus of the drives: 19200 baud, 8 data bits, no parity, one
    /// stop bit, one exchange at a time. A failed exchange (no reply within about 200 ms, bad CRC,
    /// exception reply, port that does not open) throws an IOException.
    /// </summary>
    public sealed class TModbus
    {
        const int REPLY_TIMEOUT = 200; //ms
        const ushort REAL_TEST_REG = 46;

        private SerialPort port = new SerialPort();
        private readonly object exchange_padlock = new object();
        private string rs485_NR_PORTU = "";

        /// <summary>
        /// Name of the serial port; the port opens with it on the next exchange.
        /// </summary>
        public string Rs485_NR_PORTU
        {
            get { return rs485_NR_PORTU; }
            set { rs485_NR_PORTU = value; }
        }

        private static TModbus instance = null;

        //Singleton
        private static readonly object createInstanceOfTModbus_padlock = new object();
        public static TModbus ICs
        {
            get
            {
                lock (createInstanceOfTModbus_padlock)
                {
                    if (instance == null)
                    {
                        instance = new TModbus();
                    }
                    return instance;
                }
            }
        }

        public void Close()
        {
            lock (exchange_padlock)
            {
                if (port.IsOpen)
                    port.Close();
            }
        }

        /// <summary>
        /// Function 3: reads count holding registers from start into values[0..count-1]. With
        /// polling set (the status poll of DriveController's thread) a failure sets Crc_error and
        /// returns false instead of throwing; values then stay as they were.
        /// </summary>
        public bool SendFc3(byte address, ushort start, ushort count, ref short[] values, bool polling)
        {
            byte[] reply;
            try
            {
                reply = Exchange(address, 3, Words(start, count), 5 + 2 * count);
            }
            catch (IOException)
            {
                if (!polling)
                    throw;
                DriveController.IC.Crc_error = true;
                return false;
            }
            for (int i = 0; i < count; i++)
                values[i] = (short)((reply[3 + 2 * i] << 8) | reply[4 + 2 * i]);
            return true;
        }

        /// <summary>
        /// Function 16: writes count registers from start.
        /// </summary>
        public void SendFc16(byte address, ushort start, ushort count, short[] values)
        {
            byte[] data = new byte[5 + 2 * count];
            Array.Copy(Words(start, count), data, 4);
            data[4] = (byte)(2 * count);
            for (int i = 0; i < count; i++)
            {
                data[5 + 2 * i] = (byte)(values[i] >> 8);
                data[6 + 2 * i] = (byte)values[i];
            }
            Exchange(address, 16, data, 8);
        }

        /// <summary>
        /// Function 5: writes one coil (0xFF00 on, 0x0000 off).
        /// </summary>
        public void SendFc5(byte address, ushort coil, ushort value)
        {
            Exchange(address, 5, Words(coil, value), 8);
        }

        /// <summary>
        /// Function 2: reads eight discrete inputs from start; input start is bit 0 of the result.
        /// </summary>
        public byte GetFc2byte(byte address, ushort start)
        {
            return Exchange(address, 2, Words(start, 8), 6)[3];
        }

        /// <summary>
        /// True only when REAL_TEST_REG of that address decodes, low word first, to 1234.5677f, as
        /// TSIC184.TestReal checks it. Silence or any other answer gives false.
        /// </summary>
        public bool TestReal(byte address)
        {
            short[] buffer2Short = new short[2];
            try
            {
                SendFc3(address, REAL_TEST_REG, 2, ref buffer2Short, false);
            }
            catch (IOException)
            {
                return false;
            }
            byte[] bytes = new byte[4];
            Array.Copy(BitConverter.GetBytes(buffer2Short[0]), 0, bytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(buffer2Short[1]), 0, bytes, 2, 2);
            return BitConverter.ToSingle(bytes, 0) == 1234.5677f;
        }

        private static byte[] Words(ushort first, ushort second)
        {
            return new byte[] { (byte)(first >> 8), (byte)first, (byte)(second >> 8), (byte)second };
        }

        /// <summary>
        /// CRC-16 of Modbus RTU: polynomial 0xA001, start 0xFFFF; sent low byte first.
        /// </summary>
        private static ushort Crc16(byte[] frame, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= frame[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// Sends one request frame and returns the whole reply frame of replyLength bytes.
        /// </summary>
        private byte[] Exchange(byte address, byte function, byte[] data, int replyLength)
        {
            byte[] request = new byte[data.Length + 4];
            request[0] = address;
            request[1] = function;
            data.CopyTo(request, 2);
            ushort crc = Crc16(request, request.Length - 2);
            request[request.Length - 2] = (byte)crc;
            request[request.Length - 1] = (byte)(crc >> 8);

            lock (exchange_padlock)
            {
                byte[] reply = new byte[replyLength];
                try
                {
                    if (!port.IsOpen)
                    {
                        port.PortName = rs485_NR_PORTU;
                        port.BaudRate = 19200;
                        port.DataBits = 8;
                        port.Parity = Parity.None;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = REPLY_TIMEOUT;
                        port.Open();
                    }
                    port.DiscardInBuffer();
                    port.Write(request, 0, request.Length);
                    int received = 0;
                    while (received < replyLength)
                    {
                        received += port.Read(reply, received, replyLength - received);
                        // An exception reply is five bytes long: address, function | 0x80, code, CRC.
                        if (received >= 5 && (reply[1] & 0x80) != 0)
                            replyLength = 5;
                    }
                }
                catch (TimeoutException)
                {
                    throw new IOException("Modbus: brak odpowiedzi urządzenia " + address);
                }
                catch (Exception e)
                {
                    if (e is IOException)
                        throw;
                    throw new IOException("Modbus: " + e.Message, e);
                }
                if (Crc16(reply, replyLength - 2) != (reply[replyLength - 2] | reply[replyLength - 1] << 8))
                    throw new IOException("Modbus: błąd CRC w odpowiedzi urządzenia " + address);
                if (reply[0] != address || (reply[1] & 0x7F) != function)
                    throw new IOException("Modbus: odpowiedź nie pasuje do zapytania");
                if ((reply[1] & 0x80) != 0)
                    throw new IOException("Modbus: wyjątek " + reply[2] + " urządzenia " + address);
                return reply;
            }
        }
    }
}
