/*
 * Runs the built program end to end under mono in a temporary copy of the build output. The test
 * first seeds History1 in Alpha_Image_Resizer.dat with 0 or 2 rows. It then uses xdotool to press
 * Return on any window titled exactly "Error" until the program exits. Finally it expects exit
 * code 0, exactly one distinct Error window, an unchanged row count, and Status "Fail" on every
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ImageConverter.Tests
{
    public class StartTests
    {
        static string Run(string file, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(2)]
        public void The_program_refuses_a_History1_without_exactly_one_row_and_marks_it_Fail(int rows)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // The copy gives each run its own copy of the database file, so the build output's own
            // copy is not changed.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            DBMLIC.conlic = new SQLiteConnection("data source=" + Path.Combine(folder, "Alpha_Image_Resizer.dat") + ";Password=<database-password>");
            for (int row = 0; row < rows; row++)
                DBMLIC.ExecuteMethod("insert into History1 (support, Status) values ('2030-01-01', 'Active')");

            var start = new ProcessStartInfo("mono", "ImageConverter.exe") { WorkingDirectory = folder, UseShellExecute = false };
            // MONO_IOMAP=all makes Mono match file paths case-insensitively and accept either path
            // separator.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process program = Process.Start(start);
            var windows = new HashSet<string>();
            // Polls every 200 ms for up to 300 rounds, about 60 seconds in all, before giving up
            // on the exit.
            for (int wait = 0; wait < 300 && !program.WaitForExit(200); wait++)
            {
                string[] found = Run("xdotool", "search --onlyvisible --name ^Error$").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // A HashSet of window ids counts a box once even when several polls see it before
                // Return closes it.
                windows.UnionWith(found);
                if (found.Length > 0)
                    Run("xdotool", "windowfocus --sync " + found[0] + " key Return");
            }

            Assert.True(program.HasExited);
            Assert.Equal(0, program.ExitCode);
            Assert.Single(windows);
            DataTable status = DBMLIC.SelectMethod("select Status from History1");
            // The row count must equal the seeded count, so the program did not add or delete
            // rows.
            Assert.Equal(rows, status.Rows.Count);
            Assert.All(status.Rows.Cast<DataRow>(), row => Assert.Equal("Fail", row[0]));
            DBMLIC.conlic.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
