/*
 * Checks the CRC routines, including the length-limited overloads, against the Modbus check value
 * for ASCII "123456789", and checks the hex formatter.
 */
using System.Text;
using pd_gui;
using PD_GUI;
using Xunit;

namespace PD_GUI.Tests
{
    public class CRCTests
    {
        [Fact]
        public void CRC16_GivesModbusCheckValue()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            byte[] longer = Encoding.ASCII.GetBytes("123456789XYZ");

            Assert.Equal(0x4B37, CRC.CRC16(data));
            Assert.Equal(0x4B37, CRC.CRC16(longer, 9));
            // CRC16_M gives the same checksum with its two bytes swapped.
            Assert.Equal(0x374B, CRC.CRC16_M(longer, 9));
        }

        [Fact]
        public void ByteToHex_FormatsFirstLensBytes()
        {
            Assert.Equal("01 AB ", CserialRW.byteToHex(new byte[] { 0x01, 0xAB, 0xFF }, 2));
        }
    }
}
