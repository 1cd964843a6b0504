/*
 * Holds four-digit status codes as string constants, grouped by their leading digits, and a
 * reflection helper that gathers every constant of a requested type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PribeTo.LPFR.Api.Exceptions
{
    public static class MsgCodes
    {
        public const string PinOk = "0100";
        
        public const string PinNotOk = "2100";
        public const string CardLocked = "2110";

        public const string SeLocked = "2210";
        public const string SeCommunicationFailed = "2220";
        public const string SeProtocolMismatch = "2230";
        
        public const string InvalidTaxLabels = "2310";

        public const string NotConfigured = "2400";


        //MSG codes
        public const string FieldRequired2800 = "2800";
        public const string FieldTooLong2801 = "2801";
        public const string FieldTooShort2802 = "2802";
        public const string InvalidFieldLength2803 = "2803";
        public const string FieldOutOfRange2804 = "2804";
        public const string InvalidFieldValue2805 = "2805";
        public const string InvalidDataFormat2806 = "2806";
        public const string ListNoElements2807 = "2807";
        public const string ListTooManyElements2808 = "2808";

        /// <summary>
        /// Returns the values of public static const fields whose type is exactly T; IsLiteral with
        /// !IsInitOnly leaves out static readonly fields. For T = string this yields every code
        /// here, in reflection order, which is not guaranteed to match declaration order; any other
        /// T gives an empty list.
        /// </summary>
        public static List<T> GetAllPublicConstantValues<T>()
        {
            return typeof(MsgCodes)
                .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.FieldType == typeof(T))
                .Select(x => (T) x.GetRawConstantValue())
                .ToList();
        }
    }
}
