/*
 * Prints commit history for a branch, or for one file or folder on that branch when a virtual path
 * is given, as a git-like block per commit. Run picks one of three store queries by whether a path
 * was given and whether it ends in '/', then materialises the sequence into a list and hands it to
 * m_printLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using prirovik.utils;
using ManyConsole;

namespace prirovik.dbfscmd
{
    public class LogCommand : ConsoleCommand
    {
        string m_branch;
        int m_max_count;
        /// <summary>
        /// Only the whole-branch query uses this offset; the file and folder queries pass max_count
        /// alone.
        /// </summary>
        int m_start;

        public LogCommand()
        {
            // Zero is passed to the store as is; how 0 is treated depends on PRIROVIK.
            m_max_count = 0; // default value
            m_start = 0; // default value
            
            SkipsCommandSummaryBeforeRunning();
            IsCommand("log", "");

            HasRequiredOption("b|branch=", "provide branch name", v => m_branch = v);
            HasOption<int>("max-count=", "limit output to N latest commits", v => m_max_count = v);
            HasOption<int>("start=", "only for 'log for all'", v => m_start = v);
            
            AllowsAnyAdditionalArguments("[virtual-path]");
        }
        public override int Run(string[] remainingArguments)
        {
            PRIROVIK prirovik = Program.GetPRIROVIK();

            // Only the first extra argument is read; any further ones are ignored.
            string virtual_path = remainingArguments.Length >= 1 ? remainingArguments[0] : null;

            IEnumerable<Commit> log;
            
            if (String.IsNullOrEmpty(virtual_path))
            {
                // log for branch
                log = prirovik.GetLog(m_branch, m_start, m_max_count);
            }
            else
            {
                // log for file
                if (String.IsNullOrEmpty(m_branch))
                    throw new ConsoleHelpAsException("branch must be known for certain path");

                // A trailing '/' selects folder history, e.g. "src/" versus "src/a.cs".
                if (virtual_path.EndsWith("/"))
                    log = prirovik.GetLogForFolder(virtual_path, m_branch, max_count: m_max_count);
                else
                    log = prirovik.GetLogForFile(virtual_path, m_branch, max_count: m_max_count);
            }

            m_printLog(log.ToList());

            return 0;
        }

        void m_printLog(List<Commit> log)
        {
            for(int i = 0; i < log.Count; i++)
            {
                Commit c = log[i];

                // A blank line separates entries, with none before the first or after the last.
                if(i != 0) Console.WriteLine();
                Console.WriteLine("commit {0}\nAuthor: {1}\nDate:   {2}\n\n    {3}", 
                    c.Id, c.UserName, c.Date, c.Message);
            }
        }
    }
}
