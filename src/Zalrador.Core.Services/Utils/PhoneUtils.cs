/*
 * Converts phone numbers to E.164 form using libphonenumber, reading numbers without a country
 * prefix as Italian. Both methods parse the number, check that it is valid and accept only mobile
 * or fixed-line types. They differ only in what they return for empty, unparsable or rejected
 * input: the first returns ERROR_PHONE and also reports whether the number is mobile, while the
 * second returns the input unchanged.
 */
using System;
using PhoneNumbers;

namespace Zalrador.Core.Services.Utils
{
    public class PhoneUtils
    {
        private static string ERROR_PHONE;

        // Methods
        public static string PhoneNumberE164(string phoneNumber, out bool isMobile)
        {
            string _result;
            // Stays false for empty input or when parsing throws.
            isMobile = false;
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                try
                {
                    PhoneNumberUtil _util = PhoneNumberUtil.GetInstance();
                    PhoneNumber _number = _util.Parse(phoneNumber, "IT");
                    PhoneNumberType _type = _util.GetNumberType(_number);
                    // Set from the type before the validity check, so it does not depend on
                    // whether a formatted number is returned.
                    isMobile = _type == PhoneNumberType.MOBILE;
                    // A valid number such as "06 1234 5678" formats to "+390612345678". A valid
                    // number of another type, such as FIXED_LINE_OR_MOBILE or VOIP, yields
                    // ERROR_PHONE.
                    _result = ((_util.IsValidNumber(_number) && ((_type == PhoneNumberType.MOBILE) || (_type == PhoneNumberType.FIXED_LINE))) ? _util.Format(_number, PhoneNumberFormat.E164) : ERROR_PHONE);
                }
                catch (Exception)
                {
                    _result = ERROR_PHONE;
                }
            }
            else
            {
                return ERROR_PHONE;
            }
            return _result;
        }

        public static string PhoneNumberE164Attempt(string phoneNumber)
        {
            string _result;
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                try
                {
                    PhoneNumberUtil _util = PhoneNumberUtil.GetInstance();
                    PhoneNumber _number = _util.Parse(phoneNumber, "IT");
                    PhoneNumberType _type = _util.GetNumberType(_number);
                    _result = ((_util.IsValidNumber(_number) && ((_type == PhoneNumberType.MOBILE) || (_type == PhoneNumberType.FIXED_LINE))) ? _util.Format(_number, PhoneNumberFormat.E164) : phoneNumber);
                }
                catch (Exception)
                {
                    _result = phoneNumber;
                }
            }
            else
            {
                // Null or empty input returns an empty string rather than the input itself.
                return "";
            }
            return _result;
        }
    }
}
