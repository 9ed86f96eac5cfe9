/*
 * Checks LocalizerData and LocalizerProject against real files in a folder that the constructor
 * creates and Dispose deletes with all its contents. The Language helper builds three entries
 * whose values end in the language code, so an assert shows which language a value came from. The
 * tests cover XML split into one file per category, the older single-file XML, text lines, refused
 * extensions, the Excel export and import, and how a project finds and adds language folders.
 */
using System;
using System.IO;
using ExcelLibrary.SpreadSheet;
using Xunit;

namespace CALLADEX.Tests
{
    public class LocalizerDataTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, and the Guid gives each instance its own
        /// folder, apart from the other test class that uses the same prefix.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "localizer-" + Guid.NewGuid().ToString("N"));

        public LocalizerDataTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static LocalizerData Language(string file, string language)
        {
            LocalizerData data = new LocalizerData(file);
            data.Language = language;
            // The arguments run key, category, value, comment, speaker, as the asserts on "bye"
            // show: hello is in menu with no speaker, while bye and yes are in dialog spoken by
            // Bob, and yes has no comment.
            data.AddEntry(new LocalizerData.Entry("hello", "menu", "Hello " + language, "greeting", ""));
            data.AddEntry(new LocalizerData.Entry("bye", "dialog", "Bye " + language, "farewell", "Bob"));
            data.AddEntry(new LocalizerData.Entry("yes", "dialog", "Yes " + language, "", "Bob"));
            return data;
        }

        [Fact]
        public void XmlSavesAnIndexAndAFilePerCategoryAndLoadsThemBack()
        {
            // Saving to i18n.xml must also write menu.xml and dialog.xml beside it, one for each
            // category.
            string file = Path.Combine(dir, "XMLData", "i18n.xml");
            Language(file, "en").Save();

            Assert.True(File.Exists(Path.Combine(dir, "XMLData", "menu.xml")));
            Assert.True(File.Exists(Path.Combine(dir, "XMLData", "dialog.xml")));

            LocalizerData loaded = new LocalizerData(file);
            loaded.Load();
            Assert.Equal("en", loaded.Language);
            Assert.Equal(3, loaded.Entries.Length);
            Assert.Equal("Bye en", loaded.GetValue("bye"));
            Assert.Equal("farewell", loaded.GetComment("bye"));
            Assert.Equal("Bob", loaded.GetSpeaker("bye"));
            string[] categories = loaded.Categories;
            Array.Sort(categories);
            Assert.Equal(new[] { "dialog", "menu" }, categories);
        }

        [Fact]
        public void OldSingleFileXmlLoadsItsEntriesAndKeepsTheFirstOfATwiceGivenKey()
        {
            string file = Path.Combine(dir, "old.xml");
            // Key "a" is given twice; the load must keep "first" and count two entries, and the
            // category comes from the element name menu.
            File.WriteAllText(file, "<localization language=\"de\"><menu>"
                + "<entry><key>a</key><value>first</value></entry>"
                + "<entry><key>a</key><value>second</value></entry>"
                + "<entry><key>b</key><value>B</value><comment>note</comment><speaker>Ann</speaker></entry>"
                + "</menu></localization>");

            LocalizerData data = new LocalizerData(file);
            data.Load();
            Assert.Equal("de", data.Language);
            Assert.Equal(2, data.Entries.Length);
            Assert.Equal("first", data.GetValue("a"));
            Assert.Equal("note", data.GetComment("b"));
            Assert.Equal("Ann", data.GetSpeaker("b"));
            Assert.Equal(new[] { "menu" }, data.Categories);
        }

        [Fact]
        public void TxtSavesAndLoadsKeyValueLinesAndOtherExtensionsAreRefused()
        {
            string file = Path.Combine(dir, "strings.txt");
            Language(file, "en").Save();
            // Each entry is a line of the form &key=value&.
            Assert.Contains("&hello=Hello en&", File.ReadAllLines(file));

            LocalizerData loaded = new LocalizerData(file);
            loaded.Load();
            Assert.Equal(FileType.Text, loaded.FileType);
            Assert.Equal("Yes en", loaded.GetValue("yes"));
            // A text file has no categories of its own and loads into the single category TXT.
            Assert.Equal(new[] { "TXT" }, loaded.Categories);

            // The .csv set is never saved by the helper, so both calls fail on the extension
            // alone.
            LocalizerData other = Language(Path.Combine(dir, "strings.csv"), "en");
            Assert.Throws<LocalizerData.LocalizationException>(() => other.Save());
            Assert.Throws<LocalizerData.LocalizationException>(() => other.Load());
        }

        [Fact]
        public void ExcelExportsASheetPerSpeakerOrCategoryAndImportsBackIntoKnownKeys()
        {
            string file = Path.Combine(dir, "fr.xls");
            // The XML names are never written; ExportXls takes the target first and the reference
            // second, so "Hello en" is the reference text in column 2 under a Translation header
            // in column 3.
            LocalizerData french = Language("fr.xml", "fr");
            LocalizerData.ExportXls(file, french, Language("en.xml", "en"));

            Workbook workbook = Workbook.Open(file);
            // Entries with a speaker go to a sheet named after the speaker and the rest to their
            // category: bye and yes fill Bob rows 1 and 2 below the header, and hello fills menu,
            // giving two sheets.
            Assert.Equal(2, workbook.Worksheets.Count);
            Worksheet menu = workbook.Worksheets.Find(w => w.Name == "menu");
            Worksheet bob = workbook.Worksheets.Find(w => w.Name == "Bob");
            Assert.Equal("Translation", menu.Cells.Rows[0].GetCell(3).Value);
            Assert.Equal("Hello en", menu.Cells.Rows[1].GetCell(2).Value);
            Assert.Equal(2, bob.Cells.LastRowIndex);

            // CopyKeys gives empty values, so "Bye fr" can only come from the import; "yes" is
            // still on the Bob sheet but, with its key removed, the import must not add it back.
            LocalizerData copy = new LocalizerData("copy.xml");
            copy.CopyKeys(french);
            copy.RemoveEntry("yes");
            LocalizerData.ImportXls(file, copy);
            Assert.Equal("Bye fr", copy.GetValue("bye"));
            Assert.Equal("farewell", copy.GetComment("bye"));
            Assert.Equal("Bob", copy.GetSpeaker("bye"));
            Assert.Equal("Hello fr", copy.GetValue("hello"));
            Assert.False(copy.HasEntry("yes"));
        }

        [Fact]
        public void ProjectFindsLanguagesAddsOneAndKeepsKeysUnique()
        {
            // The folders are named english and french, yet the project finds the codes en and fr,
            // so it goes by the language stored in each file; AddLanguage places a new one under a
            // folder named by its code.
            Language(Path.Combine(dir, "english", "XMLData", "i18n.xml"), "en").Save();
            Language(Path.Combine(dir, "french", "XMLData", "i18n.xml"), "fr").Save();

            LocalizerProject project = new LocalizerProject(dir);
            Assert.True(project.HasLanguage("en"));
            Assert.Equal("Hello fr", project.GetLanguage("fr").GetValue("hello"));

            LocalizerData german = project.AddLanguage("de");
            german.CopyKeys(project.GetLanguage("en"));
            german.Save();
            Assert.True(File.Exists(Path.Combine(dir, "de", "XMLData", "i18n.xml")));
            LocalizerData reloaded = new LocalizerProject(dir).GetLanguage("de");
            Assert.Equal(3, reloaded.Entries.Length);
            // Copied keys come with empty values.
            Assert.Equal("", reloaded.GetValue("hello"));

            // A key must be unique across categories, so bye is refused in menu even though it
            // lives in dialog.
            Assert.Throws<LocalizerData.DuplicateException>(() => german.AddEntry(new LocalizerData.Entry("bye", "menu", "", "", "")));
            german.RenameEntry("bye", "goodbye");
            Assert.False(german.HasEntry("bye"));
            // Renaming keeps the category.
            Assert.Equal("dialog", Array.Find(german.Entries, e => e.Key == "goodbye").Category);
            // A rename onto an existing key fails and leaves the entry under its old key, still
            // three entries.
            Assert.Throws<LocalizerData.DuplicateException>(() => german.RenameEntry("goodbye", "hello"));
            Assert.NotNull(Array.Find(german.Entries, e => e.Key == "goodbye"));
            Assert.Equal(3, german.Entries.Length);
        }
    }
}
