/*
 * Reads branch flags and up to two positional arguments, then Run rejects conflicting flags and
 * picks one action on the store from Program.GetPRIROVIK: list every branch, remove the named one,
 * or create one at a start point. Listing and creation both print through one formatter that shows
 * the branch's latest commit, and removal prints a confirmation.
 */
using System;

using prirovik.utils;
using ManyConsole;

namespace prirovik.dbfscmd
{
    public class BranchCommand : ConsoleCommand
    {
        bool _list;
        string _user;
        bool _remove;

        public BranchCommand()
        {
            SkipsCommandSummaryBeforeRunning();

            IsCommand("branch", "Operations with branches.");

            // The option's value is null only when the flag is absent, so giving --list sets this
            // to true.
            HasOption("list", "list branches", v => _list = v != null);
            // When creating, _user may still be null here, since --user is optional and goes to
            // CreateBranch as is.
            HasOption("user=", "provide user name", v => _user = v);
            HasOption("remove", "remove specified branch", v => _remove = v != null);

            // The positional count is not checked here, so Run does its own checks before
            // indexing.
            AllowsAnyAdditionalArguments("<branch-name> <start-point>");
        }
        public override int Run(string[] remainingArguments)
        {
            _checkArguments(remainingArguments);

            PRIROVIK prirovik = Program.GetPRIROVIK();

            // Listing is also the default when no branch name is given.
            if(_list || remainingArguments.Length == 0)
            {
                foreach (var branch in prirovik.ListBranches())
                    _print(branch);
            }
            else if (_remove)
            {
                // A name is present here, because --remove with no arguments takes the listing
                // branch above.
                string name = remainingArguments[0];
                prirovik.RemoveBranch(name);

                Console.WriteLine("Branch {0} has been removed", name);
            }
            else
            {
                string name = remainingArguments[0];
                // Creating a branch needs both a name and a start point.
                if (remainingArguments.Length < 2)
                    throw new ConsoleHelpAsException("two arguments required: <branch-name> <start-point>");
                string start_point = remainingArguments[1];
                _print(prirovik.CreateBranch(name, _user, start_point));
            }

            return 0;
        }

        void _checkArguments(string[] remainingArguments)
        {
            // For example, --list with --remove gives 2 and throws, while no flags give 0 and
            // pass.
            int count = 0;

            if (_list) count++;
            // --user counts as the create command, so it cannot be combined with --list or
            // --remove.
            if (!String.IsNullOrEmpty(_user)) count++;
            if (_remove) count++;

            if (count > 1)
                throw new ConsoleHelpAsException("only single command (--user, --list and --remove) allowed at the same time");
        }

        void _print(Branch branch)
        {
            // Fixed-width columns, e.g. name padded to 20 and revision to 4 characters.
            Console.WriteLine("{0,-20} # rev.{1,-4} {2,-20} # created by {3}",
                branch.Name, branch.LatestCommit.Id, branch.LatestCommit.UserName, branch.UserName);
        }
    }
}
