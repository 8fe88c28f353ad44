/*
 * Finds the folder of the program that a Start Menu shortcut points to, checks it each second
 * until GNAngent.exe appears, then launches that file through the shell.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace RunGNAngent
{
    class Program
    {
        static void Main(string[] args)
        {
            // A foreground thread keeps the process alive after Main returns, until the wait ends.
            System.Threading.Thread job = new System.Threading.Thread(WaitForAgentAndStart);
            job.Start();
        }

        private static void WaitForAgentAndStart()
        {
            try
            {
                // The shortcut is read only once; if that throws, the error is printed and nothing
                // is launched.
                string targetFilePath = Path.GetDirectoryName(GetGNfilepath()) + "\\GNAngent.exe";
                while (true)
                {
                    if (File.Exists(targetFilePath))
                    {
                        Process p = new Process();
                        p.StartInfo.FileName = targetFilePath;
                        p.StartInfo.UseShellExecute = true;
                        p.Start();
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }
        private static string GetGNfilepath()
        {
            string shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + "\\Google Navigator.lnk";
            StreamReader shortcutFile = File.OpenText(shortcutPath);
            string txt = shortcutFile.ReadToEnd();
            shortcutFile.Close();
            // The path is the shortcut file's text without its first four characters and its last
            // one.
            txt = txt.Substring(4);
            return txt.Substring(0, txt.Length - 1);
        }
    }
}
