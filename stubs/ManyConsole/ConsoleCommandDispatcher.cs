// Stand-in for the ManyConsole package (see ConsoleCommand.cs): finds the commands of a program and
// runs the one that the first argument names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Options;

namespace ManyConsole
{
    public static class ConsoleCommandDispatcher
    {
        /// <summary>
        /// One instance of every concrete ConsoleCommand in the assembly of the given type.
        /// </summary>
        public static IEnumerable<ConsoleCommand> FindCommandsInSameAssemblyAs(Type type)
        {
            return type.Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(ConsoleCommand)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (ConsoleCommand)Activator.CreateInstance(t))
                .OrderBy(c => c.Command)
                .ToList();
        }

        /// <summary>
        /// Runs the command named by args[0] and returns what it returns. No or an unknown name lists
        /// the commands; a wrong use of a command prints the message and its help. Both return 1.
        /// What else the command throws is left to the caller.
        /// </summary>
        public static int DispatchCommand(IEnumerable<ConsoleCommand> commands, string[] args, TextWriter console)
        {
            var command = args.Length == 0 ? null
                : commands.FirstOrDefault(c => string.Equals(c.Command, args[0], StringComparison.OrdinalIgnoreCase));
            if (command == null)
            {
                if (args.Length > 0)
                    console.WriteLine("Unknown command: {0}", args[0]);
                console.WriteLine();
                console.WriteLine("Available commands are:");
                console.WriteLine();
                foreach (var c in commands)
                    console.WriteLine("    {0,-12}- {1}", c.Command, c.OneLineDescription);
                return 1;
            }

            try
            {
                var remaining = command.Parse(args.Skip(1));
                if (command.ShowsSummary)
                    console.WriteLine("Executing {0}:", command.Command);
                return command.Run(remaining);
            }
            catch (Exception e) when (e is ConsoleHelpAsException || e is OptionException)
            {
                console.WriteLine(e.Message);
                command.WriteHelp(console);
                return 1;
            }
        }
    }
}
