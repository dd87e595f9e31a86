/*
 * Exposes the start and stop images as Bitmaps. Each property read builds a new Bitmap from the
 * assembly's embedded resource named SensorStick_Gui.Properties.<name>.png.
 */
using System.Drawing;

namespace SensorStick_Gui.Properties
{
    // The images embedded in the program (Properties/*.png).
    internal static class Resources
    {
        internal static Bitmap start
        {
            get { return Load("start"); }
        }

        internal static Bitmap stop
        {
            get { return Load("stop"); }
        }

        static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("SensorStick_Gui.Properties." + name + ".png"));
        }
    }
}
