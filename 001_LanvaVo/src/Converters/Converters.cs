using LanvaVo.Services;
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Security;
using System.Runtime.InteropServices;

namespace LanvaVo.Converters
{
    /// <summary>
    /// The parameter is a comma-separated list of permissions, and a leading '!' marks a permission
    /// that must be absent. The element is visible only if some positive permission is held and no
    /// negated one is. With only negated entries it always stays collapsed, and a null value or
    /// parameter also collapses it.
    /// </summary>
    public class PermissionToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility x = Visibility.Collapsed;

            var av = value as AccessControl;
            if (av != null && parameter != null)
            {
                var perm = parameter.ToString();
                bool positiveHeld = false;
                bool hasPositive = false;
                bool anyMatch = false;
                bool hasNegated = false;
                foreach (var p in perm.Split(','))
                {
                    if (p.Trim().StartsWith("!"))
                    {
                        hasNegated = true;
                        anyMatch |= av.Permissions.Contains(p.Trim().Substring(1));
                    }
                    else
                    {
                        hasPositive = true;
                        positiveHeld |= av.Permissions.Contains(p.Trim());
                    }
                }

                // For example, "Edit,!Guest" is visible for a user holding Edit and collapsed as
                // soon as the user also holds Guest.
                x = (hasNegated && anyMatch || !(hasPositive && positiveHeld)) ? Visibility.Collapsed : Visibility.Visible;
            }

            return x;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null || !(value is Enum))
            {
                return false;
            }

            // The trailing comma anchors the end of the match and a word boundary its start, so
            // "A" does not match a value named "BA", but still matches "A" among flags ("B, A,").
            string toCheck = string.Format("{0},", value);
            string param = parameter.ToString();
            bool anyMatch = false;
            bool haveCheck = false;
            bool uncheck = false;
            bool isNegation = false;
            foreach (var pars in param.Split(','))
            {
                string[] subPar = new string[] { pars.Trim() };
                if (subPar[0].StartsWith("!"))
                {
                    isNegation = true;
                    subPar[0] = subPar[0].Substring(1);
                }
                else
                {
                    haveCheck = true;
                }

                // Each entry is used as a regular expression, so regex metacharacters in the
                // parameter change the meaning of the match.
                var regA = new Regex(@"\b" + subPar[0] + ",");
                var res = regA.Match(toCheck);
                anyMatch |= res.Success;
                uncheck |= !res.Success;
            }
            // The negated branch is true only when every entry failed to match.
            return (haveCheck && anyMatch) || (isNegation && !anyMatch);

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        
    }

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        private readonly BooleanToVisibilityConverter _converter = new BooleanToVisibilityConverter();

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = _converter.Convert(value, targetType, parameter, culture) as Visibility?;
            // Anything that is not Collapsed, including a null result, maps to Collapsed.
            return result == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? result = _converter.ConvertBack(value, targetType, parameter, culture) as bool?;

            return result.HasValue ? !result.Value : (bool?)null;
        }
        #endregion
    }

    /// <summary>
    /// Copies the bytes in data into a struct of type T laid out for marshalling. data must be at
    /// least as long as T's marshalled size.
    /// </summary>
    public static class StructConversion
    {
        /// <summary>
        /// function convert byte array to type struct, T is template struct type
        /// </summary>
        /// <typeparam name="T">type of struct</typeparam>
        /// <param name="data">byte array</param>
        /// <returns></returns>
        public static T FromBytes<T>(byte[] data)
            where T : struct
        {
            {
                unsafe
                {
                    fixed (byte* pByteArray = data)
                    {
                        IntPtr ip = new IntPtr(pByteArray);
                        return (T)Marshal.PtrToStructure(ip, typeof(T));
                    }
                }
            }
        }

        /// <summary>
        /// Copies a struct into a byte array of its marshalled size, the inverse of FromBytes.
        /// </summary>
        public static byte[] ToBytes<T>(T data)
            where T : struct
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
            unsafe
            {
                fixed (byte* pByteArray = bytes)
                {
                    Marshal.StructureToPtr(data, new IntPtr(pByteArray), false);
                }
            }
            return bytes;
        }
    }

    public class EnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null || !(value is Enum))
            {
                return Visibility.Collapsed;
            }

            string toCheck = value.ToString();
            string param = parameter.ToString();
            bool anyMatch = false;
            bool haveCheck = false;
            bool negMatch = false;
            bool isNegation = false;
            foreach (var pars in param.Split(','))
            {
                if (pars.Trim().StartsWith("!"))
                {
                    isNegation = true;
                }
                else
                {
                    haveCheck = true;
                }

                // Entries are matched against the whole enum name. Negated entries keep their '!'
                // and are compared against the name with '!' added in front.
                var regA = new Regex("^" + pars.Trim() + "$");
                anyMatch |= regA.Match(toCheck).Success;
                negMatch |= regA.Match("!" + toCheck).Success;
            }
            return (haveCheck && anyMatch) || (isNegation && !negMatch) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
