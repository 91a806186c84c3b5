using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalteNex.GuiUtil {
//++
// Colors
//--
public sealed class Colors {
    /// <summary> Returns a number between 0 and 1 representing the brightness of the color.
    /// Pale colors are 1, black colors are 0. </summary>
    public static double GetBrightness(Color color) { return Math.Sqrt((color.R*color.R+color.G*color.G+color.B*color.B)/3.0)/255.0; }
    /// <summary> Returns a string denoting the HTML equivalent of the color. </summary>
    public static string GetHtmlColor(Color color) { return string.Format("#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B); }
    /// <summary> Returns either black or white, depending on what type of foreground color is
    /// appropriate for this type of background color. </summary>
    public static Color GetForegroundFromBackground(Color c) {
        // Sum of the components above 255 picks black, so (100,100,60) with sum 260 gets black
        // text.
        return (c.R+c.G+c.B>255) ? Color.Black : Color.White;
        }
    /// <summary> Returns a combination of the two colors provided. The proportions of the combination are dictated by the last
    /// two parameters, which are interpreted as weights of the squared components.
    /// Example: CombineColors(c1,c2,1,3) returns a color whose R value is equal to the square root of [(1/4) times c1's
    /// R value squared plus (3/4) times c2's R value squared] with a similar relationship for the other two componenets. </summary>
    public static Color CombineColors(Color a, Color b, double aWeight, double bWeight) {
        // The weights must not sum to zero.
        double sum = aWeight+bWeight;
        // Each value holds the sum of two squared components; the lines below recover each single
        // square from them.
        double aR2 = a.R*a.R + a.B*a.B;
        double aB2 = a.B*a.B + a.G*a.G;
        double aG2 = a.G*a.G + a.R*a.R;
        double bR2 = b.R*b.R + b.B*b.B;
        double bB2 = b.B*b.B + b.G*b.G;
        double bG2 = b.G*b.G + b.R*b.R;
        double cR2 = (aR2 * aWeight + bR2 * bWeight) / sum;
        double cB2 = (aB2 * aWeight + bB2 * bWeight) / sum;
        double cG2 = (aG2 * aWeight + bG2 * bWeight) / sum;
        // (cR2 + cG2 - cB2) / 2 cancels blue and green and leaves the weighted red square; green
        // and blue follow the same way.
        double cR = Math.Sqrt((cR2 + cG2 - cB2)/2);
        double cG = Math.Sqrt((cB2 + cG2 - cR2)/2);
        double cB = Math.Sqrt((cR2 + cB2 - cG2)/2);
        // Truncated, not rounded.
        int cr = (int)cR;
        int cg = (int)cG;
        int cb = (int)cB;
        cr = (cr < 0) ? 0 : (cr > 255)?255:cr;
        cg = (cg < 0) ? 0 : (cg > 255)?255:cg;
        cb = (cb < 0) ? 0 : (cb > 255)?255:cb;
        return Color.FromArgb(cr,cg,cb);
        }
    /// <summary> Returns a combination of the two colors provided. The proportions of the combination are dictated by the last
    /// two parameters, which are interpreted as linear weights.
    /// Example: CombineColorsLinear(c1,c2,1,3) returns a color whose R value is equal to 1/4 of c1's R value plus 3/4 of c2's R value,
    /// with a similar relationship for the other two componenets. </summary>
    public static Color CombineColorsLinear(Color a, Color b, int aWeight, int bWeight) {
        // Integer division truncates, and weights summing to zero throw DivideByZeroException. For
        // example, R 100 and 200 with weights 1 and 3 give (100 + 600) / 4 = 175.
        int sum = aWeight+bWeight;
        int R = (a.R*aWeight + b.R*bWeight)/sum;
        int G = (a.G*aWeight + b.G*bWeight)/sum;
        int B = (a.B*aWeight + b.B*bWeight)/sum;
        return Color.FromArgb(R,G,B);
        }

    /// <summary> Returns the value of the specified color (where value ranges from 0-1, black to as-bright-as-can-be). </summary>
    public static float GetColorValue(Color c) {
        float r = c.R/255.0f;
        float g = c.G/255.0f;
        float b = c.B/255.0f;
        float h,s,v;
        RGBtoHSV(r,g,b,out h, out s, out v);
        // h is negative only for black; s is zero for grey, where the mean equals v anyway.
        if (h<0 || s<=0)
            return (r + g + b)/3.0f;
        return v;
        }
    /// <summary> Returns the saturation of the color from 0-1, where 0 is completely unsaturated (i.e. grey or white)
    /// and 1 is completely saturated; returns -1 for black </summary>
    public static float GetColorSaturation(Color c) {
        float r = c.R/255.0f;
        float g = c.G/255.0f;
        float b = c.B/255.0f;
        float h,s,v;
        RGBtoHSV(r,g,b,out h, out s, out v);
        // A hue of -1 marks black, which has no hue.
        if (h>=0)
            return s;
        return -1.0f;
        }
    /// <summary> Takes a color and sets its brightness-value, between 0-1.
    /// Black = 0, completely bright = 1 </summary>
    public static Color SetColorValue(Color c, float val) {
        float r = c.R/255.0f;
        float g = c.G/255.0f;
        float b = c.B/255.0f;
        float h,s,v;
        RGBtoHSV(r,g,b,out h, out s, out v);
        // Black and grey have an undefined hue; with zero saturation the new value sets all three
        // components alike.
        if (h<0 || s<=0)
            h = 0;
        // else
        v = val;
        HSVtoRGB(out r,out g,out b, h,s,v);
        // Truncated to 0..255 with alpha 255, so any transparency of the input is lost.
        return Color.FromArgb((int)(r*255.0), (int)(g*255.0), (int)(b*255.0));
        }
    /// <summary> Takes a color and sets its saturation-value.
    /// completely unsaturated = 0, completely saturated = 1 </summary>
    public static Color SetColorSaturation(Color c, float val) {
        float r = c.R/255.0f;
        float g = c.G/255.0f;
        float b = c.B/255.0f;
        float h,s,v;
        RGBtoHSV(r,g,b,out h, out s, out v);
        if (h<0 || s<=0)
            return c;
        // else
        s = ((val<0)?0:((val>1)?1:val));
        HSVtoRGB(out r,out g,out b, h,s,v);
        if (r>255.0f) r=255.0f;
        if (g>255.0f) g=255.0f;
        if (b>255.0f) b=255.0f;
        if (r<0.0f) r=0.0f;
        if (g<0.0f) g=0.0f;
        if (b<0.0f) b=0.0f;
        return Color.FromArgb((int)(r*255.0), (int)(g*255.0), (int)(b*255.0));
        }
    /// <summary> Takes HSV (Hue-Saturation-Value) inputs and creates a color.  <br/>
    ///     hue is a value from 0-359 <br/>
    ///     saturation is a value from 0-1 (usually just 1)     <br/>
    ///     brightness is how bright the color is from 0-1, where black = 0 and as-bright-as-can-be = 1 </summary>
    public static Color FromHSV(float h, float s, float v) {
        float r,g,b;
        HSVtoRGB(out r,out g,out b, h,s,v);
        // Components are truncated, not rounded, and the result is always opaque.
        return Color.FromArgb((int)(r*255.0),(int)(g*255.0),(int)(b*255.0));
        }
    private static void RGBtoHSV(float r, float g, float b, out float h, out float s, out float v) {
        // We assume r,g,b are from 0-1 rather than 0-255
        float min,max;
        // minimum = min component, maximum = max component
        if (r<=g && r<=b)
            min = r;
        else if (g<=r && g<=b)
            min = g;
        else
            min = b;
        if (r>=g && r>=b)
            max = r;
        else if (g>=r && g>=b)
            max = g;
        else
            max = b;
        v = max;
        float delta = max-min;
        if (max != 0)
            s = delta/max;			// if max is 0, then r,g,b must equal 0
        else {
            // r = b = g = 0; s = 0, h = UNDEFINED
            s = 0;
            // -1 marks black, which has no hue; callers test h < 0 for it.
            h = -1;
            return;
            }
        if (r == max)
            h = (g-b)/delta;		// between yellow & magenta
        else if (g == max)
            h = 2 + (b-r)/delta;	// between cyan & yellow
        else
            h = 4 + (r-g)/delta;	// between magenta & cyan
        // The sector 0..6 is scaled to degrees. For example, (1, 0.5, 0) gives (0.5 - 0) / 1 =
        // 0.5, which is 30 degrees.
        h = h*60;					// degrees
        // A red maximum with blue above green gives a negative sector, such as -30 degrees, which
        // becomes 330.
        if (h<0)
            h = h+360;
        }
    private static void HSVtoRGB(out float r, out float g, out float b, float h, float s, float v) {
        // With no saturation the hue is ignored and all three components equal v.
        if( s == 0 ) {
            // achromatic (grey)
            r = g = b = v;
            return;
            }
        h /= 60;			// hue = [0,360] -> [0,6]
        // Sector from 0 to 5; h = 90 gives 1.5, so i = 1 and f = 0.5.
        int i = (int)Math.Floor(h);		// integer part of hue (0...5)
        float f = h - i;			// fractional part
        float p = v * ( 1f-s );
        float q = v * ( 1 - s * f );
        float t = v * ( 1 - s * ( 1 - f ) );
        switch (i) {
            case 0: r=v; g=t; b=p; break;
            case 1: r=q; g=v; b=p; break;
            case 2: r=p; g=v; b=t; break;
            case 3: r=p; g=q; b=v; break;
            case 4: r=t; g=p; b=v; break;
            // Sector 5, between magenta and red.
            default: r=v; g=p; b=q; break;
            }
        }
    }  // Colors
}  // DalteNex.GuiUtil
