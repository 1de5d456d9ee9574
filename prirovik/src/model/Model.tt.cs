/*
 * Declares the callback that opens a content stream for a path.
 */
using prirovik.model;

namespace prirovik.model
{
    public delegate System.IO.Stream AsyncStream(string path);
}
