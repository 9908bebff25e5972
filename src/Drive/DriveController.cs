/*
 * Polls up to six drives on a Modbus bus from one background thread, querying one drive per pass,
 * through a single shared instance. InitModbus parks the loop, stops each drive's controller,
 * points the bus at a given port and probes addresses 1 to 6, keeping a TDrive for each one that
 * answers. StartThread then starts the loop or releases the named semaphore it waits on.
 * drives_padlock keeps a rescan and a poll from running at the same time. puls cycles through
 * drive indices modulo pulsModulo, the number of drives found.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using VelocimetrADV.Modbus;

namespace VelocimetrADV.Drive
{
    [Serializable]
    [TypeConverter(typeof(DriveControllerConverter))]
    public sealed class DriveController
    {
        /// <summary>
        /// Shows the controller as a fixed label in property grids while its properties stay
        /// expandable; other conversions go to ExpandableObjectConverter.
        /// </summary>
        internal class DriveControllerConverter : System.ComponentModel.ExpandableObjectConverter
        {

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
            {
                if (destType == typeof(string) && value is DriveController)
                {
                    return "Kontroler mechanizmu";
                }

                return base.ConvertTo(context, culture, value, destType);
            }
        }

        /// <summary>
        /// All drives share this bus object; InitModbus closes it and sets its port before probing.
        /// </summary>
        private TModbus modbus = TModbus.ICs;
        public TModbus Modbus
        {
            get { return modbus; }
        }
        private ReaderWriterLockSlim threadpadlock2 = new ReaderWriterLockSlim();
        public ReaderWriterLockSlim Threadpadlock2
        {
            get { return threadpadlock2; }
        }
        private Thread myThread;
        /// <summary>
        /// Set by AbortThread and checked twice per pass by RunLoop, which then returns.
        /// </summary>
        private bool stopThread = false;
        private bool waitThread = false;
        /// <summary>
        /// When set, RunLoop waits an extra 500 ms at the start of its next pass and then clears
        /// the flag.
        /// </summary>
        private bool crc_error = false;
        public bool Crc_error
        {
            get { return crc_error; }
            set { crc_error = value; }
        }

        private List<TDrive> drives = new List<TDrive>();
        // Held by a rescan and by each poll of the loop, so the loop never polls a list or a bus
        // that InitModbus is replacing.
        private readonly object drives_padlock = new object();
       
        /// <summary>
        /// The thread is only created here; the first StartThread call starts it.
        /// </summary>
        public DriveController()
        {
            myThread = new Thread(new ThreadStart(RunLoop));
            myThread.Priority = ThreadPriority.AboveNormal;
        }

        ~DriveController()
        {
            AbortThread();
        }

        /// <summary>
        /// Returns the number of drives that answered, from 0 to 6. Setting pulsModulo to 0 first
        /// makes a running loop park on the semaphore after its current pass.
        /// </summary>
        public int InitModbus(String comPort)
        {
            SuspedThread();
            pulsModulo = 0;

            foreach (TDrive dr in drives)
            { 
                dr.Controller_TSIC184.Stop();
            }

            lock (drives_padlock)
            {
                try
                {
                    drives.Clear();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Błąd Drive.Clear() " + e.Message);
                }

                drives = new List<TDrive>();

                Modbus.Close();
                Modbus.Rs485_NR_PORTU = comPort;

                // Addresses are probed in ascending order, so if only 2 and 5 answer, drives holds
                // [2, 5] and the method returns 2.
                for (byte i = 1; i < 7; i++)
                {
                    if (Modbus.TestReal(i))
                    {
                        drives.Add(new TDrive(i, this));
                    }
               }
            }

            // pulsModulo stays 0 until the rescan is finished, so the loop cannot advance puls
            // over a partly built list.
            pulsModulo = drives.Count;
            return pulsModulo;
        }

        /// <summary>
        /// Waits up to 500 ms for the loop to see stopThread; a thread still alive then, for
        /// example one parked in WaitOne, is aborted.
        /// </summary>
        public void AbortThread()
        {
            if (myThread != null && myThread.IsAlive)
            {
                stopThread = true;
                myThread.Join(500);
                if (myThread.IsAlive)
                    myThread.Abort();
            }
        }

        /// <summary>
        /// Does nothing when no drives were found. Later calls release the semaphore once: Release
        /// returns the previous count, 0 when nothing was pending, and throws
        /// SemaphoreFullException if the count is already at its maximum of 1.
        /// </summary>
        public void StartThread()
        {
            if (drives.Count == 0) return;
            waitThread = false;

            if (myThread.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                stopThread = false;
                myThread.IsBackground = true;
                myThread.Start();
            }
            else
            {
                try
                {
                    int previousCount = semafor.Release();
                    if (previousCount != 0)
                    {
                        MessageBox.Show("Uwaga błędy synchronizacji  wątku komunikacyjnego: Semafor <> 0 (Podwójny WaitOne())");
                    }
                }
                catch (SemaphoreFullException e)
                {
                    MessageBox.Show("Uwaga blędy synchronizacji  wątku komunikacyjnego \n " + e.Message);
                }
            }
        }

        /// <summary>
        /// Only sets a flag, so the loop finishes its current poll before it parks.
        /// </summary>
        public void SuspedThread()
        { 
           waitThread = true;
        }

        private static DriveController instance = null;

        //Singleton
        private static readonly object createInstanceOfDriveController_padlock = new object();
        public static DriveController IC
        {
            get
            {
                lock (createInstanceOfDriveController_padlock)
                {
                    if (instance == null)
                    {
                        instance = new DriveController();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// All drives handled by this controller.
        /// </summary>
        public List<TDrive> Drives
        {
            get
            {
                return drives;
            }
        }

        /// <summary>
        /// A named system semaphore with initial count 0 and maximum 1. Because it is named, any
        /// process opening the same name shares its count.
        /// </summary>
        private static Semaphore semafor = new Semaphore(0, 1, "MODBUS-ADV"); //wartość początkowa, max, nazwa
        /// <summary>
        /// Pętla wątku komunikacyjnego: kolejno odpytuje sterowniki o status.
        /// </summary>
        private void RunLoop()
        {
            // Opened by name, so it is the same semaphore that StartThread releases through
            // semafor.
            Semaphore Semafor2 = Semaphore.OpenExisting("MODBUS-ADV");

            while (true)
            {
                if (crc_error)
                {
                    Thread.Sleep(500);
                    crc_error = false;
                }
                Thread.Sleep(150);
                if (stopThread) return;
                // puls is checked against Count under the lock, so an index beyond a list shrunk
                // by a rescan is skipped rather than used.
                lock (drives_padlock)
                    if (drives.Count > puls)
                        drives[puls].GetStatusRecord(6, 20);

                Thread.Sleep(150);

                // The loop parks after SuspedThread, or when no drives are counted, for example
                // during InitModbus.
                waitThread = waitThread || pulsModulo == 0;
                if (stopThread) return;
                if (waitThread || pulsModulo == 0)
                {
                    waitThread = false;
                    Semafor2.WaitOne();
                }
                // With pulsModulo 3, puls runs 0, 1, 2, 0; with no drives it is reset to 0.
                if (pulsModulo == 0)
                {
                    puls = 0;
                }
                else
                {
                    puls++;
                    puls %= pulsModulo;
                }
            }            
        }

        /// <summary>
        /// Index of the next drive to poll; it is written only by RunLoop and InitModbus, and other
        /// threads read it through Puls.
        /// </summary>
        private int puls = 0;
        public int Puls
        {
            get { return puls; }
        }

        public override String ToString()
        {
            return "Kontroler mechanizmu";
        }

       
        private int pulsModulo = 0;


        private delegate void SetTextCallback(string text);
    }
}
