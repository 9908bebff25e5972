/*
 * Tests the main window, the tank drawing, the carriage control, the test data and the
 * controller's caption in the property grid. Controls are built without being shown; the tank is
 * drawn onto a bitmap with a fixed resolution so its pixel sizes are predictable, and a carriage
 * double click is raised through reflection. The assembly attribute turns off parallel runs for
 * every test class here, so tests using the shared DriveController.IC, the configuration file and
 * the drive bus never overlap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VelocimetrADV.Drive;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelocimetrADV.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void MainFormShowsTheControllerAndTheCarriageOnTheTank()
        {
            // The form's property grid shows the controller singleton itself, and the tank panel
            // holds exactly one carriage.
            using (MainForm form = new MainForm())
            {
                Assert.Same(DriveController.IC, form.Controls.OfType<PropertyGrid>().Single().SelectedObject);
                Assert.Single(form.Controls.OfType<Panel>().Single().Controls.OfType<Wozek>());
            }
        }

        [Fact]
        public void WannaSizesFromSettingsAndDpiAndPaintsBothLabels()
        {
            Bitmap bitmap = new Bitmap(800, 700);
            // A fixed 100 dpi makes the millimetre to pixel conversion independent of the machine
            // running the test.
            bitmap.SetResolution(100, 100);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                Wanna wanna = new Wanna(graphics);
                // 3000 mm / 16 = 187 and 2000 mm / 12 = 166, each times 100 dpi / 25.4.
                Assert.Equal(736, wanna.Width_PIX);
                // Both sizes are rounded to the nearest pixel: 736.2 gives 736 and 653.5 gives
                // 654.
                Assert.Equal(654, wanna.Height_PIX);

                graphics.Clear(Color.White);
                // Painting is called directly with a null sender; Inked then looks for dark pixels
                // at the top left label and in the strip below the tank's lower right corner,
                // inside the room MainForm leaves beyond the tank.
                wanna._Paint(null, new PaintEventArgs(graphics, new Rectangle(0, 0, 800, 700)));
                Assert.True(Inked(bitmap, 5, 5));
                Assert.True(Inked(bitmap, wanna.Width_PIX - 20, wanna.Height_PIX + 20));
            }
        }

        /// <summary>
        /// Scans a 40 by 12 pixel box starting at (left, top) and returns true on the first pixel
        /// whose red component is below 128, so any dark ink on the white background counts.
        /// </summary>
        static bool Inked(Bitmap bitmap, int left, int top)
        {
            for (int x = left; x < left + 40; x++)
                for (int y = top; y < top + 12; y++)
                    if (bitmap.GetPixel(x, y).R < 128)
                        return true;
            return false;
        }

        [Fact]
        public void WozekClampsItsPlaceAndTogglesSelectionOnDoubleClick()
        {
            using (Wozek wozek = new Wozek("test"))
            {
                wozek.MaxPosX = 100;
                wozek.MaxPosY = 80;
                // Out-of-range positions are clamped: −30 becomes 0 and 500 becomes MaxPosY − 12 =
                // 68, while 40 lies inside the range and is kept.
                wozek.Left = -30;
                wozek.Top = 500;
                Assert.Equal(0, wozek.Left);
                Assert.Equal(80 - 12, wozek.Top);
                wozek.Left = 40;
                Assert.Equal(40, wozek.Left);

                // OnMouseDoubleClick is protected, so reflection calls it; each double click flips
                // SelectedByDBClick and switches BackColor between GreenYellow and grey 224, 224,
                // 224.
                MethodInfo doubleClick = typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
                doubleClick.Invoke(wozek, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
                Assert.True(wozek.SelectedByDBClick);
                Assert.Equal(Color.GreenYellow, wozek.BackColor);
                doubleClick.Invoke(wozek, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
                Assert.False(wozek.SelectedByDBClick);
                Assert.Equal(Color.FromArgb(224, 224, 224), wozek.BackColor);
            }
        }

        [Fact]
        public void FakeDataHoldsThirtyStatesOfHundredSamples()
        {
            FakeData data = new FakeData();
            // Adv11 and Adv21 return the very lists behind Adv1 and Adv2; each list holds 30
            // states, first and last coordinates are spot checked, and every state carries 100
            // samples valued 0 to 99.
            Assert.Same(data.Adv1, data.Adv11);
            Assert.Same(data.Adv2, data.Adv21);
            Assert.Equal(30, data.Adv1.Count);
            Assert.Equal(30, data.Adv2.Count);
            Assert.Equal(new[] { 0m, 0m, 23.56m }, new[] { data.Adv1[0].X, data.Adv1[0].Y, data.Adv1[0].Z });
            Assert.Equal(new[] { 35.38m, 58.87m }, new[] { data.Adv1[29].X, data.Adv1[29].Y });
            Assert.Equal(new[] { 122m, 203m, 13.56m }, new[] { data.Adv2[0].X, data.Adv2[0].Y, data.Adv2[0].Z });
            Assert.Equal(new[] { 86.62m, 144.13m }, new[] { data.Adv2[29].X, data.Adv2[29].Y });
            foreach (ADVState state in data.Adv1.Concat(data.Adv2))
                Assert.Equal(Enumerable.Range(0, 100).Select(i => (double)i), state.Samples.Select(p => p.Value));
        }

        [Fact]
        public void ControllerCaptionInPropertyGrid()
        {
            // The controller's type converter gives the caption the property grid shows for it.
            Assert.Equal("Kontroler mechanizmu", TypeDescriptor.GetConverter(DriveController.IC).ConvertToString(DriveController.IC));
        }
    }
}
