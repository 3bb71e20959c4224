/*
 * Checks the validation helpers on fixed inputs: routing numbers must be nine digits that pass a
 * checksum, and phone numbers exactly ten digits, with empty allowed only when allowEmpty is set.
 */
using ObsaLia.Utility;

namespace ObsaLia.Tests;

// The rules the profile editors rest on: bank routing numbers and phone numbers.
public class ValidationTests
{
    /// <summary>
    /// Changing only the last digit from 5 to 6 breaks the checksum.
    /// </summary>
    [Theory]
    [InlineData("011000015", true)]
    [InlineData("011000016", false)]
    [InlineData("000000000", false)]
    [InlineData("01100001", false)]
    [InlineData("01100001a", false)]
    public void RoutingNumberChecksum(string number, bool valid)
        => Assert.Equal(valid, Validation.ValidateRoutingNumber(number));

    [Theory]
    [InlineData("5551234567", false, true)]
    [InlineData("555-123-4567", false, false)]
    [InlineData("", true, true)]
    [InlineData("", false, false)]
    public void PhoneNumberIsTenDigits(string number, bool allowEmpty, bool valid)
        => Assert.Equal(valid, Validation.ValidatePhoneNumber(number, allowEmpty));
}
