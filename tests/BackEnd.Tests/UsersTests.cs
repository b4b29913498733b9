using DataLayer;
using Xunit;

namespace BackEnd.Tests
{
    public class UsersTests
    {
        [Theory]
        [InlineData("abc123", true)]    // six long with a digit
        [InlineData("ab1", false)]      // too short
        [InlineData("abcdefg", false)]  // no digit
        public void CheckPassword_RequiresSixCharactersAndADigit(string password, bool ok)
        {
            string status = Users.checkPassword(password, "john.smith");
            if (ok)
                Assert.Equal("OK!", status);
            else
                Assert.Equal("Password must meet the following requirements:\n- Password is at least six (6) characters long;\n"
                    + "- Password must contain at least one digit (0-9);\n\n\n Please change your password!", status);
        }

        [Theory]
        [InlineData("x1zBbB", true)]   // three alike at the very end, any case
        [InlineData("aab1ab", false)]  // only two alike
        public void HasConsecutiveCharacters_FindsThreeInARow(string password, bool expected)
        {
            Assert.Equal(expected, Users.hasConsecutiveCharacters(password));
        }

        [Theory]
        [InlineData("xSMITH12", "john.smith", true)]         // a dot-separated part
        [InlineData("mail99", "jo.doe@mail", true)]          // the part after @
        [InlineData("johnsmith1", "johnsmith", false)]       // no dot: not checked
        public void DoesContainUserName_ChecksNameParts(string password, string userName, bool expected)
        {
            Assert.Equal(expected, Users.doesContainUserName(password, userName));
        }
    }
}
