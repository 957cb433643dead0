/*
 * Carries a file's name, type, raw bytes and stored length.
 */
namespace WelsaTro.Types
{
    public struct Image
    {
        public string FileName;
        public string FileType;
        public byte[] Bytes;
        public long ByteLength;
    }
}
