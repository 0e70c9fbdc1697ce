/*
 * Runs the built exe under Mono as a child process and checks its stdout text. Run starts the
 * process, answers the closing "Press any key." prompt through stdin and returns the output with
 * LF line endings. DrawGlyph paints 5 x 7 dot patterns into a white character-table image. The
 * tests then compare the exe's C array output, help text and error text against literal strings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;

namespace CharLCDFontCreator.Tests
{
    /// <summary>
    /// Runs the built exe under Mono as users do, answers "Press any key." and reads its output.
    /// </summary>
    public class ProgramTests
    {
        // Pixels sampled inside a 37 x 47 cell for dot columns 0 to 4 and dot rows 0 to 6.
        static readonly int[] DotXs = { 9, 13, 18, 23, 27 };
        static readonly int[] DotYs = { 2, 7, 11, 16, 21, 25, 30 };

        static string Run(string args)
        {
            // The exe path is quoted so a base directory containing spaces stays one argument.
            // Shell execute must be off for stream redirection to work.
            var info = new ProcessStartInfo("mono", "\"" +
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CharLCDFontCreator.exe") + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // LANG makes Mono write the Japanese help text and the half-width katakana in the
            // expected UTF-8.
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (var process = Process.Start(info))
            {
                // The newline answers the prompt, and closing stdin keeps the process from waiting
                // for more input.
                process.StandardInput.WriteLine();
                process.StandardInput.Close();
                // Output is read to the end before waiting, so a full pipe cannot stall the child.
                // The exit check then allows up to 30 seconds.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
                return output.Replace("\r\n", "\n");
            }
        }

        // Code 0x20 + n sits in cell column n / 16, row n % 16.
        static void DrawGlyph(Bitmap bmp, int code, int[] columns, Color color)
        {
            // For 0x41, n = 0x21 = 33, giving cell column 2 (x = 74) and row 1 (y = 47).
            int cellX = (code - 0x20) / 16 * 37;
            int cellY = (code - 0x20) % 16 * 47;
            for (int x = 0; x < 5; ++x)
            {
                for (int y = 0; y < 7; ++y)
                {
                    // Bit y of a column byte is dot row y, counting down from the top. For
                    // example, 0x7E lights rows 1 to 6.
                    if ((columns[x] >> y & 1) != 0)
                    {
                        bmp.SetPixel(cellX + DotXs[x], cellY + DotYs[y], color);
                    }
                }
            }
        }

        [Fact]
        public void ConvertsTableImageToCArray()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // The image is 12 cells of 37 pixels by 16 cells of 47, which covers the 192 codes
            // from 0x20 to 0xDF.
            using (var bmp = new Bitmap(444, 752))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                }
                DrawGlyph(bmp, 0x41, new[] { 0x7E, 0x11, 0x11, 0x11, 0x7E }, Color.Black);
                // Average brightness 48 is lit, 49 is not.
                DrawGlyph(bmp, 0xB1, new[] { 0x01, 0x41, 0x3D, 0x09, 0x07 }, Color.FromArgb(40, 48, 56));
                // This colour averages 49, which is not lit, so code 0x21 must come out as all
                // zeros.
                DrawGlyph(bmp, 0x21, new[] { 0x7F, 0x7F, 0x7F, 0x7F, 0x7F }, Color.FromArgb(49, 49, 49));
                bmp.Save(path, ImageFormat.Png);
            }
            try
            {
                string[] lines = Run("\"" + path + "\"").Split('\n');
                // The 196 lines are "{", 192 glyph rows, "};", the prompt, and the empty string
                // after the final newline.
                Assert.Equal(196, lines.Length);
                Assert.Equal("{", lines[0]);
                Assert.Equal("\t{ 0x00, 0x00, 0x00, 0x00, 0x00 },\t// 0x20 ' '", lines[1]);
                Assert.Equal("\t{ 0x00, 0x00, 0x00, 0x00, 0x00 },\t// 0x21 ", lines[2]);
                Assert.Equal("\t{ 0x7E, 0x11, 0x11, 0x11, 0x7E },\t// 0x41 A", lines[1 + 0x21]);
                // Code 0xB1 sits at offset 0x91 from 0x20, and the "{" line adds 1 to the index.
                Assert.Equal("\t{ 0x01, 0x41, 0x3D, 0x09, 0x07 },\t// 0xB1 ｱ", lines[1 + 0x91]);
                // The last glyph row, for 0xDF, has no trailing comma.
                Assert.Equal("\t{ 0x00, 0x00, 0x00, 0x00, 0x00 }\t// 0xDF ", lines[192]);
                Assert.Equal("};\t//HD44780 Character Patterns (ROM Code:A00) Shift-JIS", lines[193]);
                Assert.Equal("Press any key.", lines[194]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ShowsHelpWithoutExistingFile()
        {
            string help = "Usage: >CharLCDFontCreator.exe charactertable.bmp\n" +
                "出力をリダイレクトする場合は[Press any key]操作を忘れずに.\nPress any key.\n";
            // Passing no argument and passing a path that does not exist both print the same usage
            // text.
            Assert.Equal(help, Run(""));
            Assert.Equal(help, Run("\"" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png") + "\""));
        }

        [Fact]
        public void RejectsFileThatIsNotImage()
        {
            // GetTempFileName creates the file, so the exe finds it, reads it and rejects it as
            // not an image.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not an image");
            try
            {
                Assert.Equal("'" + path + "'がbmpまたはpngではありません.\nPress any key.\n", Run("\"" + path + "\""));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
