using System;
using System.Windows;
using BoardUtilities;

namespace TelriVio
{
    /// <summary>
    /// provides function for setting and getting in the system clipboard
    /// </summary>
    public static class ClipboardUtilities
    {
        /// <summary>
        /// Sets the clipboard content to the serialization value of the argument passed to the function. 
        /// The encryption is optional and will be performed only if <param name="mustEncrypt"/> is <c>true</c>. 
        /// In this case the encryption will be performed using the <param name="encryptionPassword"/> as a parameter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="serializeFunc"></param>
        /// <param name="mustEncrypt"></param>
        /// <param name="encryptionPassword"></param>
        public static void CopyToClipboard<T>(T value, Func<T, string> serializeFunc, bool mustEncrypt, string encryptionPassword) where T: class
        {
            // Any failure in serializing, encrypting or writing the clipboard is swallowed and the
            // caller gets no signal. If the failure comes before SetText, the clipboard keeps its
            // previous text.
            try
            {
                string serializedInputValue = serializeFunc(value);
                // Pasting always decrypts. A value copied with mustEncrypt false, or with another
                // password, reads back only if Decrypt accepts it; otherwise paste returns null.
                string encryptedValue         = mustEncrypt ? Utils.Encrypt(serializedInputValue, encryptionPassword) : serializedInputValue;

                Clipboard.SetText(encryptedValue);
            }
            catch
            {
                // if anything goes wrong, no big deal...
            }
        }

        /// <summary>
        /// Returns the clipboard content as an instance of type T. 
        /// The deserialization will be perfomed using the function deserializeFunc passed as an argument.
        /// A decryption is also done by calling <see cref="BoardUtilities.Utils.Decrypt"/> 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="deserializeFunc"></param>
        /// <param name="encryptionPassword"></param>
        /// <returns></returns>
        public static T PasteFromClipboard<T>(Func<string, object> deserializeFunc, string encryptionPassword) where T : class
        {
            T result = GetClipboardContent<T>(deserializeFunc, encryptionPassword);

            return result;
        }

        /// <summary>
        /// Return if the clipboard content has the correct format to be converted into an instance of T. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="deserializeFunc"></param>
        /// <param name="encryptionPassword"></param>
        /// <returns></returns>
        public static bool ClipboardContentIsValid<T>(Func<string, object> deserializeFunc, string encryptionPassword) where T : class
        {
            // Performs a full read, decrypt and deserialize, then discards the result, so checking
            // and then pasting does the work twice.
            return GetClipboardContent<T>(deserializeFunc, encryptionPassword) != default(T);
        }

        /// <summary>
        /// Clears the clipboard. 
        /// This method is actually only a wrapper over <see cref="System.Windows.Clipboard.Clear"/>
        /// </summary>
        public static void ClearClipboardContent()
        {
            // Unlike the other methods, clipboard exceptions are not caught here.
            Clipboard.Clear();
        }

        /// <summary>
        /// Returns null when the clipboard cannot be read, holds no text, fails to decrypt or
        /// deserialize, or yields an object that is not a T.
        /// </summary>
        private static T GetClipboardContent<T>(Func<string, object> deserializeFunc, string encryptionPassword) where T : class
        {
            string value;

            try
            {
                value = Clipboard.GetText();
            }
            catch (Exception)
            {
                return default(T);
            }

            if (string.IsNullOrEmpty(value))
            {
                return default(T);
            }

            try
            {
                string decrypted      = Utils.Decrypt(value, encryptionPassword);
                T deserializedContent = deserializeFunc(decrypted) as T;

                return deserializedContent;
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
