/*
 * Checks that the first argument names an existing file, runs CLFC on it, then ends through
 * AppClose, which waits for a key and exits with code 0.
 */
using System;
using System.IO;

namespace CharLCDFontCreator
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0 || !File.Exists(args[0]))
            {
                ShowHelp();
                // AppClose exits the process, so CLFC never runs without a valid path.
                AppClose();
            }
            var clfc = new CLFC();
            clfc.AppStart(args[0]);
            AppClose();
        }

        static void ShowHelp()
        {
            Console.WriteLine(
                "Usage: >CharLCDFontCreator.exe charactertable.bmp" +
                Environment.NewLine +
                "出力をリダイレクトする場合は[Press any key]操作を忘れずに.");
        }

        public static void AppClose()
        {
            Console.WriteLine("Press any key.");
            Console.ReadKey();
            Environment.Exit(0);
        }

    }
}
