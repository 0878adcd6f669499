/*
 * Turns ampersand access-key marks into the underscore marks that WPF menus use for display, and
 * ConvertBack hands the value back unchanged.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MELTAZA.ELNOREN.Data 
{
    public class MenuItemAmpersandConverter : IValueConverter
    {
        
        public object Convert(object value, Type targetType,     
                              object parameter, CultureInfo culture) 
        {
            string val = "";
            if (value != null)
            {
                val = value.ToString();
                // A doubled ampersand is a literal one, so it is parked before single ampersands
                // become underscores: "&File && Edit" becomes "_File & Edit". Null input yields an
                // empty string.
                val = val.Replace("&&", "#DOUBLEAMP#");
                val = val.Replace("&", "_");
                val = val.Replace("#DOUBLEAMP#", "&");
                
            }
            return val;
        }
         
        public object ConvertBack(object value, Type targetType,     
                                  object parameter, CultureInfo culture) 
        {
            return value;
        }
    
    } 
}
