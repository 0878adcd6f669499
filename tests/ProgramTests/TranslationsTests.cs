/*
 * Tests Translations against temp databases and the shipped ISSupport.dat. A hit sets found. A
 * missing or empty text gives "?id: default", while an unknown language or an unreadable file
 * gives "#id: default". Language names map to and from ISO codes and follow the thread culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using MELTAZA.ELNOREN.Data;
using Xunit;

namespace ProgramTests
{
    public class TranslationsTests
    {
        [Fact]
        public void GetTranslation_FindsTextsAndMarksMissesWithTheDefault()
        {
            string path = TextDatabase.Write(new object[] { 1, "One", "Eins" }, new object[] { 2, "", "Zwei" });
            Translations translations = new Translations(path);
            bool found = false;

            // The ref overload reads the current language, which is English here; the out overload
            // takes the language as an argument.
            Assert.Equal("One", translations.GetTranslation(1, "default", ref found));
            Assert.True(found);
            Assert.Equal("Eins", translations.GetTranslation(1, "default", "Deutsch", out found));
            Assert.True(found);

            Assert.Equal("?9: default", translations.GetTranslation(9, "default", ref found));
            Assert.False(found);
            // Id 2 has an empty English text, which counts as a miss just like an absent id.
            Assert.Equal("?2: default", translations.GetTranslation(2, "default", ref found));
            Assert.False(found);
            // A language with no column gives "#" rather than "?", the same mark that an
            // unreadable file gives.
            Assert.Equal("#1: default", translations.GetTranslation(1, "default", "Türkçe", out found));
            Assert.False(found);
        }

        [Fact]
        public void GetTranslation_FileThatIsNotADatabaseGivesHashAndMissingFileThrows()
        {
            string path = TextDatabase.TempPath(".dat");
            File.WriteAllText(path, "not a text database");
            bool found = true;

            // A file that exists but holds no database is accepted by the constructor and only
            // shows up as "#" on lookup.
            Assert.Equal("#1: default", new Translations(path).GetTranslation(1, "default", ref found));
            Assert.False(found);
            // A missing file throws at construction, unlike TranslationsBindableWrapper, which
            // logs the failure instead.
            Assert.Throws<FileNotFoundException>(() => new Translations(TextDatabase.TempPath(".dat")));
        }

        [Fact]
        public void Languages_AreListedMappedToIsoAndDefaultedFromTheCulture()
        {
            // Even an empty database lists its language columns, in column order and without
            // TextID.
            Translations translations = new Translations(TextDatabase.Write());

            Assert.Equal(new[] { "English", "Deutsch" }, translations.GetAvailableLanguages());

            translations.CurrentLanguage = "Deutsch";
            Assert.Equal("de", translations.CurrentLanguageISO);
            // The mapping is not a round trip: "se" selects Svenska, whose code reads back as
            // "sv", and an unknown code falls back to English.
            translations.CurrentLanguageISO = "se";
            Assert.Equal("Svenska", translations.CurrentLanguage);
            Assert.Equal("sv", translations.CurrentLanguageISO);
            translations.CurrentLanguageISO = "xx";
            Assert.Equal("English", translations.CurrentLanguage);

            // GetDefaultLanguage follows the thread culture, so the culture is swapped to de-DE
            // and restored afterwards for later tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("Deutsch", translations.GetDefaultLanguage());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ShippedISSupportDat_HoldsTheWarningTextsInEnglishAndGerman()
        {
            // ISSupport.dat is read from the test output folder, so it has to be copied there.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ISSupport.dat");
            string[] english =
            {
                "Warning",
                "The following applications are not supported",
                "Please go to <link>www.evvodor.com/support</link> to check for updated versions of these applications",
                "If you continue, you will not be able to use the above applications until they are updated.",
                "Continue with installation?"
            };
            string[] german =
            {
                "Warnung",
                "Die folgenden Anwendungen werden nicht unterstützt",
                "Bitte besuchen Sie <link>www.evvodor.com/support</link>, um nach aktualisierten Versionen dieser Anwendungen zu suchen",
                "Wenn Sie fortfahren, können Sie die oben genannten Anwendungen erst nach ihrer Aktualisierung verwenden.",
                "Mit der Installation fortfahren?"
            };
            // The second argument fixes the language, so one file serves both the English and the
            // German checks.
            Translations englishTexts = new Translations(path, "English");
            Translations germanTexts = new Translations(path, "Deutsch");

            for (int i = 0; i < english.Length; i++)
            {
                bool found = false;
                // The English text is also passed as the default, so only found shows a real hit
                // rather than the default being echoed; ids run from 100 to 104.
                Assert.Equal(english[i], englishTexts.GetTranslation(100 + i, english[i], ref found));
                Assert.True(found);
                found = false;
                Assert.Equal(german[i], germanTexts.GetTranslation(100 + i, english[i], ref found));
                Assert.True(found);
            }
        }
    }
}
