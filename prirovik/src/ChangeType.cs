/*
 * Lists the kinds of change a file revision can record, numbered from zero.
 */
namespace prirovik {
    public enum ChangeType
    {
        UPDATE = 0,
        ADD,
        DELETE,
        COPY,
        RENAME,
        RENAMED
    };
}
