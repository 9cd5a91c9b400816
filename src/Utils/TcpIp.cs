/*
 * Sends and receives UTF-8 text over a stream in one of two framings chosen by headerType. When it
 * is 1, each message carries a 2-byte little-endian length before its bytes. Any other value
 * writes raw bytes and reads whatever a single read call returns. Both ends of a connection must
 * pass the same headerType.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Security;

namespace Utils
{
    class TcpIp
    {
        /// <summary>
        /// With framing, this reads until the 2-byte header has arrived, then until the whole
        /// payload has arrived, and decodes from offset 2. A stream that closes early gives an
        /// empty string.
        /// </summary>
        public static async Task<string> ReadAsync(System.IO.Stream stream, int headerType)
        {
            if (headerType == 1)
            {
                byte[] bytes1 = new byte[4096];
                int offset = 0;
                int totalBytesRead = 0;
                while (totalBytesRead < 2)                     
                {
                    // Reads no further than the header, so a following message stays in the stream.
                    int bytesRead = await stream.ReadAsync(bytes1, offset, 2 - offset);
                    if (bytesRead == 0)
                    {
                        return string.Empty;
                    }
                    
                    totalBytesRead += bytesRead;
                    offset += bytesRead;
                }

                // Read the message using the length from the leading 2-byte header
                int msgLength = (bytes1[1] << 8) + bytes1[0];
                // The header is little-endian: bytes 0x05 0x01 give 1*256+5 = 261. The buffer
                // grows past 4096 bytes when length plus header needs more room.
                if (bytes1.Length < msgLength + 2)
                {
                    Array.Resize(ref bytes1, msgLength + 2);
                }
                while (totalBytesRead - 2 < msgLength)
                {
                    int bytesRead = await stream.ReadAsync(bytes1, offset, msgLength + 2 - offset);
                    if (bytesRead == 0)
                    {
                        return string.Empty;
                    }
                    totalBytesRead += bytesRead;
                    offset += bytesRead;
                }

                return Encoding.UTF8.GetString(bytes1, 2, totalBytesRead - 2);
            }
            else
            {
                byte[] bytes = new byte[4096];
                // Without framing, one read of up to 4096 bytes is taken as the whole message, and
                // reading 0 bytes gives an empty string.
                int _bytesRead = await stream.ReadAsync(bytes, 0, bytes.Length);
                return Encoding.UTF8.GetString(bytes, 0, _bytesRead);
            }
        }

        public static async Task WriteAsync(System.IO.Stream stream, string message, int headerType)
        {
            byte[] bytes1 = Encoding.UTF8.GetBytes(message);
            if (headerType == 1)
            {
                // The low byte goes first, in the order ReadAsync reassembles it. A 300-byte
                // message gets header 0x2C 0x01.
                byte[] bytes = new byte[bytes1.Length + 2];

                // Write header first (the message length)
                bytes[0] = (byte)(bytes1.Length & 0xFF);
                bytes[1] = (byte)(bytes1.Length >> 8);

                // Then write the actual message
                Array.Copy(bytes1, 0, bytes, 2, bytes1.Length);
                await stream.WriteAsync(bytes, 0, bytes1.Length + 2);
            }
            else
            {
                await stream.WriteAsync(bytes1, 0, bytes1.Length);
            }
        }
    }
}
