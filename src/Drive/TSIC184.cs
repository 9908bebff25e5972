/*
 * Drives a stepper controller over Modbus and maps its registers to millimetre positions for one
 * machine axis. TSIC184 wraps one controller, addressed by ModbusDeviceNO, and mirrors its
 * register bank in TSIC184statusType; most single-value reads and writes find their Modbus
 * register number by halving a field's byte offset in that struct. Every bus access goes through
 * the parent DriveController's Modbus object while holding its Threadpadlock2 write lock, which is
 * taken with a timeout. When the lock is not taken, reads fall back to 0, a sentinel or the cached
 * record, and writes are skipped. TDrive owns one TSIC184 together with a TGear and a TStepper
 * chosen by device number, and turns millimetre targets into step targets that are optionally
 * mirrored by ReverseX, clamped, and gated by a probe drive's input.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Windows.Forms;
using VelocimetrADV.Properties;
using System.Globalization;
using System.Resources;
using System.Data;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;



namespace VelocimetrADV.Drive
{
    #region TSIC184

    /// <summary>
    /// Wraps one controller on the shared Modbus line. Live reads and writes go straight to the bus
    /// under the controller's lock, while GetStatusRecord refreshes a cached copy of the whole
    /// register bank, which is what TSIC184status and StatusToString return.
    /// </summary>
    [SerializableAttribute]
    [TypeConverterAttribute(typeof(TSIC184Converter))]

    public class TSIC184
    {

        /// <summary>
        /// Makes a property grid show the fixed label "TSIC184" for this object while still letting
        /// its public properties be expanded beneath it.
        /// </summary>
        internal class TSIC184Converter : ExpandableObjectConverter
        {
            public override object ConvertTo
                   (ITypeDescriptorContext context, CultureInfo culture,
                    object value, Type destType)
            {
                // Only conversion to string is replaced; any other target type is passed to
                // ExpandableObjectConverter unchanged.
                if (destType == typeof(string) &&
                   value is TSIC184)
                {
                    return "TSIC184";
                }
                return base.ConvertTo(context, culture,
                   value, destType);
            }
        }

        /// <summary>
        /// Byte image of the controller's register bank. Each Modbus register holds two bytes, so a
        /// field at byte offset N is register N/2. For example, XACT at 5*4 = 20 is register 10,
        /// and REAL_XDEST at 16*4 = 64 is register 32. The 16-bit fields come in pairs that share
        /// one 4-byte slot at +0 and +2.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct TSIC184statusType
        {
            //  pack 1 – Columns of memory, that the members of the structure are 1 byte close to each other in the memory 
            [FieldOffset(0 * 4)]
            public uint VMIN; // w krokach(półkrokach) na sekundę

            [FieldOffset(1 * 4)]
            public uint VMAX;  // /w krokach(półkrokach) na sekunde
            [FieldOffset(2 * 4)]
            public uint AMAX;            // w krokach(półkrokach) na sekunde do kwadratu
            [FieldOffset(3 * 4)]
            public Int32 XDEST;          // w krokach. Pozycja docelowa.
            [FieldOffset(4 * 4)]
            public Int32 XMOVE;          // Aktualna pozycja docelowa, do której dąży nie zawsze równa docelowej
            [FieldOffset(5 * 4)]
            public Int32 XACT;          // w krokach. Aktualna pozycja (liczba kroków wykonanych przez silnik)
            [FieldOffset(6 * 4)]
            public Int32 VDEST;          // w krokach
            [FieldOffset(7 * 4)]
            public Int32 VACT;          // Aktualna prędkość (liczba impulsów na sekundę)
            [FieldOffset(8 * 4)]
            public Int32 MOTOR_MOME;          //  0 – moment silnika nie osiągnął maximum, 1 – moment silnika osiągnął maksimum
            [FieldOffset(9 * 4)]
            public Int32 ENC_ACT;          // 0x01 – robot ustawiony bazowany 
                                           // 0x02‐ klawisz o poz.3 wymuszony
                                           // 0x04‐ pozycja osiągnięta 
                                           // 0x08 – klawisz zaport STOP wymuszony 
                                           // 0x10 – klawisz zaport Start wymuszony 
                                           // 0x20 ‐ Licznik enkodera 
                                           // 0x40 – kalibracja enkodera
                                           // Rejestry powyżej dostęp tylko do odczytu
            // Rejestry poniżej dostęp tylko do zapisu 
            [FieldOffset(10 * 4)]
            public UInt16 REG_SPEED;
            /// <summary>
            /// REG_SPEED and REG_POS split slot 10: bytes 40–41 are register 20, and bytes 42–43
            /// are register 21.
            /// </summary>
            [FieldOffset(10 * 4 + 2)]
            public UInt16 REG_POS;
            [FieldOffset(11 * 4)]
            public UInt16 MOTOR_STEPS;    // 0 – silnik 400 kroków na obrót, 1 – silnik 800 kroków na obrót, 
            /// <summary>
            /// MOTOR_STEPS is register 22 and MOTOR_CURRENT is register 23.
            /// </summary>
            [FieldOffset(11 * 4 + 2)]
            public UInt16 MOTOR_CURRENT;   // Różne wartości prądu dla silnika. Większy prąd to większa stabilność 
            // silnika nawet w temperaturach poniżej zera 
            [FieldOffset(12 * 4)]
            public UInt16 MOTOR_IS_GET_HOME;   // 0 – silnik nie uszykuje bazowania, 4 ‐ silnik uszykuje bazowanie
            /// <summary>
            /// MOTOR_IS_GET_HOME (bytes 48–49) is register 24 and MOTOR_IS_GET_POS (bytes 50–51) is
            /// register 25; both are read as single registers by the properties further down.
            /// </summary>
            [FieldOffset(12 * 4 + 2)]
            public UInt16 MOTOR_IS_GET_POS;  // 0‐ silnik nie osiągnął zadanej pozycji, 4 ‐ silnik osiągnął zadaną pozycje 
                                             // 2 ‐ MOTOR Not HOME. Szkodliwe przy jeździe do pozycji gdy nie jest ustawiony bazowanie.
                                             // Ustawianie dodatkowych parametrów pracy silnika takich jak max prędkość, prędkość docelowa i przyspieszenie 
                                             // Maksymalna prędkość silnika w półkrokach na sekundę  6000‐  30 obrotów na sekundę  
                                             // max. wartość określona przez ilość impulsów w sekundzie w domyślnej aplikacji impuls i kierunek na nadajniku 150 000 impulsów na sekundę dla obu osi sterujących 
            // bit przesunięty do lewej o trzy pozycja bitowa ʺhexʺ więc wartość x 8 i jeszcze na koniec dodać domyślnie 5
            // np 150000/8+5=18755=0x4943
            [FieldOffset(13 * 4)]
            public float REAL_VMIN; // float, prędkość  w obrotach/Sek 
            [FieldOffset(14 * 4)]
            public float REAL_VMAX;  // float;
            [FieldOffset(15 * 4)]
            public float REAL_AMAX;      // float, krok 0,0034 min 0,005 max 3,96 obr/s
            [FieldOffset(16 * 4)]
            public float REAL_XDEST;     // float, ilość obrotów silnika. 3600 kroków/ obrót
            [FieldOffset(17 * 4)]
            public float REAL_XMOVE;     // float, ilość obrotów silnika. 3600 kroków/ obrót
            [FieldOffset(18 * 4)]
            public float REAL_XACT;      // float, aktualna ilość obrotów silnika. 3600 kroków/ obrót
            [FieldOffset(19 * 4)]
            public float REAL_VDEST;     // float
            [FieldOffset(20 * 4)]
            public float REAL_VACT;      // Aktualna prędkość (obroty silnika w sekundzie)  0,0067 – 400 obrotów/min
            [FieldOffset(21 * 4)]
            public float REAL_MOTOR_HOME;   // 0 – silnik nie uszykuje bazowania, 1‐ silnik uszykuje bazowanie
            [FieldOffset(22 * 4)]
            public float REAL_ENC_ACT;  //Liczniki Pozycja Licznik impulsów enkodera.
            [FieldOffset(23 * 4)]
            public float REAL_TEST_REG;

            /// <summary>
            /// The last field ends at byte 100, so the whole record spans 50 registers, which is
            /// the count ResjetrySterownika requests from register 0.
            /// </summary>
            [FieldOffset(24 * 4)]
            public float xxFree;
        }

        /// <summary>
        /// Cached record. Only GetStatusRecord and the TSIC184status setter change it; the
        /// single-value properties read the bus directly and never update it.
        /// </summary>
        private TSIC184statusType _TSIC184status;
        [Description("TSIC184status")]
        [XmlElement("TSIC184status")]
        [Category("Sterownik")]
        [Browsable(false)]
        public TSIC184.TSIC184statusType TSIC184status
        {
            get { return _TSIC184status; }
            set { _TSIC184status = value; }
        }


        /// <summary>
        /// Register mirror indexed by register number. GetStatusRecord copies each read into its
        /// own slots, so registers not read in a call keep their earlier values, or 0 if never
        /// read. It holds 200 registers (400 bytes), far more than the 100-byte struct decoded from
        /// its start.
        /// </summary>
        short[] valuesGetStatus = new short[200];

        [Category("MODBUS")]
        [XmlElement("ModbusDeviceNO")]
        [Browsable(true)]
        [Description("Adres(Numer) Urządzenia w interfejsie Modbus")]
        public ushort ModbusDeviceNO
        {
            get { return modbusDeviceNO; }
            set { modbusDeviceNO = value; }
        }

        /// <summary>
        /// Device address used in every Modbus request. It defaults to 1 and is replaced by the
        /// constructor argument.
        /// </summary>
        ushort modbusDeviceNO = 1;
        /// <summary>
        /// Last value written to output 1. The device is never asked for it, so it starts false
        /// whatever the hardware state is.
        /// </summary>
        private bool out1;
        private bool out2;
        private DriveController controller;

        /// <summary>
        /// Holds on to the parent controller because its Modbus object and Threadpadlock2 are used
        /// by every bus call here. The status record starts all zero until GetStatusRecord runs.
        /// </summary>
        public TSIC184(ushort ModbusDeviceNO, DriveController parentController)
        {
            _TSIC184status = new TSIC184statusType();
            modbusDeviceNO = ModbusDeviceNO;
            controller = parentController;
        }

        /// <summary>
        /// A bus or lock that no longer answers (at exit the port may be closed first) is ignored
        /// here: any exception from a finalizer ends the program.
        /// </summary>
        ~TSIC184()
        {
            try { this.Disable(); }
            catch (Exception) { }
        }

        /// <summary>
        /// Pins the array so the garbage collector cannot move it while Marshal.PtrToStructure
        /// copies sizeof(T) bytes from its start into a new T. The buffer must hold at least that
        /// many bytes.
        /// </summary>
        private T ReadStruct<T>(short[] buffer)
        {
            GCHandle pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            T result = (T)Marshal.PtrToStructure(pinnedBuffer.AddrOfPinnedObject(), typeof(T));
            pinnedBuffer.Free();
            return result;
        }

        /// <summary>
        /// Reads registerCount registers from registerStart into their own places of valuesGetStatus,
        /// then decodes the whole buffer as the status struct. If the lock is not taken within 2 s,
        /// or the read fails, nothing changes and the previously cached record is returned.
        /// </summary>
        public TSIC184statusType GetStatusRecord(ushort registerStart, ushort registerCount)
        {
            if (controller.Threadpadlock2.TryEnterWriteLock(2000))
            {
                try
                {
                    // Reads into a scratch array first, so a failed read leaves valuesGetStatus
                    // untouched.
                    short[] registers = new short[registerCount];
                    if (controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, registerCount, ref registers, true)) // sprzezenie w mainowym watku
                        Array.Copy(registers, 0, valuesGetStatus, registerStart, registerCount);
                    // Decodes even after a failed read. The result is then the same as the last
                    // successful decode, apart from any data that came in through other calls.
                    _TSIC184status = ReadStruct<TSIC184statusType>(valuesGetStatus);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
            return _TSIC184status;
        }

        /// <summary>
        /// Returns a field's byte offset from its FieldOffset attribute. Callers halve it to get
        /// the Modbus register number. It throws for a non-value type, for an unknown or non-public
        /// field name, or for a field without an explicit offset.
        /// </summary>
        private int _FieldOffset<T>(string fieldName)
        {
            // First simple check is that T is really a value type
            if (!typeof(T).IsValueType)
                throw new ArgumentOutOfRangeException("T");

            // Check that the specified field is valid for this type
            FieldInfo field = typeof(T).GetField(fieldName);
            if (field == null)
                throw new ArgumentOutOfRangeException("fieldName");

            // Get the attributes and make sure we've found something
            object[] attributes = field.GetCustomAttributes(typeof(FieldOffsetAttribute), true);
            if (attributes.Length == 0)
                throw new System.ArgumentException();

            FieldOffsetAttribute offsetAttribute = (FieldOffsetAttribute)attributes[0];
            return offsetAttribute.Value;
        }

        /// <summary>
        /// Lists the names of the public fields of a value type, and throws for any reference type.
        /// </summary>
        private List<string> _GetFieldOfStruct<T>()
        {
            if (!typeof(T).IsValueType)
                throw new ArgumentOutOfRangeException("T");
            List<string> ls = new List<string>();
            foreach (var field in typeof(T).GetFields())
            {
                ls.Add(field.Name);
            }
            return ls;
        }

        /// <summary>
        /// Formats the cached record, not the bus, one "name  value\n" line per public field. Call
        /// GetStatusRecord first for fresh data. Type.GetFields does not guarantee declaration
        /// order.
        /// </summary>
        public List<string> StatusToString()
        {
            List<string> ls = new List<string>();
            foreach (var field in typeof(TSIC184statusType).GetFields())
            {
                ls.Add(field.Name + "  " + field.GetValue(_TSIC184status) + "\n");
            }
            return ls;
        }

        /// <summary>
        /// Reinterprets the first four bytes of the array as a float in host byte order. The array
        /// must have at least four elements.
        /// </summary>
        private unsafe float _ByteArrayToSingle(byte[] buffer)
        {
            unsafe
            {
                // cast pointer for use
                fixed (byte* pbyte = buffer)
                {
                    return *(float*)pbyte;
                }
            }
        }

        /// <summary>
        /// Reinterprets two 16-bit registers as a float, with element 0 as the low word on a
        /// little-endian host. This is the reverse of _SingleArrayToShort, so the device's low
        /// register comes first.
        /// </summary>
        private unsafe float _ShortArrayToSingle(short[] buffer)
        {
            unsafe
            {
                fixed (short* puint16 = buffer)
                {
                    return *(float*)puint16;
                }
            }
        }

        // Na float 2 elementy tylko
        private void _SingleArrayToShort(float value, ref short[] buffer)
        {
            // Packs the float's bytes two per register, low word first. For example, 1.0f gives
            // the bytes 00 00 80 3F, so buffer[0] = 0x0000 and buffer[1] = 0x3F80. The high byte
            // is added with a shift because a short cannot be built from a byte in one step.
            byte[] tmpArray = BitConverter.GetBytes(value);
            buffer[0] = tmpArray[0];
            buffer[0] += (Int16)(tmpArray[1] << 8);
            buffer[1] = tmpArray[2];
            buffer[1] += (Int16)(tmpArray[3] << 8);
        }

        /// <summary>
        /// Reinterprets two registers as a signed 32-bit value, low word first on a little-endian
        /// host. For example, {0x0001, 0x0000} gives 1, and {-1, -1} gives -1.
        /// </summary>
        private unsafe int _ShortArrayToInt(short[] buffer)
        {

            unsafe
            {
                fixed (short* puint16 = buffer)
                {
                    return *(int*)puint16;
                }
            }
        }

        /// <summary>
        /// Same word layout as _ShortArrayToInt, but read as unsigned. For example, {-31072, 1},
        /// which holds 0x86A0 and 0x0001, gives 0x186A0 = 100000.
        /// </summary>
        private unsafe UInt32 _ShortArrayToDWORD(short[] buffer)
        {

            unsafe
            {
                fixed (short* puint16 = buffer)
                {
                    return *(UInt32*)puint16;
                }
            }
        }

        /// <summary>
        /// Stores one byte of the float in each of four elements instead of two per element, so the
        /// buffer needs at least four elements, unlike _SingleArrayToShort.
        /// </summary>
        private void _SingleToShortArray(float value, ref short[] buffer)
        {
            byte[] tmpArray = BitConverter.GetBytes(value);
            buffer[0] = tmpArray[0];
            buffer[1] = tmpArray[1];
            buffer[2] = tmpArray[2];
            buffer[3] = tmpArray[3];
        }

        /// <summary>
        /// Reads the two registers of REAL_TEST_REG (byte 92, so register 46) and reports true only
        /// if they decode to 1234.5677f. If the lock is not free within 1 s it returns false
        /// without touching the bus.
        /// </summary>
        public bool TestReal()
        {
            ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("REAL_TEST_REG") / 2);
            short[] buffer2Short = new short[2];
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    // Any exception from the read is swallowed, so a failed transfer leaves the
                    // zeroed buffer and the comparison below returns false.
                    controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                }
                catch
                {
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
            else
                return false;
            float tmp = _ShortArrayToSingle(buffer2Short);
            Single testdata = 1234.5677f;
            // Exact float equality: the device must return the same bit pattern, not merely a
            // close value.
            if (tmp != testdata)
                return false;
            return true;
        }

        /// <summary>
        /// Same register pair as TestReal, but returns the raw float. It returns 0 when the lock is
        /// busy, which cannot be told apart from a real 0.
        /// </summary>
        public float GetRealValue()
        {
            ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("REAL_TEST_REG") / 2);
            short[] buffer2Short = new short[2];
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
            else
                return 0;
            return _ShortArrayToSingle(buffer2Short);
        }

        /// <summary>
        /// Live float read of REAL_VACT, registers 40–41. It returns 0 if the lock is busy.
        /// </summary>
        public float GetActualSpeedFloat()
        {
            ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("REAL_VACT") / 2);
            short[] buffer2Short = new short[2];
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
            else
                return 0;
            return _ShortArrayToSingle(buffer2Short);
        }

        /// <summary>
        /// Live signed 32-bit read of VACT, registers 14–15. It returns 0 if the lock is busy.
        /// </summary>
        public int GetActualSpeedINT()
        {
            ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("VACT") / 2);
            short[] buffer2Short = new short[2];
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
            else
                return 0;
            return _ShortArrayToInt(buffer2Short);
        }



        /// <summary>
        /// Writes a 32-bit speed, split low word first, to the fixed register pair 16–17. This
        /// register number is not taken from the struct.
        /// </summary>
        public void HOME(int speed)
        {
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort registerStart = 16;
                    ushort number16Bitregisters = 2;
                    // A speed of 0 means the HomeSpeed value from the application settings is used
                    // instead.
                    if (speed == 0)
                        speed = VelocimetrADV.Properties.Settings.Default.HomeSpeed;
                    short[] buffer2Short = new short[2];
                    // Low 16 bits go first and the high 16 bits second. For example, 70000 =
                    // 0x11170 becomes {0x1170, 0x0001}.
                    buffer2Short[0] = (short)speed;
                    buffer2Short[1] = (short)(speed >> 16);
                    controller.Modbus.SendFc16((byte)modbusDeviceNO, registerStart, number16Bitregisters, buffer2Short);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Writes an absolute step target to XDEST, registers 6–7. It returns -1 and writes nothing
        /// unless the controller reports homed (value 4).
        /// </summary>
        public int SetPosition(int position)
        {
            // The homing check runs before this method takes the lock, because MOTOR_is_get_home
            // takes and releases the same lock itself. A lock timeout there also reads as 0 and
            // gives -1.
            if (MOTOR_is_get_home != 4)
                return -1;
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("XDEST") / 2);
                    ushort number16Bitregisters = 2;
                    short[] buffer2Short = new short[2];
                    buffer2Short[0] = (short)position;
                    buffer2Short[1] = (short)(position >> 16);
                    controller.Modbus.SendFc16((byte)modbusDeviceNO, registerStart, number16Bitregisters, buffer2Short);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
            // 0 is also returned when the write lock could not be taken and nothing was sent.
            return 0;
        }

        /// <summary>
        /// Float counterpart of SetPosition, writing motor revolutions to REAL_XDEST, registers
        /// 32–33. Without homing it returns silently, since it has no result to report.
        /// </summary>
        public void SetPositionReal(float position)
        {
            if (MOTOR_is_get_home != 4)
                return;

            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("REAL_XDEST") / 2);
                    ushort number16Bitregisters = 2;
                    short[] buffer2Short = new short[2];
                    _SingleArrayToShort(position, ref buffer2Short);
                    controller.Modbus.SendFc16((byte)modbusDeviceNO, registerStart, number16Bitregisters, buffer2Short);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Writes the 32-bit minimum speed to VMIN, registers 0–1. The value is skipped if the lock
        /// is busy.
        /// </summary>
        public void SetVMIN(UInt32 value)
        {

            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("VMIN") / 2);
                    short[] buffer2Short = new short[2];
                    // The unsigned value is split low word first. For example, 100000 = 0x186A0
                    // becomes {0x86A0, 0x0001}, and the low word shows as -31072 in a short.
                    buffer2Short[0] = (short)value;
                    buffer2Short[1] = (short)(value >> 16);
                    ushort number16Bitregisters = 2;
                    controller.Modbus.SendFc16((byte)modbusDeviceNO, registerStart, number16Bitregisters,
                                     buffer2Short);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Same 32-bit split as SetVMIN, written to VMAX at registers 2–3.
        /// </summary>
        public void SetVMAX(UInt32 value)
        {
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("VMAX") / 2);
                    short[] buffer2Short = new short[2];
                    buffer2Short[0] = (short)value;
                    buffer2Short[1] = (short)(value >> 16);
                    ushort number16Bitregisters = 2;
                    controller.Modbus.SendFc16((byte)modbusDeviceNO, registerStart, number16Bitregisters,
                                     buffer2Short);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Same 32-bit split as SetVMIN, written to AMAX at registers 4–5.
        /// </summary>
        public void SetAMAX(UInt32 value)
        {
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("AMAX") / 2);
                    short[] buffer2Short = new short[2];
                    buffer2Short[0] = (short)value;
                    buffer2Short[1] = (short)(value >> 16);
                    ushort number16Bitregisters = 2;
                    controller.Modbus.SendFc16((byte)modbusDeviceNO, registerStart, number16Bitregisters,
                                     buffer2Short);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Sends Stop, waits 100 ms, then writes ON (0xFF00) to coil 0x1388. Stop takes and
        /// releases the lock on its own, so Disable must not be called while the caller holds
        /// Threadpadlock2.
        /// </summary>
        public void Disable()
        {

            Stop();
            // Gives the stop command time to take effect before the second coil write.
            System.Threading.Thread.Sleep(100);
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort coilAddress = 0x1388;
                    ushort value = 0xFF00;
                    controller.Modbus.SendFc5((byte)modbusDeviceNO, coilAddress, value);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Writes ON (0xFF00) to coil 0x1389 with function 5. Nothing is sent if the lock is busy.
        /// </summary>
        public void ENABLE()
        {
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort coilAddress = 0x1389;
                    ushort value = 0xFF00;
                    controller.Modbus.SendFc5((byte)modbusDeviceNO, coilAddress, value);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Writes ON (0xFF00) to coil 0x138A. Disable and the finalizer call it first.
        /// </summary>
        public void Stop()
        {
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort coilAddress = 0x138A;
                    ushort value = 0xFF00;
                    controller.Modbus.SendFc5((byte)modbusDeviceNO, coilAddress, value);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Writes ON (0xFF00) to coil 0x138B. TDrive.Reset reaches it through Controller_TSIC184.
        /// </summary>
        public void RESET()
        {
            if (controller.Threadpadlock2.TryEnterWriteLock(1000))
            {
                try
                {
                    ushort coilAddress = 0x138B;
                    ushort value = 0xFF00;
                    controller.Modbus.SendFc5((byte)modbusDeviceNO, coilAddress, value);
                }
                finally
                {
                    controller.Threadpadlock2.ExitWriteLock();
                }
            }
        }

        #region PROPERTIES
        /// <summary>
        /// The getter reads XDEST live from registers 6–7 and returns 0 if the lock is busy.
        /// </summary>
        [Description("Pozycja zadana")]
        [Browsable(true)]
        [Category("Sterownik")]
        public int PozycjaDocelowa
        {
            get
            {
                int tmpInt = 0;
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("XDEST") / 2);
                        short[] buffer2Short = new short[2];
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                        tmpInt = _ShortArrayToInt(buffer2Short);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                return tmpInt;

            }
            // The result of SetPosition is dropped, so assigning while not homed writes nothing
            // and gives no sign of it.
            set { SetPosition(value); }
        }

        /// <summary>
        /// Live read of XACT, registers 10–11, as a signed step count. It returns 0 if the lock is
        /// busy. GetPositionMMFromCom builds on it.
        /// </summary>
        [Description("Aktualna pozycja w krokach")]
        [Browsable(true)]
        [Category("Sterownik")]
        public int AktualnaPoyzcja
        {
            get
            {
                int tmpInt = 0;
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("XACT") / 2);
                        short[] buffer2Short = new short[2];
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                        tmpInt = _ShortArrayToInt(buffer2Short);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                return tmpInt;

            }
        }


        /// <summary>
        /// Live read of VACT, registers 14–15. It is the same register as GetActualSpeedINT and
        /// returns 0 if the lock is busy.
        /// </summary>
        [Description("Aktualna predkość impulsy/s")]
        [Browsable(true)]
        [Category("Sterownik")]
        public int PredkoscIpulsowa
        {
            get
            {
                int tmpInt = 0;
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("VACT") / 2);
                        short[] buffer2Short = new short[2];
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                        tmpInt = _ShortArrayToInt(buffer2Short);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                return tmpInt;
            }
        }


        /// <summary>
        /// The getter reads VMIN, registers 0–1, as unsigned. If the lock is busy, the zeroed
        /// buffer gives 0.
        /// </summary>
        [Description("Prędkość minimalna impulsy/s")]
        [Browsable(true)]
        [Category("Sterownik-Configuracja")]
        public UInt32 Vmin
        {
            get
            {
                short[] buffer2Short = new short[2];
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("VMIN") / 2);
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                // The conversion runs outside the lock on the local buffer, which is safe because
                // no other thread sees that array.
                return _ShortArrayToDWORD(buffer2Short);

            }
            set { SetVMIN(value); }
        }

        /// <summary>
        /// The getter reads VMAX, registers 2–3, as unsigned. If the lock is busy, the zeroed
        /// buffer gives 0.
        /// </summary>
        [Description("Prędkość maksymalna impulsy/s")]
        [Browsable(true)]
        [Category("Sterownik-Configuracja")]
        public UInt32 Vmax
        {
            get
            {
                short[] buffer2Short = new short[2];
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("VMAX") / 2);
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                return _ShortArrayToDWORD(buffer2Short);
            }
            set { SetVMAX(value); }
        }

        /// <summary>
        /// The getter reads AMAX, registers 4–5, as unsigned and returns 0 if the lock is busy. The
        /// setter goes through SetAMAX.
        /// </summary>
        [Description("Przyspieszenie impulsy/s^2")]
        [Browsable(true)]
        [Category("Sterownik-Configuracja")]
        public UInt32 Amax
        {
            get
            {
                uint tmpInt = 0;
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("AMAX") / 2);
                        short[] buffer2Short = new short[2];
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                        tmpInt = _ShortArrayToDWORD(buffer2Short);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                return tmpInt;

            }

            set { SetAMAX(value); }
        }

        /// <summary>
        /// The getter returns the last value written, without asking the device. The setter writes
        /// coil 0x139D as 0xFF00 for true and 0x0000 for false.
        /// </summary>
        [Description("Wyjście tranzystorowe 1")]
        [Browsable(true)]
        [Category("Sterownik")]
        public bool Out1
        {
            get
            {
                return out1;
            }
            set
            {
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        ushort coilAddress = 0x139D; // OUTPU1
                        ushort coilValue = 0x0000;
                        if (value) coilValue = 0xFF00;
                        controller.Modbus.SendFc5((byte)modbusDeviceNO, coilAddress, coilValue);
                        // The cached value changes only after SendFc5 returns without throwing. If
                        // the lock is busy, neither the device nor the cache changes.
                        out1 = value;
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// Same as Out1, but on coil 0x139E with its own cached value.
        /// </summary>
        [Description("Wyjście tranzystorowe 2")]
        [Browsable(true)]
        [Category("Sterownik")]
        public bool OUT2
        {
            get
            {
                return out2;
            }
            set
            {
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        ushort coilAddress = 0x139E; // OUTPU2
                        ushort coilValue = 0x0000;
                        if (value) coilValue = 0xFF00;
                        controller.Modbus.SendFc5((byte)modbusDeviceNO, coilAddress, coilValue);
                        out2 = value;
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// Read live with function 2 from input address 0x0FA0. It returns 0 if the lock is busy,
        /// so a timeout looks like every input being off.
        /// </summary>
        [Description("Wejscia \n" +
            "bit 0 – stan Wejscia IN1\n" +
            "bit 1 – stan Wejscia IN2 \n" +
            "bit 2 – stan Wejscia HOME1\n" +
            "bit 3 – stanWejscia HOME2\n" +
            "bit 4 – stan Wejscia START\n" +
            "bit 5 – stan Wejscia STOP\n")]
        [Browsable(true)]
        [Category("Sterownik")]

        public byte Wejscia
        {
            get
            {
                ushort registerStart;
                byte readByte;
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        registerStart = 0x0FA0; // wejścia
                        // The mask 0x3F keeps bits 0–5, the six inputs listed in the description.
                        // For example, a raw value of 0xC4 becomes 0x04.
                        readByte = (byte)(controller.Modbus.GetFc2byte((byte)modbusDeviceNO, registerStart) & 0x3f);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                else
                    return 0;
                return readByte;
            }
        }

        /// <summary>
        /// Reads the single register MOTOR_IS_GET_HOME (register 24). SetPosition and
        /// SetPositionReal compare it with 4, and it returns 0 if the lock is busy.
        /// </summary>
        [Description("Czy jest prawidłowo bazowany.   Tak wartość 4")]
        [Browsable(true)]
        [Category("Sterownik")]

        public byte MOTOR_is_get_home
        {
            get
            {
                ushort registerStart;
                short[] buffer2Short;
                byte byteTmp;
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        registerStart = (ushort)(_FieldOffset<TSIC184statusType>("MOTOR_IS_GET_HOME") / 2); // bazowanie
                        buffer2Short = new short[2];
                        // Only one register is requested into a two-element array. If SendFc3
                        // keeps that array, element 1 stays 0, so the int is the register's low
                        // word and the byte cast keeps its low 8 bits.
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 1, ref buffer2Short, false);
                        byteTmp = (byte)_ShortArrayToInt(buffer2Short);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                else
                    return 0;
                return byteTmp;
            }
        }

        /// <summary>
        /// Single-register read of MOTOR_IS_GET_POS, register 25. This is a live value, unlike
        /// TDrive.S_MOTOR_IS_GET_POS, which reads the cache.
        /// </summary>
        [Description("Czy Silnik osiągnął zadaną pozycję ")]
        [Browsable(true)]
        [Category("Sterownik")]
        public int MOTOR_is_get_pos
        {
            get
            {
                // -101 is returned only when the lock is not taken, which sets it apart from any
                // value read from one 16-bit register.
                int tmpInt = -101;
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        ushort registerStart = (ushort)(_FieldOffset<TSIC184statusType>("MOTOR_IS_GET_POS") / 2);
                        short[] buffer2Short = new short[2];
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 1, ref buffer2Short, false);
                        tmpInt = _ShortArrayToInt(buffer2Short);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                return tmpInt;
            }
        }

        /// <summary>
        /// The getter reads the REAL_XDEST float from registers 32–33 and returns 0 if the lock is
        /// busy.
        /// </summary>
        [Description("Pozycja   obrotów ")]
        [Browsable(true)]
        [Category("Sterownik")]
        public float REAL_xdest // pozycja zadana w obrotach silnika
        {
            get
            {
                ushort registerStart;
                short[] buffer2Short;
                float fTmp;
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        registerStart = (ushort)(_FieldOffset<TSIC184statusType>("REAL_XDEST") / 2);
                        buffer2Short = new short[2];
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                        fTmp = _ShortArrayToSingle(buffer2Short);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                else
                    return 0;
                return fTmp;
            }
            set
            {
                // Goes through SetPositionReal, so nothing is written unless the controller
                // reports homed.
                SetPositionReal(value);
            }
        }

        /// <summary>
        /// Live float read of REAL_XACT, registers 36–37. It has no setter and returns 0 if the
        /// lock is busy.
        /// </summary>
        [Description("Pozycja Aktualna   obrotów ")]
        [Browsable(true)]
        [Category("Sterownik")]
        public float REAL_xact // pozycja aktualna w obrotach silnika
        {
            get
            {
                ushort registerStart;
                short[] buffer2Short;
                float fTmp;
                if (controller.Threadpadlock2.TryEnterWriteLock(1000))
                {
                    try
                    {
                        registerStart = (ushort)(_FieldOffset<TSIC184statusType>("REAL_XACT") / 2);
                        buffer2Short = new short[2];
                        controller.Modbus.SendFc3((byte)modbusDeviceNO, registerStart, 2, ref buffer2Short, false);
                        fTmp = _ShortArrayToSingle(buffer2Short);
                    }
                    finally
                    {
                        controller.Threadpadlock2.ExitWriteLock();
                    }
                }
                else
                    return 0;
                return fTmp;
            }
        }
        #endregion
        /// <summary>
        /// A fixed label, independent of device number or state.
        /// </summary>
        public override string ToString()
        {
            return "TSIC184 ";
        }
    }
    #endregion

    #region TDrive
    //---------------------------------------------------------------------------------------
    [SerializableAttribute]
    [TypeConverterAttribute(typeof(TDriveConverter))]

    public class TDrive
    {
        /// <summary>
        /// Makes a property grid show the fixed label "Napęd" for a TDrive while its properties
        /// stay expandable.
        /// </summary>
        internal class TDriveConverter : ExpandableObjectConverter
        {
            public override object ConvertTo
                   (ITypeDescriptorContext context, CultureInfo culture,
                    object value, Type destType)
            {
                if (destType == typeof(string) &&
                   value is TDrive)
                {
                    return "Napęd";
                }
                return base.ConvertTo(context, culture,
                   value, destType);
            }
        }

        public const string DRIVETYPE = "SIC184";

        TGear gear;
        TStepper stepper;
        TSIC184 TSIC184_API;
        private DriveController controller;
        /// <summary>
        /// A value of 0 or below leaves positions as given. A positive value mirrors them as
        /// reverseX - position in SetPositionMM, SetHome2 and both GetPositionMM methods.
        /// </summary>
        private int reverseX = 0;



        /// <summary>
        /// The device number both addresses the controller and picks the mechanical constants.
        /// Numbers 1 and 4 get the 4500X step distance and gear values, and any other number gets
        /// the 500YZ set.
        /// </summary>
        public TDrive(ushort Rs485_NR_Urzadzenia, DriveController parentController)
        {
            controller = parentController;
            TSIC184_API = new TSIC184(Rs485_NR_Urzadzenia, parentController);
            gear = new TGear();
            stepper = new TStepper();

            switch (Rs485_NR_Urzadzenia)
            {
                case 1: // 4500X FBP60HT-38E6D-3000
                    {
                        stepper.StepDistance = TStepper.stepDistance4500X;
                        gear.Circumference = TGear.circumference4500X;
                        gear.SprocketDiametr = TGear.sprocketDiametr4500X;
                        gear.CogCount = TGear.cogCount4500X;
                    }
                    break;
                case 4:
                    {
                        stepper.StepDistance = TStepper.stepDistance4500X;
                        gear.Circumference = TGear.circumference4500X;
                        gear.SprocketDiametr = TGear.sprocketDiametr4500X;
                        gear.CogCount = TGear.cogCount4500X;
                    }
                    break;
                default:
                    {
                        stepper.StepDistance = TStepper.stepDistance500YZ;
                        gear.Circumference = TGear.circumference500YZ;
                        gear.SprocketDiametr = TGear.sprocketDiametr500YZ;
                        gear.CogCount = TGear.cogCount500YZ;
                    }
                    break;
            }
        }
        /// <summary>
        /// The controller's own finalizer also calls Disable, so stop and disable can be sent
        /// twice. Exceptions are swallowed, because an exception thrown from a finalizer ends the
        /// program.
        /// </summary>
        ~TDrive()
        {
            try { TSIC184_API.Disable(); }
            catch (Exception) { }
        }

        #region GETAND_SET 
        //---------------------------------------
        [Browsable(false)]
        public TGear Gear
        {
            get { return gear; }
        }
        //---------------------------------------
        [Browsable(false)]
        public TStepper Stepper
        {
            get { return stepper; }
        }
        //---------------------------------------
        [XmlElement("Sterownik")]
        [Description("Sterownik TSIC184")]
        [Browsable(true)]

        [Category("Sterownik")]
        public TSIC184 Controller_TSIC184
        {
            get { return TSIC184_API; }
        }

        [XmlElement("Rs485_NR_Urzadzenia")]
        [Browsable(false)]
        [Description("Rs485_NR_Urzadzenia")]
        [Category("MODBUS")]
        public ushort Modbus_NR_Urzadzenia
        {
            get { return TSIC184_API.ModbusDeviceNO; }
        }

        [XmlElement("ResjetrySterownika")]
        [Description("Bezpośrednia zawartość Rejestrow sterownika")]
        [Browsable(false)]
        [Category("Sterownik")]
        public List<string> ResjetrySterownika
        {
            // Each read of this property makes a bus transfer of 50 registers from register 0 and
            // refreshes the cache before formatting it. Any code that reads it, such as a
            // serializer, triggers that transfer.
            get
            {
                TSIC184_API.GetStatusRecord(0x00, 50); // odczytaj do buffora
                return TSIC184_API.StatusToString();
            }
        }
        #endregion
        //--------------------------------------------------------------------------------------

        public int MaxPositionMM
        {
            // Upper clamp in millimetres for SetPositionMM, 500 by default. SetHome2 does not
            // apply it.
            get { return maxPositionMM; }
            set { maxPositionMM = value; }
        }
        //--------------------------------------------------------------------------------------
        // odczyt z kontrolera
        public int MOTOR_is_get_pos
        {
            // Passes the live read through, including the -101 lock-timeout value.
            get { return TSIC184_API.MOTOR_is_get_pos; }
        }

        /// <summary>
        /// Tests the cached MOTOR_IS_GET_POS field from the last GetStatusRecord. Any non-zero value
        /// gives true, and no Modbus read is made.
        /// </summary>
        public bool S_MOTOR_IS_GET_POS
        {
            get
            {
                if (TSIC184_API.TSIC184status.MOTOR_IS_GET_POS > 0)
                    return true;
                else
                    return false;
            }
        }

        public int PredkoscIpulsowa
        {
            get { return TSIC184_API.PredkoscIpulsowa; }
        }

        public int ReverseX
        {
            // Mirror origin in millimetres. See the field for the rule.
            get { return reverseX; }
            set { reverseX = value; }
        }

        //--------------------------------------------------------------------------------------
        int maxPositionMM = 500;

        /// <summary>
        /// Converts a millimetre target into steps and sends it. If a probe drive is given and its
        /// input bit 0x04 stays clear over three reads 300 ms apart, it returns -1 without moving.
        /// Otherwise it returns 0, and SetPosition's own -1 for an unhomed controller is not passed
        /// on.
        /// </summary>
        public int SetPositionMM(int nowaPozycja, TDrive sonda)
        {
            int tmp = nowaPozycja;
            if (reverseX > 0) // przypadek osi poziomej
            {
                // For example, with reverseX = 500, a request for 120 mm becomes 380.
                tmp = reverseX - nowaPozycja;
            }
            // Clamps into 0..maxPositionMM. With the default 500, a mirrored value of -20 becomes
            // 0 and 650 becomes 500.
            if (tmp < 0) tmp = 0;
            if (tmp > maxPositionMM) tmp = maxPositionMM;
            if (sonda != null)
            {

                // Bit 0x04 of the probe drive's inputs is the HOME1 line in the Wejscia
                // description. A busy lock reads as 0 and so counts as clear.
                if (!((sonda.TSIC184_API.Wejscia & (0x04)) > 0))
                {
                    Thread.Sleep(300);
                    if (!((sonda.TSIC184_API.Wejscia & (0x04)) > 0))
                    {
                        Thread.Sleep(300);
                        if (!((sonda.TSIC184_API.Wejscia & (0x04)) > 0))
                        {
                            return -1;
                        }
                    }
                }
            }
            // Millimetres are divided by the step distance to get the step target that SetPosition
            // writes to XDEST.
            TSIC184_API.SetPosition(Convert.ToInt32(tmp / stepper.StepDistance));
            return 0;
        }

        /// <summary>
        /// Same mirroring and step conversion as SetPositionMM, but clamped only at 0, with no
        /// upper limit and no probe check. It always returns 0.
        /// </summary>
        public int SetHome2(int nowaPozycja)
        {
            int tmp = nowaPozycja;
            if (reverseX > 0) // przypadek osi poziomej
            {
                tmp = reverseX - nowaPozycja;
            }
            if (tmp < 0) tmp = 0;
            TSIC184_API.SetPosition(Convert.ToInt32(tmp / stepper.StepDistance));
            return 0;
        }

        /// <summary>
        /// Passes the speed through, so 0 selects the HomeSpeed setting. The return value is always
        /// 0.
        /// </summary>
        public int GoHome(int speed)
        {
            TSIC184_API.HOME(speed);
            return 0;
        }

        public void Reset()
        {
            Controller_TSIC184.RESET();
        }

        /// <summary>
        /// Uses the cached XACT, so it is only as fresh as the last GetStatusRecord call. Steps
        /// times step distance gives millimetres, which are then mirrored; with ReverseX = 500, a
        /// product of 100 gives 400.
        /// </summary>
        public int GetPositionMMFromStatus()
        {
            int tmp;
            if (ReverseX > 0)
                tmp = ReverseX - Convert.ToInt32(Controller_TSIC184.TSIC184status.XACT * Stepper.StepDistance);
            else
                tmp = Convert.ToInt32(Controller_TSIC184.TSIC184status.XACT * Stepper.StepDistance);
            return tmp;
        }
        /// <summary>
        /// Same formula as GetPositionMMFromStatus, but with XACT read live through
        /// AktualnaPoyzcja. A busy lock reads as 0 steps, which maps to ReverseX or 0.
        /// </summary>
        public int GetPositionMMFromCom()
        {
            int tmp;
            if (ReverseX > 0)
                tmp = ReverseX - Convert.ToInt32(Controller_TSIC184.AktualnaPoyzcja * Stepper.StepDistance);
            else
                tmp = Convert.ToInt32(Controller_TSIC184.AktualnaPoyzcja * Stepper.StepDistance);
            return tmp;
        }
        /// <summary>
        /// Live read of the six masked input bits. It returns 0 if the lock is busy.
        /// </summary>
        public byte WejsciaFromCom()
        {
            return Convert.ToByte(Controller_TSIC184.Wejscia);
        }
        /// <summary>
        /// Refreshes the controller's cached record for the given register window and throws away
        /// the returned copy. Read Controller_TSIC184.TSIC184status afterwards to use it.
        /// </summary>
        public void GetStatusRecord(ushort registerStart, ushort registerCount)
        {
            Controller_TSIC184.GetStatusRecord(registerStart, registerCount);
        }
        /// <summary>
        /// A fixed label, independent of device or axis.
        /// </summary>
        public override string ToString()
        {
            return "TDrive ";
        }
    }
    #endregion
}
