/*
 * Turns an OPUserInfo into a display name by picking the first non-empty of UserName, NickName,
 * PhoneNum and WXNickName, or an empty string when all are empty or the value is null.
 */
using accelerlib.NetService;
using accelerlib.NetService.Model;
using System;
using System.Windows;
using System.Windows.Data;

namespace welrario.UI.Converter
{
    public class UserNickNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            // A non-null value of any other type makes this null, and the next line throws, so
            // bind only OPUserInfo or null.
            OPUserInfo opUserInfo = value as OPUserInfo;
            if(!string.IsNullOrEmpty(opUserInfo.UserName))
            {
                return opUserInfo.UserName;
            }
            else if(!string.IsNullOrEmpty(opUserInfo.NickName))
            {
                return opUserInfo.NickName;
            }
            else if(!string.IsNullOrEmpty(opUserInfo.PhoneNum))
            {
                return opUserInfo.PhoneNum;
            }
            else if(!string.IsNullOrEmpty(opUserInfo.WXNickName))
            {
                return opUserInfo.WXNickName;
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the string unchanged, and no OPUserInfo is rebuilt.
            return value;
        }
    }
}
