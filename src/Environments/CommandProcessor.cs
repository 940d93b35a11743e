/*
 * Splits a console command on spaces, matches its first word case-insensitively against the known
 * names, and writes an error line through the form for unknown ones.
 */
using System;

namespace Blizzard.Environments
{
    class CommandProcessor
    {
        internal void ProcessCommand(BlizzardForm Form, string Command)
        {
            string[] Parts = Command.Split(' ');
            string CommandName = Parts[0];
            switch (CommandName.ToLower())
            {
                case "lol":
                Form.WriteLine("Hi Garnerio :D");
                // Returning here keeps a matched command from also falling through to the
                // invalid-command line below.
                return;
            }
            Form.WriteLine("Invalid Command: " + CommandName.ToLower() + "!");
        }
    }
}
