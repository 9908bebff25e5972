/*
 * Turns a work area given in millimetres in the application settings into a scaled size in pixels,
 * and paints the two corner coordinate labels. Pixel sizes use the DPI of the Graphics held by the
 * object, while painting draws on the Graphics of the paint event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelocimetrADV
{
    public class Wanna
    {
        const double MM_PER_INCH = 25.4f;   //mm
        public const int skalerX = 16;
        public const int skalerY = 12;
        Graphics graphics;
       
        /// <summary>
        /// Read once when the object is created; a later change to the settings is not seen by this
        /// instance.
        /// </summary>
        int width = Properties.Settings.Default.XdimMM;   //mm
        int height = Properties.Settings.Default.YdimMM;  //mm

        String widthText = Properties.Settings.Default.XdimMM.ToString();
        String heightText = Properties.Settings.Default.YdimMM.ToString();

        
        public Wanna(Graphics graphics)
        {
            this.graphics = graphics;
        }

        public Graphics Graphics
        {
            get { return graphics; }
            set { graphics = value; }
        }

        public int Width_MM
        {
            get
            {
                return width;
            }
        }

        public int Width_PIX
        {
            get
            {
                // width / skalerX is integer division, so 810 mm gives 50; at 96 DPI that is 96 /
                // 25.4 × 50 ≈ 189 pixels.
                return Convert.ToInt32(((graphics.DpiX / MM_PER_INCH) * (width / skalerX)));
            }
        }

        public int Height_MM
        {
            get
            {
                return height;
            }
        }

        public int Height_PIX
        {
            get
            {
                return Convert.ToInt32((((graphics.DpiY / MM_PER_INCH) * (height / skalerY))));
            }
        }

        public void _Paint(object sender, PaintEventArgs e)
        {
            // Font and brush are created on every paint and disposed at its end.
            Font dimFont = new Font("Arial", 8);
            Point origin = new Point(5, 5);
            SolidBrush brush = new SolidBrush(Color.Black);
            e.Graphics.DrawString("(X=0,Y=0)mm", dimFont, brush, origin);
            // The far corner label is placed 20 pixels left of the scaled width and 20 pixels
            // below the scaled height.
            Point rightBottom = new Point(Width_PIX-20, Height_PIX+20);
            e.Graphics.DrawString("(X=" + widthText + ",Y=" + heightText + ")mm", dimFont, brush, rightBottom);
            dimFont.Dispose();
            brush.Dispose();
        }
    }
}
