/*
 * Builds a TextBlock with the given text, font family name and margin, aligned to the top centre
 * of its container; the windows use it for headings, field labels and popup text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GarmeRo.Utils
{
    class TextBlockUtil
    {
        #region Create_TextBlock_Center_Top
        public static TextBlock Create_TextBlock_Center_Top(string text, string font, Thickness margin)
        {
            TextBlock txtblk = new TextBlock();
            txtblk.Text = text;
            txtblk.FontFamily = new FontFamily(font);
            txtblk.HorizontalAlignment = HorizontalAlignment.Center;
            txtblk.VerticalAlignment = VerticalAlignment.Top;
            txtblk.Margin = margin;
            return txtblk;
        }
        #endregion
    }
}
