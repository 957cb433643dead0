/*
 * Reads a whole file into an Image that holds its bytes and length, its extension as FileInfo
 * reports it with the leading dot, and its name.
 */
using WelsaTro.Types;
using System;
using System.IO;

namespace WelsaTro.FileApi
{
    public class ImageFile
    {
        public static Image LoadFile(string FilePath)
        {
            // A missing file throws here, outside the try. Only errors raised inside the try are
            // printed and give an empty Image.
            using (var fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                using (var sr = new BinaryReader(fs))
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(FilePath);
                        // The length comes from FileInfo and is passed to ReadBytes as an int, so
                        // the whole file is read in one call.
                        long fileLen = fileInfo.Length;
                        return new Image{
                            Bytes = sr.ReadBytes((int)fileLen),
                            ByteLength = fileLen,
                            FileType = fileInfo.Extension,
                            FileName = fileInfo.Name
                        };
                    }
                    catch (Exception Err)
                    {
                        Console.WriteLine(Err);
                        return new Image();
                    }
                }
            }
        }
    }
}
