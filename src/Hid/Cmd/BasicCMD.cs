/*
 * Builds 64-byte feature reports whose first eight bytes are a command header and whose payload
 * starts at byte 8, and sends them through IO.SetFeature. The read methods send the header, then
 * call IO.GetFeature into the same buffer. They accept the reply only if its first eight bytes
 * match the header that was sent, and take the payload from byte 8. Every transfer opens and
 * closes the device again inside IO, so a read costs two opens.
 */
using Hid.Api;
using System;

namespace Hid.Cmd
{
    public class BasicCMD
    {
        public static bool Write(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7, byte cmd8 = 0, byte cmd9 = 0, byte cmd10 = 0, byte cmd11 = 0, byte cmd12 = 0, byte cmd13 = 0, byte cmd14 = 0, byte cmd15 = 0)
        {
            // Bytes 16 to 63 stay zero. The buffer is 64 bytes whatever the device's feature
            // length is.
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;
            feaBUffer[8] = cmd8;
            feaBUffer[9] = cmd9;
            feaBUffer[10] = cmd10;
            feaBUffer[11] = cmd11;
            feaBUffer[12] = cmd12;
            feaBUffer[13] = cmd13;
            feaBUffer[14] = cmd14;
            feaBUffer[15] = cmd15;

            return IO.SetFeature(devicePath, feaBUffer);
        }

        /// <summary>
        /// Sends the caller's array unchanged, so its size and header layout are the caller's
        /// concern.
        /// </summary>
        public static bool Write(string devicePath, byte[] featureData)
        {
            return IO.SetFeature(devicePath, featureData);
        }
        public static bool Write(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7, byte[] data)
        {
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;

            // Payload goes at offset 8. Buffer.BlockCopy throws if data has more than 56 bytes, or
            // if data is null.
            Buffer.BlockCopy(data, 0, feaBUffer, 8, data.Length);

            return IO.SetFeature(devicePath, feaBUffer);
        }
        /// <summary>
        /// Sends featureData and then reads the reply into the same array, so the caller's array
        /// ends up holding the reply even when the header check fails.
        /// </summary>
        public static bool WriteThenVerifyCommand(string devicePath, byte[] featureData)
        {
            // The header is copied before the transfer because GetFeature overwrites featureData
            // in place.
            byte[] sentHeader = new byte[8];
            Buffer.BlockCopy(featureData, 0, sentHeader, 0, sentHeader.Length);

            if(!IO.SetFeature(devicePath, featureData))
                return false;
            if (!IO.GetFeature(devicePath, featureData))
                return false;

            for(int i = 0; i < sentHeader.Length;i++)
            {
                if (featureData[i] != sentHeader[i])
                    return false;
            }
            return true;
        }

        public static bool WriteUnmanagedStruct(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7, object structure)
        {
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;

            // The converted struct must fit in 56 bytes; BlockCopy throws otherwise.
            byte[] data = Utils.StructToBytes(structure);

            Buffer.BlockCopy(data, 0, feaBUffer, 8, data.Length);

            return IO.SetFeature(devicePath, feaBUffer);
        }

        public static bool WriteData(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7, uint Data)
        {
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;

            // BitConverter uses machine byte order. On a little-endian machine, 0x12345678 becomes
            // bytes 78 56 34 12 at offsets 8 to 11.
            byte[] data = BitConverter.GetBytes(Data);

            Buffer.BlockCopy(data, 0, feaBUffer, 8, data.Length);

            return IO.SetFeature(devicePath, feaBUffer);
        }

        public static bool WriteData(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7, uint[] Data)
        {
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;

            // Copies four bytes per element, so at most 14 values (56 bytes) fit after the header.
            Buffer.BlockCopy(Data, 0, feaBUffer, 8, Data.Length * 4);

            return IO.SetFeature(devicePath, feaBUffer);
        }

        /// <summary>
        /// Returns only reply byte 8 through Data; Data is left unchanged when any step fails or
        /// the echoed header differs.
        /// </summary>
        public static bool ReadData(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7 , ref byte Data)
        {
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;

            // The header is kept apart because feaBUffer is reused for the reply and overwritten
            // by GetFeature.
            byte[] sentHeader = new byte[8];

            Buffer.BlockCopy(feaBUffer, 0, sentHeader, 0, sentHeader.Length);

            if (!IO.SetFeature(devicePath, feaBUffer))
                return false;

            if (!IO.GetFeature(devicePath, feaBUffer))
                return false;

            // A reply whose first eight bytes differ from the request is treated as failure, even
            // though GetFeature itself succeeded.
            for (int i = 0; i < sentHeader.Length; i++)
            {
                if (feaBUffer[i] != sentHeader[i])
                    return false;
            }
            Data = feaBUffer[8];

            return true;
        }

        /// <summary>
        /// Behaves the same as WriteThenVerifyCommand: featureData is sent, replaced by the reply,
        /// and checked against its own first eight bytes.
        /// </summary>
        public static bool Read(string devicePath, byte[] featureData)
        {
            byte[] sentHeader = new byte[8];
            Buffer.BlockCopy(featureData, 0, sentHeader, 0, sentHeader.Length);
            
            if (!IO.SetFeature(devicePath, featureData))
                return false;
           

            if (!IO.GetFeature(devicePath, featureData))
                return false;


            for (int i = 0; i < sentHeader.Length; i++)
            {
                if (featureData[i] != sentHeader[i])
                    return false;
            }

            return true;
        }

        public static bool ReadData(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7, ref uint Data)
        {
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;

            byte[] sentHeader = new byte[8];

            Buffer.BlockCopy(feaBUffer, 0, sentHeader, 0, sentHeader.Length);

            if (!IO.SetFeature(devicePath, feaBUffer))
                return false;


            if (!IO.GetFeature(devicePath, feaBUffer))
                return false;


            for (int i = 0; i < sentHeader.Length; i++)
            {
                if (feaBUffer[i] != sentHeader[i])
                    return false;
            }
            // Reads reply bytes 8 to 11 in machine byte order, the reverse of WriteData.
            Data = BitConverter.ToUInt32(feaBUffer, 8);

            return true;
        }

        public static bool ReadData(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7, uint[] Data)
        {
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;

            byte[] sentHeader = new byte[8];

            Buffer.BlockCopy(feaBUffer, 0, sentHeader, 0, sentHeader.Length);

            if (!IO.SetFeature(devicePath, feaBUffer))
                return false;


            if (!IO.GetFeature(devicePath, feaBUffer))
                return false;


            for (int i = 0; i < sentHeader.Length; i++)
            {
                if (feaBUffer[i] != sentHeader[i])
                    return false;
            }
            // Fills the caller's array from reply byte 8, four bytes per element. More than 14
            // elements would read past the 64-byte buffer and throw.
            Buffer.BlockCopy(feaBUffer, 8, Data, 0, Data.Length * 4);
            return true;
        }

        /// <summary>
        /// Data must already be allocated, because its length decides how many reply bytes are
        /// copied from offset 8. The ref is never pointed at a new array.
        /// </summary>
        public static bool ReadData(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7, ref byte[] Data)
        {
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;

            byte[] sentHeader = new byte[8];

            Buffer.BlockCopy(feaBUffer, 0, sentHeader, 0, sentHeader.Length);

            if (!IO.SetFeature(devicePath, feaBUffer))
                return false;


            if (!IO.GetFeature(devicePath, feaBUffer))
                return false;


            for (int i = 0; i < sentHeader.Length; i++)
            {
                if (feaBUffer[i] != sentHeader[i])
                    return false;
            }
            // At most 56 bytes can be copied here; a longer Data array makes BlockCopy throw.
            Buffer.BlockCopy(feaBUffer, 8, Data, 0, Data.Length);
            return true;
        }

        /// <summary>
        /// The target type comes from the runtime type of the object passed in, so structure must
        /// not be null. On success the ref is replaced by a new object built from reply byte 8 on.
        /// </summary>
        public static bool ReadUnmanagedStruct(string devicePath, byte cmd0, byte cmd1, byte cmd2, byte cmd3, byte cmd4, byte cmd5, byte cmd6, byte cmd7, ref object structure)
        {
            byte[] feaBUffer = new byte[64];

            feaBUffer[0] = cmd0;
            feaBUffer[1] = cmd1;
            feaBUffer[2] = cmd2;
            feaBUffer[3] = cmd3;
            feaBUffer[4] = cmd4;
            feaBUffer[5] = cmd5;
            feaBUffer[6] = cmd6;
            feaBUffer[7] = cmd7;

            byte[] sentHeader = new byte[8];

            Buffer.BlockCopy(feaBUffer, 0, sentHeader, 0, sentHeader.Length);

            if (!IO.SetFeature(devicePath, feaBUffer))
                return false;


            if (!IO.GetFeature(devicePath, feaBUffer))
                return false;


            for (int i = 0; i < sentHeader.Length; i++)
            {
                if (feaBUffer[i] != sentHeader[i])
                    return false;
            }
            structure = Utils.BytesToStruct(feaBUffer, 8,structure.GetType());
            return true;
        }

    }
}
