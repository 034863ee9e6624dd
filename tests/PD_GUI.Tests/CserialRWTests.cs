/*
 * Exercises open, single and multiple register writes, and reads over the serial line named by
 * MODBUS_PORT. The tests check the exact request bytes, the received byte counts and the -1
 * timeout result. xUnit builds a new instance for each test, so each test gets its own port and
 * buffers, and Dispose closes the port afterward.
 */
using System;
using System.IO.Ports;
using pd_gui;
using Xunit;

namespace PD_GUI.Tests
{
    // Runs through stubs/run.sh, which sets MODBUS_PORT to the stand-in line to the stand-in device.
    public class CserialRWTests : IDisposable
    {
        SerialPort port = new SerialPort(Environment.GetEnvironmentVariable("MODBUS_PORT"), 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 1000 };
        byte[] send_buf = new byte[64];
        byte[] rec_buf = new byte[64];
        int w_re, r_re;

        public void Dispose()
        {
            port.Close();
        }

        [Fact]
        public void Open_ReturnsZeroWhenOpenAndOneOnMissingPort()
        {
            Assert.Equal(0, CserialRW.open(ref port));
            // A second open on a port that is already open still returns 0.
            Assert.Equal(0, CserialRW.open(ref port));

            SerialPort missing = new SerialPort("/dev/no-such-port");
            Assert.Equal(1, CserialRW.open(ref missing));
        }

        [Fact]
        public void RegWrite_SendsFunction06AndGetsEcho()
        {
            CserialRW.open(ref port);
            CserialRW.regWrite(ref port, 1, 5, 1234, ref send_buf, ref rec_buf, ref w_re, ref r_re);

            // 1234 is 0x04D2, so the frame is id, function 06, address 0005, value 04D2 and two
            // CRC bytes, which the device echoes back.
            Assert.Equal("01 06 00 05 04 D2 1B 56 ", CserialRW.byteToHex(send_buf, 8));
            Assert.Equal(0, w_re);
            Assert.Equal(8, r_re);
            Assert.Equal("01 06 00 05 04 D2 1B 56 ", CserialRW.byteToHex(rec_buf, 8));
        }

        [Fact]
        public void RegMultiWrite_ThenRegRead_ReturnsValues()
        {
            CserialRW.open(ref port);
            CserialRW.regMultiWrite(ref port, 1, 10, 3, new UInt16[] { 7, 8, 9 }, ref send_buf, ref rec_buf, ref w_re, ref r_re);
            Assert.Equal(8, r_re);

            CserialRW.regRead(ref port, 1, 10, 3, ref send_buf, ref rec_buf, ref w_re, ref r_re);
            // The reply is id, function, byte count 6, three values and a CRC, making 11 bytes;
            // the check skips the CRC.
            Assert.Equal(11, r_re);
            Assert.Equal("01 03 06 00 07 00 08 00 09 ", CserialRW.byteToHex(rec_buf, 9));
        }

        [Fact]
        public void RegRead_UnservedSlave_TimesOut()
        {
            CserialRW.open(ref port);
            CserialRW.regRead(ref port, 2, 0, 1, ref send_buf, ref rec_buf, ref w_re, ref r_re);
            Assert.Equal(-1, r_re);
        }
    }
}
