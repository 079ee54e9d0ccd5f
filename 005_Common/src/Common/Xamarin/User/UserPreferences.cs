/*
 * Stores typed settings in Application.Current.Properties, which Xamarin.Forms keeps between
 * launches. Each getter returns the caller's default when the key is absent. Each saver adds or
 * overwrites the key, then starts SavePropertiesAsync without awaiting it, so the write to storage
 * finishes in the background. Values are kept as boxed objects, so reading a key as a different
 * type than it was saved with fails in the cast, and the encrypted variants pass values through
 * Cryptography with a password the caller supplies.
 */
using Common.Xamarin.Utils;
using Xamarin.Forms;

namespace Common.Xamarin.User
{
    /// <summary>
    /// Every member goes through Application.Current, so it can only be used once the Xamarin.Forms
    /// Application exists.
    /// </summary>
    public static class UserPreferences
    {
        /// <summary>
        /// The number of user preferences stored in the local memory
        /// </summary>
        public static int Count => Application.Current.Properties.Count;

        /// <summary>
        /// Gets a string preference for the provided key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="defaultValue">The value to return if no key is found</param>
        /// <returns>The value of the preference if it exists, or the default value if no value</returns>
        public static string GetString(string key, string defaultValue = "")
        {
            // Only a missing key returns the default; a key that holds null or a non-string value
            // gives null.
            if (!Application.Current.Properties.ContainsKey(key))
            {
                return defaultValue;
            }

            // This behavior is accepted and documented to return null if not preset
            // ReSharper disable once ExpressionIsAlwaysNull
            return Application.Current.Properties[key] as string;
        }

        /// <summary>
        /// Gets an encrypted preference for a given key and decrypts it using 
        /// the provided password
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="password">The decryption key</param>
        /// <param name="defaultValue">The value to return if no key is found or there is a decrypt error</param>
        /// <returns>The decrypted value of the preference if it exists, or the default value if no value</returns>
        public static string GetEncryptedKey(string key, string password, string defaultValue = "")
        {
            // The default is returned only for a missing key. The stored value goes straight to
            // Cryptography.Decrypt with no error handling here, and a non-string value reaches it
            // as null.
            if (!Application.Current.Properties.ContainsKey(key))
            {
                return defaultValue;
            }

            // This behavior is accepted and documented to return null if not preset
            // ReSharper disable once ExpressionIsAlwaysNull
            return Cryptography.Decrypt(Application.Current.Properties[key] as string, password);
        }

        /// <summary>
        /// Saves the string preference for a given key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="value">The value to save within the preference</param>
        public static void SaveString(string key, string value)
        {
            // Overwrites an existing key or adds a new one, so saving the same key twice keeps one
            // entry.
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }

            // Not awaited: the method returns before the data is written, and any failure in the
            // save is not observed by the caller.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Saves the encrypted preference for a given key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="password">The key used to encrypt the value</param>
        /// <param name="value">The value to encrypt and save within the preference</param>
        public static void SaveEncryptedString(string key, string password, string value)
        {
            // Encryption happens before storing, so only the encrypted text is kept in Properties
            // and GetEncryptedKey must be given the same password.
            var encryptedValue = Cryptography.Encrypt(value, password);

            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = encryptedValue;
            }
            else
            {
                Application.Current.Properties.Add(key, encryptedValue);
            }

            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Gets a bool preference for the provided key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="defaultValue">The value to return if no key is found</param>
        /// <returns>The value of the preference if it exists, or the default value if no value</returns>
        public static bool GetBool(string key, bool defaultValue = false)
        {
            if (!Application.Current.Properties.ContainsKey(key))
            {
                return defaultValue;
            }

            // ReSharper disable once ExpressionIsAlwaysNull
            var current = Application.Current.Properties[key];

            // A stored null falls back to the default; a value of another type, such as one saved
            // by SaveInt, throws InvalidCastException on the unboxing cast.
            return current == null ? defaultValue : (bool)current;
        }

        /// <summary>
        /// Saves the bool preference for a given key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="value">The value to save within the preference</param>
        public static void SaveBool(string key, bool value)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }

            // The value is stored as a boxed bool, so only GetBool can read it back.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Gets an int preference for the provided key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="defaultValue">The value to return if no key is found</param>
        /// <returns>The value of the preference if it exists, or the default value if no value</returns>
        public static int GetInt(string key, int defaultValue = 0)
        {
            if (!Application.Current.Properties.ContainsKey(key))
            {
                return defaultValue;
            }

            // ReSharper disable once ExpressionIsAlwaysNull
            var current = Application.Current.Properties[key];

            // Unboxing needs the exact type: a value saved with SaveDouble or SaveFloat throws
            // here instead of being converted.
            return current == null ? defaultValue : (int) current;
        }

        /// <summary>
        /// Saves the int preference for a given key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="value">The value to save within the preference</param>
        public static void SaveInt(string key, int value)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }

            // The value is stored as a boxed int; GetDouble and GetFloat cannot read it.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Gets a double preference for the provided key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="defaultValue">The value to return if no key is found</param>
        /// <returns>The value of the preference if it exists, or the default value if no value</returns>
        public static double GetDouble(string key, double defaultValue = 0)
        {
            if (!Application.Current.Properties.ContainsKey(key))
            {
                return defaultValue;
            }
            // ReSharper disable once ExpressionIsAlwaysNull
            var current = Application.Current.Properties[key];

            // There is no widening: a float saved by SaveFloat throws when unboxed as double.
            return current == null ? defaultValue : (double) current;
        }

        /// <summary>
        /// Saves the double preference for a given key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="value">The value to save within the preference</param>
        public static void SaveDouble(string key, double value)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }

            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Gets a float preference for the provided key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="defaultValue">The value to return if no key is found</param>
        /// <returns>The value of the preference if it exists, or the default value if no value</returns>
        public static float GetFloat(string key, float defaultValue = 0)
        {
            if (!Application.Current.Properties.ContainsKey(key))
            {
                return defaultValue;
            }
            // ReSharper disable once ExpressionIsAlwaysNull
            var current = Application.Current.Properties[key];

            // A value saved with SaveDouble throws here for the same reason; it is not narrowed to
            // float.
            return current == null ? defaultValue : (float)current;
        }

        /// <summary>
        /// Saves the float preference for a given key
        /// </summary>
        /// <param name="key">The identifying key for the preference</param>
        /// <param name="value">The value to save within the preference</param>
        public static void SaveFloat(string key, float value)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }

            // The value is stored as a boxed float, so it must be read back with GetFloat.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Deletes the preference key if it exists
        /// </summary>
        /// <param name="key">The identifying key to delete</param>
        public static void DeleteKey(string key)
        {
            // The save runs only when a key was actually removed; deleting a missing key does
            // nothing.
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties.Remove(key);
                Application.Current.SavePropertiesAsync();
            }
        }
            
        /// <summary>
        /// Deletes all preference keys
        /// </summary>
        public static void DeleteAllKeys()
        {
            // Removes every entry in the dictionary, whatever wrote it, and afterwards Count is 0.
            Application.Current.Properties.Clear();
            Application.Current.SavePropertiesAsync();
        }
        
        /// <summary>
        /// This is a public static field, not a constant, so any code can reassign it at runtime.
        /// </summary>
        public static string Copyright = "Copyright © 2019 by Sample Vendor. All Rights Reserved.";
    }
}
