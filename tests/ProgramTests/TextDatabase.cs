using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Xunit;

// OBLogger is static: the tests that log through it must not run in parallel
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProgramTests
{
    /// <summary>
    /// Writes small text databases in the form Translations.OpenEncryptedXml reads.
    /// </summary>
    internal static class TextDatabase
    {
        /// <summary>Writes rows of { TextID, English, Deutsch } to a new temp file and returns its path.</summary>
        public static string Write(params object[][] rows)
        {
            // Each language is a column after TextID; the languages are listed in column order,
            // English then Deutsch.
            DataSet set = new DataSet("Translations");
            DataTable table = set.Tables.Add("Texts");
            table.Columns.Add("TextID", typeof(int));
            table.Columns.Add("English", typeof(string));
            table.Columns.Add("Deutsch", typeof(string));
            foreach (object[] row in rows)
            {
                // Every row must give an int ID, then the English and the Deutsch text, in column
                // order.
                table.Rows.Add(row);
            }

            string path = TempPath(".dat");
            // DES takes an 8-byte key and IV; the file decrypts only with the same pair.
            DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider()
            {
                Key = Encoding.ASCII.GetBytes("PLACEHOL"),
                IV = Encoding.ASCII.GetBytes("PLACEHOL")
            };
            // Disposing the CryptoStream first writes the final padded block; without it the file
            // would be cut short.
            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            using (CryptoStream cryptoStream = new CryptoStream(fileStream, cryptic.CreateEncryptor(), CryptoStreamMode.Write))
            {
                new BinaryFormatter().Serialize(cryptoStream, set);
            }
            return path;
        }

        public static string TempPath(string extension)
        {
            // A fresh GUID name gives a path that does not exist yet, which the missing-file tests
            // rely on.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }
    }
}
