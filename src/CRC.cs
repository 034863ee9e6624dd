/*
 * Computes a 16-bit CRC that starts from 0xFFFF and processes each byte least-significant bit
 * first against the reflected polynomial 0xA001. The overloads differ only in how many bytes they
 * read and whether the result's two bytes are swapped.
 */
using System;
using System.Windows.Forms;
namespace PD_GUI
{
    static class CRC
    {
        /// <summary>
        /// Covers the whole array; an empty array returns the initial 0xFFFF.
        /// </summary>
        public static UInt16 CRC16(byte[] pDataBytes)
        {
            UInt16 wCRCIn = 0xFFFF;
            UInt16 wPoly = 0xA001; // in reverse

            for (int i = 0; i < pDataBytes.Length; i++)
            {
                wCRCIn ^= pDataBytes[i];

                for (int j = 0; j < 8; j++)
                {
                    // The bit about to be shifted out decides whether the polynomial is folded in
                    // after the right shift.
                    if ((wCRCIn & 0x01) == 0x01)
                    {
                        wCRCIn = (UInt16)(wCRCIn >> 1);
                        wCRCIn ^= wPoly;
                    }
                    else
                    {
                        wCRCIn = (UInt16)(wCRCIn >> 1);
                    }
                }
            }
            return (wCRCIn);
        }
        /// <summary>
        /// Reads only the first lens bytes; lens above the array length throws
        /// IndexOutOfRangeException, and lens of zero or less returns 0xFFFF.
        /// </summary>
        public static UInt16 CRC16(byte[] pDataBytes, int lens)
        {
            UInt16 wCRCIn = 0xFFFF;
            UInt16 wPoly = 0xA001; // in reverse

            for (int i = 0; i < lens; i++)
            {
                wCRCIn ^= pDataBytes[i];

                for (int j = 0; j < 8; j++)
                {
                    if ((wCRCIn & 0x01) == 0x01)
                    {
                        wCRCIn = (UInt16)(wCRCIn >> 1);
                        wCRCIn ^= wPoly;
                    }
                    else
                    {
                        wCRCIn = (UInt16)(wCRCIn >> 1);
                    }
                }
            }
            return (wCRCIn);
        }
        public static UInt16 CRC16_M(byte[] pDataBytes, int lens)
        {
            UInt16 wCRCIn = 0xFFFF;
            UInt16 wPoly = 0xA001; // in reverse

            for (int i = 0; i < lens; i++)
            {
                wCRCIn ^= pDataBytes[i];

                for (int j = 0; j < 8; j++)
                {
                    if ((wCRCIn & 0x01) == 0x01)
                    {
                        wCRCIn = (UInt16)(wCRCIn >> 1);
                        wCRCIn ^= wPoly;
                    }
                    else
                    {
                        wCRCIn = (UInt16)(wCRCIn >> 1);
                    }
                }
            }

            // Swaps the two bytes, so 0x1234 becomes 0x3412.
            return (UInt16)((((wCRCIn) & 0xff) << 8) + ((wCRCIn >> 8) & 0xff));
        }
    }
}
