// Stand-in for the vendor's ProgramUpdater.exe, which UpdateForm starts from the program's folder
// with the new version, the download address and the installer's arguments. It downloads and
// installs nothing: it prints the arguments it was given and writes them, one a line, to
// ProgramUpdater.args.txt beside itself, then exits.
using System;
using System.IO;

namespace ProgramUpdater
{
    static class Program
    {
        static void Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Console.WriteLine("ProgramUpdater: argument {0}: {1}", i, args[i]);
            }

            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            File.WriteAllLines(Path.Combine(folder, "ProgramUpdater.args.txt"), args);
        }
    }
}
