using System;

namespace VelocimetrADV
{
    public class TGear
    {
        public double Circumference
        {
            get
            {
                return circumference;
            }
            set
            {
                circumference = value; //[mm]
            }
        }

        public double SprocketDiametr
        {
            get
            {
                return sprocketDiametr;
            }
            set
            {
                sprocketDiametr = value; //[mm]
            }
        }

        public int CogCount
        {
            get
            {
                return cogCount;
            }
            set
            {
                cogCount = value;
            }
        }

        private double circumference;
        private double sprocketDiametr;
        private int cogCount;

        public TGear()
        {
        }

        /// <summary>
        /// The diameters are those of TStepper's step distances; the circumference is pi times the diameter.
        /// </summary>
        public static double sprocketDiametr4500X = 20; //[mm]
        public static double circumference4500X = Math.PI * sprocketDiametr4500X; //[mm]
        public static double sprocketDiametr500YZ = 46.95; //[mm]
        public static double circumference500YZ = Math.PI * sprocketDiametr500YZ; //[mm]
        // The tooth count of either sprocket is not known, so it stays 0.
        public static int cogCount4500X = 0;
        public static int cogCount500YZ = 0;
    }
}
