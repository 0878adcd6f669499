/*
 * Reads a text table from an encrypted, binary-serialized DataSet file and returns the entry for a
 * numeric text ID from a language column. The file is loaded on the first lookup and cached until
 * Dispose. Lookups report failure through a success flag and through marker strings: "?" plus the
 * ID when the entry is missing or empty, and "#" plus the ID when the file or column cannot be
 * read. The overloads that take a default value pass those markers through CheckTranslation, which
 * appends the default. At most one OBLogger entry is written per instance, and a separate per-text
 * log file is written only while LogErrors is on.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using MELTAZA.ELNOREN.Tools;
using System.Globalization;


namespace MELTAZA.ELNOREN.Data
{
    /// <summary>
    /// Signature of the LanguageChanged events raised by the wrappers; the args carry no data.
    /// </summary>
    public delegate void TranslationLanguageChangedEventHandler(object sender, TranslationLanguageChangedEventHandlerArgs args);
    public class Translations : IDisposable
    {
		#region Fields (3) 

        /// <summary>
        /// Static, so LogErrors set on any instance switches logging for all of them, and every
        /// constructor call turns it off again.
        /// </summary>
        private static bool logging = false;
        private string pathname;
        private DataSet translationSet;
        private string currentLanguage;

		#endregion Fields 

		#region Constructors (1) 

        /// <summary>
        /// The default Constructor
        /// </summary>
        /// <param name="pathName">The path and filename to the translations file</param>
        public Translations(string pathName)
            : this(pathName, "English")
        {
        }

        /// <summary>
        /// Once any translation problem has been sent to OBLogger this stays true, so each instance
        /// writes at most one such entry.
        /// </summary>
        bool obLogOccurred = false;

        /// <summary>
        /// The default Constructor
        /// </summary>
        /// <param name="pathName">The path and filename to the translations file</param>
        /// <param name="initialLanguage">The language which should be used</param>
        public Translations(string pathName, string initialLanguage)
        {
            // The file is only checked for existence here and is read on the first lookup, so an
            // unreadable file surfaces later as "#" results rather than as a constructor
            // exception.
            logging = false;
            Pathname = pathName;
            CurrentLanguage = initialLanguage;

            if (!File.Exists(Pathname))
            {
                throw new System.IO.FileNotFoundException("Text database '" + Pathname + "' not found", Pathname);
            } 
        }

		#endregion Constructors 

		#region Methods (7) 

		// Public Methods (3) 

        /// <summary>Opens encrypted translation file.</summary>
        /// <returns>Returns the binary XML dataset. If the file could not be opened, returns null.</returns>
        public DataSet OpenEncryptedXml()
        {
            // Each call reads and decrypts the whole file again; GetTextTranslation keeps the
            // result, but GetAvailableLanguages does not.
            if (!File.Exists(Pathname)) return null;
            FileStream fileStream = new FileStream(Pathname, FileMode.Open, FileAccess.Read);
            try
            {
                // Decryption uses DES with a fixed key and IV, and the decrypted bytes go straight
                // into BinaryFormatter.
                DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider()
                {
                    Key = Encoding.ASCII.GetBytes("PLACEHOL"),
                    IV = Encoding.ASCII.GetBytes("PLACEHOL")
                };
                CryptoStream cryptoStream = new CryptoStream(fileStream, cryptic.CreateDecryptor(), CryptoStreamMode.Read);

                BinaryFormatter binFormatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.File));
                // The binder limits which types the stream may create. A rejected type throws
                // SerializationException, which the catch below turns into a null result.
                binFormatter.Binder = new TranslationDataBinder();
                using (StreamReader text = new StreamReader(cryptoStream))
                {
                    // Deserialize reads from the reader's underlying crypto stream, not through
                    // the reader itself.
                    DataSet ds = (DataSet)binFormatter.Deserialize(text.BaseStream);
                    text.Close();
                    fileStream.Close();

                    return ds;
                }
            }
            catch (Exception exc)
            {
                // Any failure, whether in decryption, deserialization or a rejected type, is only
                // written to debug output, and the caller gets null.
                System.Diagnostics.Debug.WriteLine(exc.Message, "OBText:openEncryptedXML");
            }
            return null;
        }

        /// <summary>Retrieves single string from text database.</summary>
        /// <param name="id">The id of the entry.</param>
        /// <param name="defVal">The default value.</param>
        /// <returns>Returns string value for desired entry.</returns>
        public string GetTranslation(int id, string defVal, ref bool success)
        {
            // Uses the current language. Success comes from the raw lookup, so it stays false
            // whenever CheckTranslation returns a marker combined with the default.
            string ret = GetTranslation(id, out success);
            return CheckTranslation(ret, defVal);            
        }

        /// <summary>Retrieves single string from text database.</summary>
        /// <param name="id">The id of the entry.</param>
        /// <param name="defVal">The default value.</param>
        /// <returns>Returns string value for desired entry.</returns>
        public string GetTranslation(int id, string defVal, string language, out bool success)
        {
            // An empty language name falls back to CurrentLanguage for this call only; the stored
            // language is not changed.
            if (language.Length == 0)
                language = CurrentLanguage;

            string ret = GetTextTranslation(id, language, out success);

            return CheckTranslation(ret, defVal);
        }

        /// <summary>
        /// Examples with default "Save": "?42" gives "?42: Save" and logs the first miss, "#42"
        /// gives "#42: Save", and any found text is returned as is. Only the first character is
        /// tested for a marker.
        /// </summary>
        private string CheckTranslation(string trans, string defVal)
        {
            string ret = defVal;

            if (trans.IndexOf("?", 0, 1) == 0) // translation found not complete
            {
                // check to see if log already written due to above
                if (!obLogOccurred)
                {
                    OBLogger.WriteOBLog("Translation error", "Text ID " + trans + " ('" + defVal + "') missing from " + pathname + " for language " + currentLanguage + ".  Further errors of this type will be suppressed.", 1);
                    obLogOccurred = true;
                }

                ret = trans + ": " + defVal;
            }
            else if (trans.IndexOf("#", 0, 1) == 0) // error while reading
            {
                ret = trans + ": " + defVal;
            }
            else
            {
                ret = trans;
            }
            return ret;
        }

        /// <summary>
        /// Returns the raw markers without a default; TranslationsBindableWrapper calls this
        /// overload with an int ID.
        /// </summary>
        public string GetTranslation(long textID, out bool success)
        {
            return GetTextTranslation(textID, currentLanguage, out success);
        }

		// Private Methods (6) 

        string GetTextTranslation(long textID, string language, out bool success)
        {
            object testString = null;
            string retVal = null;
            success = false;

            // retrieve string at specific index ID
            if (translationSet == null)
            {
                translationSet = OpenEncryptedXml();
            }

            if (translationSet == null)
            {
                WriteErrorLog(textID);
                
                // check to see if log already written due to above
                if (!obLogOccurred)
                {
                    OBLogger.WriteOBLog("Translation error", "Error reading from " + pathname + " for language " + currentLanguage, 1);
                    obLogOccurred = true;
                }
                return "#" + textID;
            }
            // Filters the first table by its TextID column; no row, or more than one row with the
            // same ID, counts as missing.
            DataRow[] foundRow = translationSet.Tables[0].Select("TextID=" + textID);
            if (foundRow.Length != 1)
            {
                WriteErrorLog(textID);
                return "?" + textID;
            }
            DataRow row1 = foundRow[0];
            try
            {
                // Indexing by a column name the table lacks throws, as does casting a non-string
                // value below; both land in the catch and give "#" plus the ID.
                testString = row1[language];
                if (testString == null || testString is DBNull)
                {
                    WriteErrorLog(textID);
                    return "?" + textID;
                }

                retVal = (string)testString;
                // An empty cell counts as missing, the same as a DBNull cell.
                if (retVal.Length == 0)
                {
                    WriteErrorLog(textID);
                    return "?" + textID;
                }
            }
            catch (Exception)
            {
                WriteErrorLog(textID);
                // check to see if log already written due to above
                if (!obLogOccurred)
                {
                    // this can also happen simply because a requested language (i.e. Türkçe) is not included in all translations files.
                    OBLogger.WriteOBLog("Translation error", "Error reading from " + pathname + ".  Probably because language " + currentLanguage + " does not exist.", 1);
                    obLogOccurred = true;
                }
                return "#" + textID;
            }
            // now that we've gotten this far the string was found
            success = true;
            // Success is set to true only on this path, after the row, column and non-empty text
            // checks have all passed.
            return retVal;
        }


        /// <summary>
        /// Reads the file again rather than using the cached DataSet. It lists every column of the
        /// first table except the ID columns, compared case-insensitively, so columns TextID,
        /// English and Deutsch give { "English", "Deutsch" }.
        /// </summary>
        public string[] GetAvailableLanguages()
        {
            DataSet languages = OpenEncryptedXml();
            return languages.Tables[0].Columns
                .Cast<DataColumn>()
                .Select(currentCol => currentCol.ColumnName)
                .Where(columnName =>
                    (string.Compare("textid", columnName, StringComparison.InvariantCultureIgnoreCase) != 0) &&
                    (string.Compare("glossaryid", columnName, StringComparison.InvariantCultureIgnoreCase) != 0) &&
                    (string.Compare("glossarytextid", columnName, StringComparison.InvariantCultureIgnoreCase) != 0)
                )
                .ToArray();
        }

        /// <summary>
        /// Picks the first language column whose name begins the current culture's native name,
        /// ignoring case; a native name of "Deutsch (Deutschland)" selects "Deutsch". No match
        /// gives an empty string.
        /// </summary>
        public string GetDefaultLanguage()
        {
            string[] langs = this.GetAvailableLanguages();
            string userNativeLang = CultureInfo.CurrentCulture.NativeName;
            foreach (string l in langs)
            {
                if (userNativeLang.StartsWith(l, StringComparison.InvariantCultureIgnoreCase))
                {
                    return l;
                }
            }

            return string.Empty;
        }


        void WriteErrorLog(long textID)
        {
            // Appends one line with the time, the text file name without extension, the current
            // language and the ID to a log file under the common application data folder. Nothing
            // is written while logging is off.
            if (!logging) return;

            string fullname = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                @"EvvoDor\DataStation\MissingTranslationsLog.txt");

            StreamWriter log = new StreamWriter(fullname, true);

            log.WriteLine(DateTime.Now.ToString() + " " + Path.GetFileNameWithoutExtension(Pathname) + " " + CurrentLanguage + " " + textID);
            log.Flush();
            log.Close();
        }
        #endregion Methods 

		#region Properties (8) 

        /// <summary>
        /// Defines the complete Pathname to the Translations-File
        /// </summary>
        public string Pathname
        {
            get { return pathname; }
            set { pathname = value; }
        }

        /// <summary>
        /// Defines the active Language set for the translations
        /// </summary>
        public string CurrentLanguage
        {
            get { return currentLanguage; }
            set { currentLanguage = value; }
        }

        /// <summary>
        /// Defines the active language ISO code. 
        /// E.g. German version has the code "de". American or English Windows has the code "en"
        /// </summary>
        public string CurrentLanguageISO
        {
            get
            {
                string ret = "";

                // Known language names map to two-letter codes, and any other name reads as "en".
                switch (CurrentLanguage)
                {
                    case "Deutsch":
                        ret = "de";
                        break;
                    case "English":
                        ret = "en";
                        break;
                    case "Français":
                        ret = "fr";
                        break;
                    case "Español":
                        ret = "es";
                        break;
                    case "Italiano":
                        ret = "it";
                        break;
                    case "Svenska":
                        ret = "sv";
                        break;
                    case "Nederlands":
                        ret = "nl";
                        break;
                    case "Türkçe":
                        ret = "tr";
                        break;
                    default:
                        ret = "en";
                        break;
                };
                return ret;
            }

            set
            {
                // Matching ignores case. Both "se" and "sv" select Svenska, which reads back as
                // "sv", and unknown codes select English.
                switch (value.ToLower())
                {
                    case "de":
                        CurrentLanguage = "Deutsch";
                        break;
                    case "en":
                        CurrentLanguage = "English";
                        break;
                    case "fr":
                        CurrentLanguage = "Français";
                        break;
                    case "es":
                        CurrentLanguage = "Español";
                        break;
                    case "it":
                        CurrentLanguage = "Italiano";
                        break;
                    case "se":
                        CurrentLanguage = "Svenska";
                        break;
                    case "sv":
                        CurrentLanguage = "Svenska";
                        break;
                    case "nl":
                        CurrentLanguage = "Nederlands";
                        break;
                    case "tr":
                        CurrentLanguage = "Türkçe";
                        break;
                    default:
                        CurrentLanguage = "English";
                        break;
                };
            }
        }

        /// <summary>
        /// Activates / Deactivates Errorlog
        /// </summary>
        public bool LogErrors
        {
            get { return logging; }
            set { logging = value; }
        }

		#endregion Properties 


        #region IDisposable Members

        public void Dispose()
        {
            // After Dispose the cache is empty, so a later lookup loads the file again.
            if (translationSet != null)
            {
                translationSet.Dispose();
                translationSet = null;
            }
        }

        #endregion

        /// <summary>Restricts deserialization of the text database to framework data types.</summary>
        private sealed class TranslationDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only types from assemblies whose full names start with "mscorlib," or
                // "System.Data," are resolved, and Type.GetType throws if such a type cannot be
                // found. All others throw SerializationException.
                if (assemblyName.StartsWith("mscorlib,", StringComparison.Ordinal) ||
                    assemblyName.StartsWith("System.Data,", StringComparison.Ordinal))
                {
                    return Type.GetType(typeName + ", " + assemblyName, true);
                }
                throw new SerializationException("Type not allowed in text database: " + typeName);
            }
        }
    }
}
