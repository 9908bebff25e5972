/*
 * A small square panel that stands for a movable carriage: it draws a probe symbol at its centre,
 * switches its background between grey and yellow-green on each double click, and keeps Left and
 * Top within limits set by MaxPosX and MaxPosY. Only the constructor that takes a name sets the
 * size, pens and event handlers. The clamping Left and Top hide the Control members, so they apply
 * only when called through a Wozek reference, not through Control or Panel.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace VelocimetrADV
{
    public class Wozek : Panel 
    {
        bool selectedByDBClick = false;
        Point probePosition;
        Rectangle probeRectangle;
        Rectangle selectRectangle;
        Pen blackPen;
        Pen redPen;

        SondaADV sonda = new SondaADV();
        int maxPosX = 45;
        int maxPosY = 50;

        public Wozek(String name)
            :this()
        {
            this.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.Location = new System.Drawing.Point(154, 48);
            this.Name = name;
            this.Size = new System.Drawing.Size(24, 24);
            this.TabIndex = 0;
            this.TabStop = false;
           
            // The centre of the 24 × 24 panel, (12, 12); the probe symbol is drawn around this
            // point.
            probePosition = new Point(Size.Width/2,Size.Height/2);
            probeRectangle = new Rectangle(probePosition.X - 2, 0, 2, Size.Height/2);
            blackPen = new Pen(Color.Black, 1);
            redPen = new Pen(Color.Red, 3);
            selectRectangle = new Rectangle(2, 2, Size.Width-2, Size.Height-2);
            this.Paint += new PaintEventHandler(_Paint);
            this.MouseDoubleClick += new MouseEventHandler(_MouseDoubleClick);
        }

        public Wozek()
        {
        }

        public SondaADV Sonda
        {
            get { return sonda; }
            set { sonda = value; }
        }


        void _Paint(object sender, PaintEventArgs e)
        {
            // A 4 × 8 box centred on the probe point, at (10, 8) for the point (12, 12).
            probeRectangle = new Rectangle(probePosition.X - 2, probePosition.Y - 4, 4, 8);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.DrawRectangle(blackPen, probeRectangle);
            // Three lines fan down 5 pixels from the centre, ending right, left and straight
            // below, for example at (16, 17), (8, 17) and (12, 17).
            e.Graphics.DrawLine(blackPen, probePosition, new Point(probePosition.X + 4, probePosition.Y + 5));
            e.Graphics.DrawLine(blackPen, probePosition, new Point(probePosition.X - 4, probePosition.Y + 5));
            e.Graphics.DrawLine(blackPen, probePosition, new Point(probePosition.X, probePosition.Y + 5));
        }

        void _MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The flag decides the next colour; setting SelectedByDBClick directly changes the
            // flag without recolouring or repainting.
            selectedByDBClick = !selectedByDBClick;
            if (selectedByDBClick)
            {
                this.BackColor = System.Drawing.Color.GreenYellow;
            }
            else
            {
                this.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            }
            this.Invalidate();
        }

        new public int Left
        {
            get { return base.Left; }
            set
            {
                // A negative value is first raised to 0. The upper bound is maxPosX minus half the
                // width: with 45 and a width of 24, Left is held at most at 33, so 40 becomes 33.
                if(value<0)
                {
                    value=0;
                }
                if (value < -this.Width/2)
                {
                    base.Left = 0;
                }
                
                else if (value > maxPosX - this.Width/2)
                {
                    base.Left = maxPosX-this.Width/2;
                }
                else
                    base.Left = value; 
            }
        }

        new public int Top
        {
            get { return base.Top; }
            set
            {
                // Same rule as Left but with maxPosY: with 50 and a height of 24, Top is held at
                // most at 38.
                if (value < 0)
                {
                    value = 0;
                }
                if (value < -this.Height/2)
                {
                    base.Top = 0;
                }
                
                else if (value > maxPosY - this.Height/2)
                {
                    base.Top = maxPosY - this.Height/2;
                }
                
                else 
                base.Top = value;
            }
        }

        public int MaxPosX
        {
            get { return maxPosX; }
            // A new limit is not applied to the current position; it takes effect on the next
            // assignment to Left.
            set { maxPosX = value; }
        }

        public int MaxPosY
        {
            get { return maxPosY; }
            set { maxPosY = value; }
        }

        public bool SelectedByDBClick
        {
            get { return selectedByDBClick; }
            set { selectedByDBClick = value; }
        }

        protected override void Dispose(bool disposing)
        {
            // The pens exist only when the panel was made with a name.
            if (disposing && blackPen != null)
            {
                blackPen.Dispose();
                redPen.Dispose();
            }
            base.Dispose(disposing);
        }
        
    }
}
