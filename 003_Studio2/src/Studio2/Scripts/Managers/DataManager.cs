/*
 * Declares a name contract and a directory abstraction that returns file and directory info for a
 * path.
 */
namespace Jalvorix
{
    public interface INameable
    {
        string Name { get; }
    }

    public interface IStudioDirectory
    {
        System.IO.FileInfo[] GetFiles(string path);
        System.IO.DirectoryInfo[] GetDirectories(string path);
    }
}
