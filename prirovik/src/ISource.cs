namespace prirovik
{
    /// <summary>
    /// Where a copy takes its content from: a path on a branch or at a commit, made by
    /// CreateCommit.Source.
    /// </summary>
    public interface ISource
    {
    }

    /// <summary>
    /// A source made from a File that was read from the store.
    /// </summary>
    public interface IFileSource : ISource
    {
    }

    /// <summary>
    /// A source made from a Folder that was read from the store.
    /// </summary>
    public interface IDirectorySource : ISource
    {
    }
}
