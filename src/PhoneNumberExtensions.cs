/*
 * Normalises phone numbers to a plus-and-digits form and checks their validity with
 * libphonenumber, turning any failure into a soft result.
 */
using PhoneNumbers;
using System;

namespace DalleRio
{
    public static class PhoneNumberExtensions
    {
        public static string FormatPhoneNumber(this string phoneInput, string regionCode)
        {
            try
            {
                var phoneNumberUtil = PhoneNumberUtil.GetInstance();
                var existingPhoneNumber = new PhoneNumber();

                // Input that already starts with a plus and parses to a country code is kept
                // exactly as typed.
                if (phoneInput.StartsWith("+"))
                {
                    existingPhoneNumber = phoneNumberUtil.Parse(phoneInput, "");
                }

                if (existingPhoneNumber.CountryCode > 0)
                {
                    return phoneInput;
                }

                var numberToParse = phoneNumberUtil.Parse(phoneInput, regionCode);
                // Example: "030 1234567" with region DE parses to country code 49 and national
                // number 301234567, giving "+49301234567". A leading zero that the number keeps,
                // as in Italy, stays.
                return phoneNumberUtil.Format(numberToParse, PhoneNumberFormat.E164);
            }
            catch
            {
            }

            return phoneInput;
        }

        public static bool IsValidPhoneNumber(this string phoneNumber, string? regionCode = null)
        {
            var phoneNumberUtil = PhoneNumberUtil.GetInstance();

            try
            {
                // With a region given, a leading 0 is dropped before parsing only when the number
                // as written is not valid; any exception, including one from null input, gives false.
                if (phoneNumber.StartsWith("0") && !regionCode.IsNull()
                    && !phoneNumberUtil.IsValidNumber(phoneNumberUtil.Parse(phoneNumber, regionCode)))
                {
                    phoneNumber = phoneNumber.Substring(1);
                }

                PhoneNumber phoneNumberToCheck = phoneNumberUtil.Parse(phoneNumber, regionCode);
                return phoneNumberUtil.IsValidNumber(phoneNumberToCheck);
            }
            catch
            {
                return false;
            }
        }
    }
}
