/*
 * Builds a random lowercase hex string: the text of a new Guid is hashed with SHA-256, and the
 * first 15 hex digits are kept.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace WelsaTro.Operations
{
    public static class BarcodeOperation
    {
        /// <summary>
        /// Hashes a new Guid, so every call returns a fresh 15 hex characters.
        /// </summary>
        public static string CreateBarcode()
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(System.Guid.NewGuid().ToString()));
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, so the 32-byte hash yields 64
                    // characters, of which 15, or 60 bits, survive.
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString().Substring(0, 15);

            }
        }
    }
}
