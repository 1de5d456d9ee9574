// Stand-in for the ManyConsole package, which no registry here serves: the members that the
// commands of prirovikdbfscmd and its Program call, with option parsing handed to Mono.Options.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Options;

namespace ManyConsole
{
    /// <summary>
    /// One command of a console program: its name, its options and what it does.
    /// </summary>
    public abstract class ConsoleCommand
    {
        private readonly List<string> _required = new List<string>();
        private readonly HashSet<string> _given = new HashSet<string>();

        public string Command { get; private set; }
        public string OneLineDescription { get; private set; }
        public OptionSet Options { get; } = new OptionSet();

        /// <summary>The exact count of extra arguments, or null when any count is allowed.</summary>
        public int? AdditionalArgumentsCount { get; private set; } = 0;
        public string AdditionalArgumentsHelpText { get; private set; } = "";
        public bool ShowsSummary { get; private set; } = true;

        public ConsoleCommand IsCommand(string command, string oneLineDescription = "")
        {
            Command = command;
            OneLineDescription = oneLineDescription;
            return this;
        }

        public ConsoleCommand HasOption(string prototype, string description, Action<string> action)
        {
            Options.Add(prototype, description, action);
            return this;
        }

        public ConsoleCommand HasOption<T>(string prototype, string description, Action<T> action)
        {
            Options.Add(prototype, description, action);
            return this;
        }

        /// <summary>
        /// An option that must be given; the command does not run without it.
        /// </summary>
        public ConsoleCommand HasRequiredOption(string prototype, string description, Action<string> action)
        {
            _required.Add(prototype);
            Options.Add(prototype, description, v =>
            {
                _given.Add(prototype);
                action(v);
            });
            return this;
        }

        public ConsoleCommand HasAdditionalArguments(int count, string helpText = "")
        {
            AdditionalArgumentsCount = count;
            AdditionalArgumentsHelpText = helpText;
            return this;
        }

        public ConsoleCommand AllowsAnyAdditionalArguments(string helpText = "")
        {
            AdditionalArgumentsCount = null;
            AdditionalArgumentsHelpText = helpText;
            return this;
        }

        public ConsoleCommand SkipsCommandSummaryBeforeRunning()
        {
            ShowsSummary = false;
            return this;
        }

        public abstract int Run(string[] remainingArguments);

        /// <summary>
        /// Parses the arguments that follow the command name and checks them; the message says what
        /// is wrong.
        /// </summary>
        internal string[] Parse(IEnumerable<string> arguments)
        {
            var remaining = Options.Parse(arguments).ToArray();
            foreach (var prototype in _required)
                if (!_given.Contains(prototype))
                    throw new ConsoleHelpAsException("Missing option: " + prototype);
            if (AdditionalArgumentsCount.HasValue && remaining.Length != AdditionalArgumentsCount.Value)
                throw new ConsoleHelpAsException(string.Format("Wrong number of arguments: expected {0}, got {1}.",
                    AdditionalArgumentsCount.Value, remaining.Length));
            return remaining;
        }

        internal void WriteHelp(TextWriter console)
        {
            console.WriteLine();
            console.WriteLine("'{0}' - {1}", Command, OneLineDescription);
            console.WriteLine();
            console.WriteLine("Expected usage: {0} <options> {1}", Command, AdditionalArgumentsHelpText);
            Options.WriteOptionDescriptions(console);
        }
    }

    /// <summary>
    /// Thrown by a command to stop with a message and its help, as for a wrong use of its options.
    /// </summary>
    public class ConsoleHelpAsException : Exception
    {
        public ConsoleHelpAsException(string message) : base(message)
        {
        }
    }
}
