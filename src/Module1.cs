/*
 * Scans a file byte by byte and prints runs of printable ASCII: either every run of at least four
 * characters, or only runs that contain a search text, ignoring case. Main parses the arguments,
 * sets the shared fields str, show_all and exit_code, then appends characters to currentstring.
 * CheckString flushes that buffer at each non-printable byte and at end of file. Zero bytes
 * between characters are skipped, so UTF-16 little-endian text reads as one run.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace StringsFinder2
{
    [StandardModule]
    internal sealed class Module1
    {
        public static string str = "";

        public static string currentstring = "";

        public static bool show_all = true;

        /// <summary>
        /// Main sets this to 1 in search mode and CheckString resets it to 0 on a match, so it ends
        /// as 1 only when nothing matched.
        /// </summary>
        public static int exit_code = 0;

        public static void WriteToConsole(System.IO.TextWriter target, string text)
        {
            target.Write(text + Environment.NewLine);
        }

        public static void CheckString()
        {
            if (!(Strings.Len(currentstring) == 0))
            {
                if (show_all)
                {
                    if (Strings.Len(currentstring) >= 4)
                    {
                        WriteToConsole(Console.Out, currentstring);
                    }

                    currentstring = "";
                }
                else
                {
                    // Both sides are lowered, so the binary compare acts case-insensitively; a
                    // matching run of any length is printed.
                    if (Strings.InStr(currentstring.ToLower(), str.ToLower(), CompareMethod.Binary) > 0)
                    {
                        exit_code = 0;
                        WriteToConsole(Console.Out, currentstring);
                    }

                    currentstring = "";
                }
            }
        }

        [STAThread()]
        public static void Main(string[] args)
        {
            try
            {
                if (args.Length == 1 && Operators.CompareString(args[0], "/?", false) == 0)
                {
                    WriteToConsole(Console.Out, StringsFinder2.My.Resources.Resources.help);
                    Environment.Exit(0);
                }

                if (args.Length < 2)
                {
                    throw new Exception("Expected filename and string to search. Use /? for help.");
                }

                // Any second argument other than exactly "all" (case-sensitive) becomes the search
                // text.
                if (Operators.CompareString(args[1], "all", false) != 0)
                {
                    exit_code = 1;
                    show_all = false;
                    str = args[1];
                }

                System.IO.FileStream fileStream = System.IO.File.OpenRead(args[0]);
                bool skippedNull = false;
                bool wideMode = false;
                while (true)
                {
                    int byteValue = fileStream.ReadByte();
                    if (byteValue == -1)
                    {
                        // The last run has no terminating byte, so it is flushed here.
                        CheckString();
                        break;
                    }

                    if (byteValue >= 32 & byteValue <= 126)
                    {
                        currentstring += Strings.Chr(byteValue);
                        skippedNull = false;
                    }
                    else if (byteValue == 0 & !skippedNull & wideMode)
                    {
                        skippedNull = true;
                    }
                    else if (Strings.Len(currentstring) == 1 & byteValue == 0)
                    {
                        // A zero right after the first character turns on wide mode: for example,
                        // bytes 41 00 42 00 read as "AB". After that, one zero following each
                        // character is skipped.
                        skippedNull = true;
                        wideMode = true;
                    }
                    else
                    {
                        // Clearing wide mode means the next run must again show a zero after its
                        // first character.
                        wideMode = false;
                        CheckString();
                    }
                }

                fileStream.Dispose();
                if (exit_code == 1)
                {
                    // Goes to stderr so that stdout holds only the found strings.
                    WriteToConsole(Console.Error, "Error: No results.");
                }
                Environment.Exit(exit_code);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Missing files and too few arguments land here and exit with 1.
                WriteToConsole(Console.Error, "Error: " + ex.Message);
                Environment.Exit(1);
                ProjectData.ClearProjectError();
            }
        }
    }
}
