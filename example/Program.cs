/*
 * Loads a text database and prints texts 100 to 104 in its first language, then again after
 * switching to a chosen language, with every logger write echoed to the console.
 */
namespace TranslationsExample
{
    using System;
    using System.IO;
    using MELTAZA.ELNOREN.Data;
    using MELTAZA.ELNOREN.Tools;

    /// <summary>
    /// Shows OBLogger and the text database: TranslationsExample.exe [database] [language]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments the database is ISSupport.dat beside the executable and the
            // language is Deutsch.
            string database = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ISSupport.dat");
            string language = args.Length > 1 ? args[1] : "Deutsch";

            OBLogger.OBLogPath = Path.Combine(Environment.CurrentDirectory, "OBLog.log");
            // The logger writes a call only when its severity is at least this level, so -1 lets
            // through every severity from -1 up.
            OBLogger.LogSeverityLevel = -1;
            OBLogger.Logged += (sender, e) => Console.WriteLine("OBLog: " + e.FullMessage);

            TranslationsBindableWrapper translations = new TranslationsBindableWrapper(Path.GetFullPath(database));
            // A null language list prints as an empty one.
            Console.WriteLine("Languages: " + string.Join(", ", translations.GetAvailableLanguages() ?? new string[0]));
            PrintTexts(translations);

            translations.ChangeLanguage(language);
            PrintTexts(translations);

            // Id 999 is absent, so this shows the wrapper's miss text, built from the id and the
            // given default.
            Console.WriteLine("999: " + translations[999, "Not in the database"].Text);
        }

        private static void PrintTexts(TranslationsBindableWrapper translations)
        {
            Console.WriteLine("Language: " + translations.GetCurrentLanguage());
            for (int id = 100; id <= 104; id++)
            {
                Console.WriteLine(id + ": " + translations[id].Text);
            }
        }
    }
}
