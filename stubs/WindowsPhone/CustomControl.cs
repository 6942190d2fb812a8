// Stand-in of the CustomControl library (text box, switch, image button, slider with a cache mark): plain controls holding values.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CustomControl
{
    public class CustomTextBox : TextBox { }

    public class ToggleSwitch : ToggleButton
    {
        public object Header { get; set; }
    }

    public class ImageButton : Button
    {
        public ImageSource ImageSource { get; set; }
        public ImageSource PressedImageSource { get; set; }
    }

    public class CustomSlider : Slider
    {
        /// <summary>How far the media has been downloaded, in slider units.</summary>
        public double CacheValue { get; set; }
    }
}
