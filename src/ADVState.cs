using System;
using System.Collections.Generic;

namespace VelocimetrADV
{
    /// <summary>
    /// One measuring point of the ADV probe: where the carriage stood (x and y in mm, then the third
    /// value as given) and the samples taken there.
    /// </summary>
    public class ADVState
    {
        public decimal X
        {
            get { return x; }
        }

        public decimal Y
        {
            get { return y; }
        }

        public decimal Z
        {
            get { return z; }
        }

        public List<probe> Samples
        {
            get { return samples; }
        }

        private decimal x;
        private decimal y;
        private decimal z;
        private List<probe> samples = new List<probe>();

        public ADVState(decimal x, decimal y, decimal z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
