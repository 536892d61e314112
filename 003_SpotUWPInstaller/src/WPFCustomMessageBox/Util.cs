/*
 * Two extension helpers for the message box window. One turns a GDI icon handle into a WPF image
 * of the whole icon; the other prefixes an underscore access key unless the text already contains
 * one, so Yes becomes _Yes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WPFCustomMessageBox
{
    internal static class Util
    {
        internal static ImageSource ToImageSource(this Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        internal static string TryAddKeyboardAccellerator(this string input)
        {
            if (input.Contains("_"))
                return input;
            return "_" + input;
        }
    }
}
