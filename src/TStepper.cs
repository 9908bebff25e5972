/*
 * Holds stepper motor constants and turns one motor step into a travel distance in millimetres.
 */
using System;

namespace VelocimetrADV
{
    public class TStepper
    {
        const int stepCount = 3200;
        const double stepAngle = 1.8;
            
        public int StepCount
        {
            get
            {
                return stepCount;
            }
        }

        public double StepDistance
        {
            get
            {
                return stepDistance;
            }
            set
            {
                stepDistance = value; //[mm]
            }
        }

        public double StepAngle
        {
            get
            {
                return stepAngle; 
            }
        }
        
        /// <summary>
        /// Arc length per step for a radius of 10 mm: 2π / 3200 × 10 ≈ 0.0196 mm, the same value as
        /// stepDistance4500X.
        /// </summary>
        private double stepDistance = Math.PI * 2 / stepCount * 20 / 2; //[mm]

        public TStepper()
        {
        }
        
        public static double stepDistance4500X = Math.PI * 2 / stepCount * 20 / 2; //[mm]
        /// <summary>
        /// Same formula with a diameter of 46.95 mm: π × 46.95 / 3200 ≈ 0.0461 mm per step.
        /// </summary>
        public static double stepDistance500YZ = Math.PI * 2 / stepCount * 46.95 / 2; //[mm]
        
    }
}
