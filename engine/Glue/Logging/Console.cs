/*
 * Sends text from any console instance to one static event, so every subscriber sees the output of
 * all consoles. Warnings are also echoed to standard output.
 */
using System;

namespace Talnetec.Glue.Logging
{
    public class WroteEventArgs
    {
        public string Wrote;
        public WroteEventArgs(string output)
        {
            this.Wrote = output;
        }
    }

    public sealed class Console
    {
        public delegate void WroteEventHandler(object sender, WroteEventArgs e);

        static int Count = 0;

        string name = "";

        public Console()
        {
            Count++;

            // Unnamed consoles are numbered from the static counter; for example, the third one
            // becomes "console #3".
            name = "console #" + Count;
        }

        public Console(string name)
        {
            this.name = name;
        }

        ~Console()
        {
            Count--;
        }

        public void Write(string s)
        {
            Wrote(s);
        }


        public void WriteLine(string s)
        {
            Wrote(s);
        }

        public void Warning(string s)
        {
            Wrote("warning, vuile homo! je doet iets fout! -> " + s);
            System.Console.WriteLine("warning, vuile homo! je doet iets fout! -> " + s);
        }

        public static event WroteEventHandler GeneralWroteEvent;
        /// <summary>
        /// With no subscribers, the text is dropped.
        /// </summary>
        public void Wrote(string s)
        {

            if (GeneralWroteEvent != null)
            {
                GeneralWroteEvent(null, new WroteEventArgs(s));
            }
        }
    }
}
