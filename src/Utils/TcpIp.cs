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
                byte[] buffer = new byte[4096];
                int offset = 0;
                int totalBytesRead = 0;
                while (totalBytesRead < 2)                     
                {
                    // Reads no further than the header, so a following message stays in the stream.
                    int bytesRead = await stream.ReadAsync(buffer, offset, 2 - offset);
                    if (bytesRead == 0)
                    {
                        return string.Empty;
                    }
                    
                    totalBytesRead += bytesRead;
                    offset += bytesRead;
                }

                // Read the message using the length from the leading 2-byte header
                int msgLength = (buffer[1] << 8) + buffer[0];
                // The header is little-endian: bytes 0x05 0x01 give 1*256+5 = 261. The buffer
                // grows past 4096 bytes when length plus header needs more room.
                if (buffer.Length < msgLength + 2)
                {
                    Array.Resize(ref buffer, msgLength + 2);
                }
                while (totalBytesRead - 2 < msgLength)
                {
                    int bytesRead = await stream.ReadAsync(buffer, offset, msgLength + 2 - offset);
                    if (bytesRead == 0)
                    {
                        return string.Empty;
                    }
                    totalBytesRead += bytesRead;
                    offset += bytesRead;
                }

                return Encoding.UTF8.GetString(buffer, 2, totalBytesRead - 2);
            }
            else
            {
                byte[] bytes = new byte[4096];
                // Without framing, one read of up to 4096 bytes is taken as the whole message, and
                // reading 0 bytes gives an empty string.
                int bytesRead = await stream.ReadAsync(bytes, 0, bytes.Length);
                return Encoding.UTF8.GetString(bytes, 0, bytesRead);
            }
        }

        public static async Task WriteAsync(System.IO.Stream stream, string message, int headerType)
        {
            byte[] messageBytes = Encoding.UTF8.GetBytes(message);
            if (headerType == 1)
            {
                // The low byte goes first, in the order ReadAsync reassembles it. A 300-byte
                // message gets header 0x2C 0x01.
                byte[] frame = new byte[messageBytes.Length + 2];

                // Write header first (the message length)
                frame[0] = (byte)(messageBytes.Length & 0xFF);
                frame[1] = (byte)(messageBytes.Length >> 8);

                // Then write the actual message
                Array.Copy(messageBytes, 0, frame, 2, messageBytes.Length);
                await stream.WriteAsync(frame, 0, messageBytes.Length + 2);
            }
            else
            {
                await stream.WriteAsync(messageBytes, 0, messageBytes.Length);
            }
        }
    }
}
