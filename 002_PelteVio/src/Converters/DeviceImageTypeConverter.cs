using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using PelteVio.Models;

namespace PelteVio.Converters
{
    /// <summary>
    /// Gives a device tile with no icon its colour: one for each device type while online, grey
    /// while offline.
    /// </summary>
    public class DeviceImageTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not KeyValuePair<DeviceTypes, (bool IsOnline, string IconPath)> imageType || !imageType.Value.IsOnline)
            {
                return Brushes.Gray;
            }

            return imageType.Key == DeviceTypes.PandorasBoxServer4RU ? Brushes.SteelBlue : Brushes.SeaGreen;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
