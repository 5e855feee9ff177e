/*
 * Moves a colour toward black or toward white by a factor, keeping its alpha.
 */
using Avalonia.Media;

namespace SelmeZa.UI.Utils;

public static class ColorExtensions
{
    public static Color ChangeBrightness(this Color color, float correctionFactor)
    {
        float red = color.R;
        float green = color.G;
        float blue = color.B;

        // A factor of -0.25 scales each channel by 0.75, turning 200 into 150. A factor of +0.5
        // moves a channel halfway to 255, turning 100 into 177 after the byte cast.
        if (correctionFactor < 0) {
            correctionFactor = 1 + correctionFactor;
            red *= correctionFactor;
            green *= correctionFactor;
            blue *= correctionFactor;
        }
        else {
            red = (255 - red) * correctionFactor + red;
            green = (255 - green) * correctionFactor + green;
            blue = (255 - blue) * correctionFactor + blue;
        }

        return Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
    }
}
