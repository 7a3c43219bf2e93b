/*
 * Checks the client's non-WPF helpers with xUnit facts, each feeding fixed inputs and comparing
 * against literal expected results. PWDPolicy and PWDSafe are created through their non-public
 * constructors. Policies get their rules by writing private fields through reflection, so the
 * field names in Policy must match the class exactly.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using WPF_Smart;
using Xunit;

namespace SmartDispo.Tests
{
    /// <summary>
    /// The client's helpers that need no WPF: the password rules, the cleaning of texts, the
    /// compression and encryption of texts, the remembered logins.
    /// </summary>
    public class ClientCoreTests
    {
        /// <summary>
        /// A policy with the rules set on its fields: its setters would store each rule in the
        /// server's configuration.
        /// </summary>
        static PWDPolicy Policy(int minLength = 6, bool upperAndLower = true, bool number = false, bool special = false, bool space = false)
        {
            // Passing true lets Activator use a non-public parameterless constructor, so the test
            // needs no public way to create a policy.
            var policy = (PWDPolicy)Activator.CreateInstance(typeof(PWDPolicy), true);
            Set(policy, "_minLength", minLength);
            Set(policy, "_forceUpperAndLowerCase", upperAndLower);
            Set(policy, "_forceNumber", number);
            Set(policy, "_forceSpecial", special);
            Set(policy, "_allowSpace", space);
            return policy;
        }

        static void Set(object target, string field, object value)
        {
            // GetField gives null when no non-public instance field has exactly that name, and
            // SetValue then throws NullReferenceException. A renamed field therefore fails every
            // policy test here.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        [Fact]
        public void PasswordPolicyDefaultNeedsLengthAndBothCases()
        {
            var policy = Policy();
            // Under the default rules (length 6, both cases), "abcdeF" passes. "abcdE" has only 5
            // characters, and "abcdef" has no upper-case letter.
            Assert.True(policy.isValid("abcdeF"));
            Assert.False(policy.isValid("abcdE"));
            Assert.False(policy.isValid("abcdef"));
        }

        [Fact]
        public void PasswordPolicyTakesSpacesOnlyWhenAllowedAndNoUnknownCharacter()
        {
            // The same password is refused with a space by default and taken once spaces are
            // allowed. A tab is still refused, so allowing spaces lets in only the space
            // character.
            Assert.False(Policy().isValid("abc deF"));
            Assert.True(Policy(space: true).isValid("abc deF"));
            Assert.False(Policy(space: true).isValid("abc\tdeF"));
        }

        [Fact]
        public void PasswordPolicyDemandsNumberAndSpecialCharacter()
        {
            // With the case rule off, "abcdef1" lacks a special character and "abcdef!" lacks a
            // digit. "abcde1!" has both and 7 characters.
            var policy = Policy(upperAndLower: false, number: true, special: true);
            Assert.False(policy.isValid("abcdef1"));
            Assert.False(policy.isValid("abcdef!"));
            Assert.True(policy.isValid("abcde1!"));
        }

        [Fact]
        public void CleanStringTranslatesDescribesAndReplaces()
        {
            // In the expected results the outer spaces are trimmed, Ä becomes Ae and & becomes
            // _und_. With the arguments "" and false a plus becomes an underscore, and passing "-"
            // keeps the hyphen. Radical also lowers the case and drops the spaces around the
            // ampersand.
            Assert.Equal("Aepfel _und_ Birnen", CleanString.Clean(" Äpfel & Birnen "));
            Assert.Equal("a_b", CleanString.Clean("a+b", "", false));
            Assert.Equal("a-b", CleanString.Clean("a-b", "-"));
            Assert.Equal("a_und_b", CleanString.Radical("A & B"));
        }

        [Fact]
        public void StringCompressionRoundTrip()
        {
            // A thousand copies of one letter must shrink below the text's length, and the
            // trailing umlauts must survive the round trip unchanged.
            string text = new string('x', 1000) + "äöü";
            string compressed = StringCompression.Compress(text);
            Assert.True(compressed.Length < text.Length);
            Assert.Equal(text, StringCompression.Decompress(compressed));
        }

        [Fact]
        public void StringCipherRoundTripWithOwnSaltEachTime()
        {
            // Encrypting the same text twice with one key must give two different strings, yet
            // each must still decrypt to the text.
            string first = StringCipher.Encrypt("geheim", "Schlüssel");
            string second = StringCipher.Encrypt("geheim", "Schlüssel");
            Assert.NotEqual(first, second);
            Assert.Equal("geheim", StringCipher.Decrypt(first, "Schlüssel"));

            // A wrong key may either throw CryptographicException or return some other text.
            // Either outcome passes as long as the original text does not come back.
            string withOtherKey;
            try
            {
                withOtherKey = StringCipher.Decrypt(first, "anderer");
            }
            catch (CryptographicException)
            {
                withOtherKey = null;
            }
            Assert.NotEqual("geheim", withOtherKey);
        }

        [Fact]
        public void PWDSafeKeepsOneLoginPerServerAcrossItsXml()
        {
            var safe = (PWDSafe)Activator.CreateInstance(typeof(PWDSafe), true);
            // The two server names differ only in case and a leading space, so the second write
            // must replace the first. Its password must not appear as plain text in the XML from
            // GetData.
            safe.Write("Server:8734", "Admin", "alt");
            safe.Write(" server:8734", "Max", "neu!");
            Assert.DoesNotContain("neu!", safe.GetData());

            var read = (PWDSafe)Activator.CreateInstance(typeof(PWDSafe), true);
            read.SetData(safe.GetData());
            // After the XML round trip the login comes back lower-cased ("max" from "Max"),
            // lookups ignore the case of the server name, and an unknown server gives null.
            Assert.Equal("max", read.GetLogin("SERVER:8734"));
            Assert.Equal("neu!", read.GetPWD("server:8734"));
            Assert.Null(read.GetPWD("other"));
        }

        [Fact]
        public void OrderNumberSchemesTakeOnlyKnownPlaceholders()
        {
            var generator = OrderNumberGenerator.Instance;
            // %YY%, %MM% and %Z4% are accepted as placeholders, while %L05% and %X% are refused.
            Assert.True(generator.IsOK("A-%YY%%MM%-%Z4%"));
            Assert.False(generator.IsOK("A-%L05%"));
            Assert.False(generator.IsOK("A-%X%"));
        }

        [Fact]
        public void WorkTimesReachIntoTheNextDayUpTo36Hours()
        {
            // (25, 30) shows as 1:30:00(+1), so 25 wraps to 1 with a next-day mark. WorkTime(36)
            // keeps Time at 36, but (36, 0, 1) gives Time 0, so 36 is the upper end. The third
            // argument comes back as Second.
            Assert.Equal("1:30:00(+1)", new WorkTime(25, 30).ToString());
            Assert.Equal(36, new WorkTime(36).Time);
            Assert.Equal(0, new WorkTime(36, 0, 1).Time);
            Assert.Equal(13, new WorkTime(0, 0, 13).Second);
        }
    }
}
