/*
 * Tests TranslationsBindableWrapper over temp databases. Items are cached per id and follow
 * language changes, and a database that fails to load is logged instead of thrown. Accessor marks
 * are stripped from text, and the dummy wrapper marks ids with a tilde.
 */
using System;
using System.Collections.Generic;
using MELTAZA.ELNOREN.Data;
using MELTAZA.ELNOREN.Tools;
using Xunit;

namespace ProgramTests
{
    public class TranslationsBindableWrapperTests
    {
        [Fact]
        public void Indexer_GivesOneItemPerIdThatFollowsTheLanguage()
        {
            TranslationsBindableWrapper wrapper = new TranslationsBindableWrapper(TextDatabase.Write(new object[] { 1, "One", "Eins" }));
            ITextItem item = wrapper[1];
            List<string> changed = new List<string>();
            item.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // The same id yields the same item object, whatever default is passed.
            Assert.Same(item, wrapper[1, "default"]);
            Assert.Equal("One", item.Text);
            // A missing id reads "?id:default", with no space after the colon, unlike
            // Translations.GetTranslation.
            Assert.Equal("?9:default", wrapper[9, "default"].Text);

            // Changing the language updates existing items in place. It raises one PropertyChanged
            // with an empty name, which by convention means all properties.
            wrapper.ChangeLanguage("Deutsch");

            Assert.Equal("Eins", item.Text);
            Assert.Equal(new[] { "" }, changed);
        }

        [Fact]
        public void Constructor_LogsADatabaseThatCannotBeLoaded()
        {
            List<LoggedEventArgs> logged = new List<LoggedEventArgs>();
            EventHandler<LoggedEventArgs> handler = (sender, e) => logged.Add(e);
            OBLogger.OBLogPath = TextDatabase.TempPath(".log");
            OBLogger.Logged += handler;
            try
            {
                // The temp path names no file, yet the constructor still returns. It logs one
                // severity 2 event, and a lookup then gives the "?" miss text.
                TranslationsBindableWrapper wrapper = new TranslationsBindableWrapper(TextDatabase.TempPath(".dat"));

                LoggedEventArgs e = Assert.Single(logged);
                Assert.Equal("Translation Handling Error", e.Heading);
                Assert.Equal(2, e.Severity);
                Assert.Equal("?1:default", wrapper[1, "default"].Text);
            }
            finally
            {
                OBLogger.Logged -= handler;
                OBLogger.OBLogPath = null;
            }
        }

        [Fact]
        public void TextWithoutAccessors_DropsSingleAccessorsAndKeepsDoubledOnes()
        {
            TranslationsBindableWrapper wrapper = new TranslationsBindableWrapper(TextDatabase.Write(new object[] { 1, "&Save && _Load __", "" }));

            // Single & and _ are dropped and doubled ones become one, so "&Save && _Load __" gives
            // "Save & Load _".
            Assert.Equal("Save & Load _", wrapper[1].TextWithoutAccessors);
        }

        [Fact]
        public void DummyWrapper_MarksItemsWithATilde()
        {
            // Needs no database: ids show as "~5", or as "~5:default" when a default is given.
            DummyTranslationsBindableWrapper wrapper = new DummyTranslationsBindableWrapper();

            Assert.Equal("~5", wrapper[5].Text);
            Assert.Equal("~5:default", wrapper[5, "default"].Text);
        }
    }
}
