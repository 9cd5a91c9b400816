/*
 * Converts between marshalled structures and byte arrays through a temporary unmanaged buffer, and
 * writes 32-bit values into byte arrays low byte first.
 */
using System;
using System.Runtime.InteropServices;



namespace Hid
{
    internal class Utils
    {
        public static byte[] StructToBytes(object structure)
        {
            // The buffer is sized by the marshalled layout, not the managed one. It is freed in
            // finally even when marshalling throws.
            int size = Marshal.SizeOf(structure);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static object BytesToStruct(byte[] bytes, int StartIndex, Type structType)
        {
            int size = Marshal.SizeOf(structType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // Exactly Marshal.SizeOf(structType) bytes are copied from StartIndex, so the
                // array must hold that many bytes past it.
                Marshal.Copy(bytes, StartIndex, buffer, size);
                return Marshal.PtrToStructure(buffer, structType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }


        public static void SetByteArrayWithUINT(byte[] bytes, UInt32 ArrayIndex, UInt32 Data)
        {

            // Little-endian: 0x12345678 is stored as 0x78, 0x56, 0x34, 0x12 at ArrayIndex through
            // ArrayIndex + 3.
            bytes[ArrayIndex] = (byte)(Data & 0xFF);
            bytes[ArrayIndex + 1] = (byte)((Data >> 8) & 0xFF);
            bytes[ArrayIndex + 2] = (byte)((Data >> 16) & 0xFF);
            bytes[ArrayIndex + 3] = (byte)((Data >> 24) & 0xFF);
        }
    }
}
