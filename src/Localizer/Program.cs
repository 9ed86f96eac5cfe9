/*
 * Checks for a project folder, a target language and a reference language, exits with 1 when one
 * is missing or the project lacks the reference, and otherwise runs the editing form, returning 0
 * after it closes.
 */
using System;
using System.Windows.Forms;

namespace CALLADEX
{
    static class Program
    {
#region Implementation

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: Localizer <project folder> <language> <reference language>");
                return 1;
            }

            LocalizerProject project = new LocalizerProject(args[0]);
            // Only the reference is checked here; the target language goes to the form as given.
            if (!project.HasLanguage(args[2]))
            {
                Console.WriteLine(args[0] + " holds no language " + args[2] + "; it holds: " + string.Join<LocalizerData>(", ", project.Languages));
                return 1;
            }

            Application.Run(new LocalizerForm(project, args[1], args[2]));
            return 0;
        }

#endregion
    }
}
