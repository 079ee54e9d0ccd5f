/*
 * Exercises the key-value preference store on a fresh Forms application: typed save and read-back,
 * overwriting a key, deleting with a fallback default, clearing everything, and encrypted strings
 * that are kept as ciphertext and read back only with the password they were saved with.
 */
using System.Security.Cryptography;
using Common.Xamarin.User;
using Xamarin.Forms;
using Xunit;

namespace Common.Tests
{
    public class UserPreferencesTests
    {
        public UserPreferencesTests()
        {
            // xUnit builds a new instance of the test class for every test, so each test starts
            // from a new application with an empty property store, and the counts asserted below
            // depend on that.
            FormsFixture.NewApplication();
        }

        [Fact]
        public void SavedValuesReadBackAndDelete()
        {
            UserPreferences.SaveString("s", "text");
            UserPreferences.SaveBool("b", true);
            UserPreferences.SaveInt("i", 42);
            UserPreferences.SaveDouble("d", 1.5);
            UserPreferences.SaveFloat("f", 2.5f);
            UserPreferences.SaveString("s", "again");

            // Five keys, not six, because the second save of "s" overwrites the first entry
            // instead of adding one.
            Assert.Equal(5, UserPreferences.Count);
            Assert.Equal("again", UserPreferences.GetString("s"));
            Assert.True(UserPreferences.GetBool("b"));
            Assert.Equal(42, UserPreferences.GetInt("i"));
            Assert.Equal(1.5, UserPreferences.GetDouble("d"));
            Assert.Equal(2.5f, UserPreferences.GetFloat("f"));

            UserPreferences.DeleteKey("i");
            // Once the key is deleted, the read falls back to the supplied default of 7.
            Assert.Equal(7, UserPreferences.GetInt("i", 7));

            UserPreferences.DeleteAllKeys();
            Assert.Equal(0, UserPreferences.Count);
        }

        [Fact]
        public void EncryptedValueIsStoredEncryptedAndReadsBackWithItsPassword()
        {
            UserPreferences.SaveEncryptedString("token", "pass-1", "secret value");

            // Reads the raw stored value under the same key, without decrypting it, to show that
            // the plaintext is not what gets stored.
            Assert.DoesNotContain("secret", (string)Application.Current.Properties["token"]);
            Assert.Equal("secret value", UserPreferences.GetEncryptedKey("token", "pass-1"));
            Assert.Equal("none", UserPreferences.GetEncryptedKey("missing", "pass-1", "none"));
        }

        [Fact]
        public void EncryptedValueWithWrongPasswordThrows()
        {
            UserPreferences.SaveEncryptedString("token", "pass-1", "secret value");

            // ThrowsAny also passes for any subtype of CryptographicException that decryption
            // raises.
            Assert.ThrowsAny<CryptographicException>(() => UserPreferences.GetEncryptedKey("token", "pass-2"));
        }
    }
}
