/*
 * Builds sample data: the constructor fills two lists with thirty ADVState objects each, and gives
 * every object 100 probe readings valued 0 to 99, each stamped with the clock time when it is
 * made. A probe pairs one double reading with its time. Adv1 and Adv11 return the same backing
 * list, as do Adv2 and Adv21, so assigning through one name changes what the other returns.
 */
using System;
using System.Collections.Generic;

namespace VelocimetrADV
{
    public class probe
    {
        public double Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public DateTime ProbeTime
        {
            get { return probeTime; }
            set { probeTime = value; }
        }
        private double value = 0.1;
        private DateTime probeTime = DateTime.Now;

        public probe(double value, DateTime time)
        {
            this.value = value;
            this.probeTime = time;
        }
    }

  public  class FakeData
    {
        public List<ADVState> Adv11
        {
            get { return adv1; }
            set { adv1 = value; }
        }
        public List<ADVState> Adv21
        {
            get { return adv2; }
            set { adv2 = value; }
        }

        private List<ADVState> adv1;
        private List<ADVState> adv2;

        public FakeData()
        {
            adv1 = new List<ADVState>();
            adv2 = new List<ADVState>();

            for (int i = 0; i < 30; i++)
            {
                // Positions grow with i, from (0, 0) at i = 0 to (35.38, 58.87) at i = 29, with
                // the third value fixed at 23.56.
                ADVState tmp = new ADVState(Convert.ToDecimal(i*1.22), Convert.ToDecimal(i*2.03), Convert.ToDecimal(23.56));
              
                // Second list counts down from 100 - i, from (122, 203) to (86.62, 144.13).
                ADVState tmp2 = new ADVState(Convert.ToDecimal((100 - i) * 1.22), Convert.ToDecimal((100 - i) * 2.03), Convert.ToDecimal(13.56));
                
                for(int j =0;j<100;j++)
                {
                    // DateTime.Now is read for each reading, so stamps within one object can match
                    // or differ by a few ticks.
                    tmp.Samples.Add(new probe(j, DateTime.Now));
                    tmp2.Samples.Add(new probe(j, DateTime.Now));
                }
               
                adv1.Add(tmp);
                adv2.Add(tmp2);
            }
        }

        public List<ADVState> Adv1
        {
            get { return adv1; }
            set { adv1 = value; }
        }

         public List<ADVState> Adv2
        {
            get { return adv2; }
            set { adv2 = value; }
        }
    
    }
}
