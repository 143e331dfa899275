/*
 * Converts a bound value to a Visibility for WPF bindings, so the target shows only while the text
 * is missing or blank; converting back always gives an empty string.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Elrivio.wpf.Play.Css
{
    public class TextToVisibility : IValueConverter
    {
         public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
         {
             Visibility result = Visibility.Visible;
             if (value != null)
             {
                 string text = value.ToString();
                 // Trim makes whitespace-only text count as blank, so "  " stays Visible while "a"
                 // collapses.
                 if (!string.IsNullOrEmpty(text.Trim()) && text.Length > 0)
                 {
                     result = Visibility.Collapsed;
                 }
             }
             return result;
         }

         public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
         {
             return string.Empty;
         }
        
    }
}
