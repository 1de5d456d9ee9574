/*
 * Entry point that finds every ConsoleCommand in this assembly, dispatches the arguments to the
 * matching one and returns its exit code. Any exception escaping a command is printed as an ERROR
 * line and becomes exit code 2.
 */
using System;
using ManyConsole;
using prirovik.utils;

namespace prirovik.dbfscmd
{
    class Program
    {
        static int Main(string[] args)
        {
            var commands = ConsoleCommandDispatcher.FindCommandsInSameAssemblyAs(typeof(Program));

            try
            {
                return ConsoleCommandDispatcher.DispatchCommand(commands, args, Console.Out);
            }
            catch (Exception exc)
            {
                Console.WriteLine("\nERROR: {0}", ExceptionUtils.ExtractMessage(exc));
                return 2;
            }
        }

        public static PRIROVIK GetPRIROVIK()
        {
            // Every command gets a new store instance built from the fixed name "prirovik".
            return new PRIROVIK("prirovik");
        }
    }
}
