/*
 * Drives the form and Main against a temporary project in which en holds "start" and "quit" and fr
 * holds only "start". One test edits a translation in the grid, closes the form and reloads fr
 * from disk. The other calls Main through reflection and reads what it printed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CALLADEX.Tests
{
    public class LocalizerFormTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "localizer-" + Guid.NewGuid().ToString("N"));

        public LocalizerFormTests()
        {
            // fr lacks "quit", so its row appears only because the form copies keys from en.
            LocalizerData english = new LocalizerData(Path.Combine(dir, "en", "XMLData", "i18n.xml"));
            english.Language = "en";
            english.AddEntry(new LocalizerData.Entry("start", "menu", "Start game", "", ""));
            english.AddEntry(new LocalizerData.Entry("quit", "menu", "Quit", "", ""));
            english.Save();
            LocalizerData french = new LocalizerData(Path.Combine(dir, "fr", "XMLData", "i18n.xml"));
            french.Language = "fr";
            french.AddEntry(new LocalizerData.Entry("start", "menu", "Jouer", "", ""));
            french.Save();
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AnEditedTranslationIsSavedWhenTheFormCloses()
        {
            LocalizerForm form = new LocalizerForm(new LocalizerProject(dir), "fr", "en");
            form.Show();
            // Lets the shown form handle its pending messages before the grid is used.
            Application.DoEvents();
            DataGridView grid = (DataGridView)form.Controls[0];
            // Row 0 is "quit", which sorts before "start".
            Assert.Equal("quit", grid[0, 0].Value);
            grid.CurrentCell = grid[1, 0];
            Assert.True(grid.BeginEdit(true));
            grid.EditingControl.Text = "Quitter";
            // EndEdit commits the typed text into the cell's SplitCellData, while the reference
            // half stays "Quit".
            Assert.True(grid.EndEdit());
            Assert.Equal("Quit", ((SplitCellData)grid[1, 0].Value).Reference);
            // Closing runs OnFormClosing, which writes the rows back and saves fr.
            form.Close();

            LocalizerData saved = new LocalizerProject(dir).GetLanguage("fr");
            Assert.Equal("Quitter", saved.GetValue("quit"));
            // The untouched "start" keeps its French text.
            Assert.Equal("Jouer", saved.GetValue("start"));
        }

        [Fact]
        public void TheStartRefusesMissingArgumentsAndAnUnknownReference()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Func<string[], object> main = args => typeof(LocalizerForm).Assembly.EntryPoint.Invoke(null, new object[] { args });

            Assert.Equal(1, main(new[] { dir, "fr" }));
            // The check on the reference comes before the form and AddLanguage, so the missing
            // "de" leaves no folder behind.
            Assert.Equal(1, main(new[] { dir, "fr", "de" }));
            Assert.Contains("Usage: Localizer <project folder> <language> <reference language>", output.ToString());
            Assert.Contains(dir + " holds no language de", output.ToString());
            Assert.False(Directory.Exists(Path.Combine(dir, "de")));
        }
    }
}
