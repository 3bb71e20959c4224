/*
 * Static checks for nine-digit bank routing numbers and ten-digit phone numbers.
 */
using System.Linq;

namespace ObsaLia.Utility
{
    internal class Validation
    {
        public static bool ValidateRoutingNumber(string? routingNumber)
        {
            if (string.IsNullOrWhiteSpace(routingNumber) ||
                routingNumber.Length != 9 ||
                routingNumber.Any(c => !char.IsDigit(c)))
            {
                return false;
            }

            int[] digits = routingNumber.Select(c => int.Parse(c.ToString())).ToArray();

            int sum = 0;
            // Digits are weighted 3, 7, 1 in repeating groups of three. For example, 011000015
            // gives 8 + 0 + 12 = 20, which passes because the sum is nonzero and divisible by 10,
            // while all zeros fails.
            for (int i = 0; i < routingNumber.Length; i += 3)
            {
                sum += (3 * digits[i]) + (7 * digits[i + 1]) + digits[i + 2];
            }

            return sum != 0 && sum % 10 == 0;
        }
        public static bool ValidatePhoneNumber(string? phoneNumber, bool allowNull)
        {
            // With allowNull, null or empty passes; otherwise exactly ten digit characters are
            // required, so null fails.
            if (allowNull && string.IsNullOrEmpty(phoneNumber))
            {
                return true;
            }
            if (phoneNumber?.Length == 10 && phoneNumber.All(c => char.IsDigit(c)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
