using System.ComponentModel;

namespace MELTAZA.ELNOREN.Data
{
    /// <summary>
    /// Provides base type for wrapped text items. The object graph should be:
    /// ITextItem -> binding within XAML.
    /// ITranslationsBindableWrapper -> 
    /// </summary>
    public interface ITranslationsBindableWrapper
    {
        /// <summary>
        /// Occurs when language has been changed - not all objects in XAML will respond to this
        /// as the new text item may not have been assigned as the source in bindings.
        /// </summary>
        event TranslationLanguageChangedEventHandler LanguageChanged;

        /// <summary>
        /// The real wrapper returns the same item for an ID on later calls.
        /// </summary>
        ITextItem this[int translationID] { get; }
        /// <summary>
        /// On a repeated ID the defaultText of the first request wins and later ones are ignored.
        /// </summary>
        ITextItem this[int translationID, string defaultText] { get; }
        void ChangeLanguage(string language);
        /// <summary>
        /// Gets translatetest by ID
        /// </summary>
        /// <param name="translationID">The ID of the text in the translations database to retrieve</param>
        /// <param name="success">Whether the translation exists or not in the language detailed in the database</param>
        /// <returns>The translated text, or a default value if the translation doesn't exist</returns>
        string GetTranslation(int translationID, out bool success);
        string[] GetAvailableLanguages();
        string GetCurrentLanguageISO();
        string GetCurrentLanguage();
    }

    /// <summary>
    /// A bindable translated string. The punctuation variants are all derived from Text.
    /// </summary>
    public interface ITextItem
    {
        event PropertyChangedEventHandler PropertyChanged;
        string Text { get; set; }
        string TextWithDots { get; }
        string TextWithColon { get; }
        string TextInParentheses { get; }
        string TextWithFullStop { get; }
        string TextWithQuestionMark { get; }
        string TextWithoutAccessors { get; }
        /// <summary>
        /// Read-only through the interface. Only the implementing classes set it.
        /// </summary>
        int TranslationID { get; }
        string DefaultText { get; set; }
    }

}
