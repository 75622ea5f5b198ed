/*
 * Abstraction for writing a byte array to a file path, returning a bool.
 */
namespace MobileTimesheet.Interfaces
{
    public interface IFileManager
    {
        bool SaveFile(byte[] data, string filePath);
    }
}
