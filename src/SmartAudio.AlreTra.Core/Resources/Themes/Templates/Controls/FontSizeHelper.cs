using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls
{
    /// <summary>
    /// Works out the font size at which a text block's text fits a width: the given size, made
    /// smaller while the text is wider, down to the given percentage of it.
    /// </summary>
    public class FontSizeHelper
    {
        public double _return;

        public FontSizeHelper(TextBlock textBlock, int fontSize, int minPercent, int maxWidth)
        {
            double minSize = fontSize * minPercent / 100.0;
            _return = fontSize;
            while (_return > minSize && TextWidth(textBlock, _return) > maxWidth)
                _return -= 0.5;
        }

        private static double TextWidth(TextBlock textBlock, double size)
        {
            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            return new FormattedText(textBlock.Text ?? "", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, size, Brushes.Black).Width;
        }
    }
}
