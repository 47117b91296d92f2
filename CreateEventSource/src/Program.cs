/*
 * Registers or removes a Windows event log source based on positional command-line arguments, then
 * ends the process with exit code 0 on success or 1 on any exception.
 */
using System;
using System.Diagnostics;



namespace CreateEventSource
{
    class Program
    {
        // -----------------------------------------------------------------------
        // Run this program to register a new event source in the Event Log Registry, so that 
        // we/DebugLogger can log event viewer messages. To unregister, add a "/delete" argument 
        // to the command line.
        // -----------------------------------------------------------------------
        static int Main(string[] args)
        {
            try 
            {
                // Creation is the default, and only an exact "/delete" in the first position,
                // compared case-insensitively with invariant culture, switches to deletion.
                bool cerate = true;
                if (args.Length>0 && !string.IsNullOrWhiteSpace(args[0]) 
                && string.Compare(args[0], "/delete", true, System.Globalization.CultureInfo.InvariantCulture) == 0) 
                {
                    cerate = false;
                }

                // These defaults apply when the matching argument is missing or blank.
                string source = "WRITEit";
                string logName = "Evritra-OSK_Management";

                // Arguments are positional, so a source needs a first argument: for example "x
                // MySrc" creates MySrc in the default log.
                if (args.Length>1 && !string.IsNullOrWhiteSpace(args[1])) 
                {
                    source = args[1];
                }
                if (args.Length>2 && !string.IsNullOrWhiteSpace(args[2])) 
                {
                    logName = args[2];
                }

                if (cerate) 
                {
                    // Any exception thrown here, such as from missing rights, goes to the catch
                    // and yields exit code 1.
                    EventLog.CreateEventSource(new EventSourceCreationData(source, logName));
                    Console.WriteLine("CreateEventSource " + source + ", " + logName);
                }
                else 
                {
                    EventLog.DeleteEventSource(source);
                    Console.WriteLine("DeleteEventSource " + source);
                }
                // Exit ends the process here, so the return below is not reached.
                Environment.Exit(0);
                return 0;
            }
            catch(Exception ex) 
            {
                // If reporting or exiting fails, the inner catch discards it so Main still returns
                // 1.
                try 
                {
                    Console.WriteLine("Exception: " + ex.ToString());
                    Environment.Exit(1);
                }
                catch{}
                return 1;
            }
        }
    }
}
