/*
 * Registers FileManager with the Xamarin.Forms dependency service. SaveFile writes a byte array to
 * a path through a Java file stream and reports success as true and failure as false, without
 * throwing.
 */
using MobileTimesheet.Interfaces;
using Java.IO;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(MobileTimesheet.Droid.Implementation.FileManager))]
namespace MobileTimesheet.Droid.Implementation
{
    public class FileManager : IFileManager
    {
        public bool SaveFile(byte[] data, string filePath)
        {
            try
            {
                using(FileOutputStream fos = new FileOutputStream(filePath))
                {
                    fos.Write(data);
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception while opening or writing the file yields false; the using block
                // has already closed the stream.
                return false;
            }
        }
    }
}
