/*
 * Command-line tool that opens a serial port at 9600 baud, 8N1, and writes one or more 16-bit
 * values to consecutive registers of a device. It then reads the same span back and prints the
 * sent and received frames in hex.
 */
using System;
using System.IO.Ports;
using System.Linq;
using pd_gui;

// Usage: example PORT ID ADDR VALUE [VALUE ...]: writes the values to the registers from ADDR on,
// reads them back, and prints each frame.
static class Program
{
    static int Main(string[] args)
    {
        SerialPort port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 1000 };
        UInt16 id = UInt16.Parse(args[1]);
        UInt16 addr = UInt16.Parse(args[2]);
        UInt16[] values = args.Skip(3).Select(UInt16.Parse).ToArray();
        byte[] send_buf = new byte[256];
        byte[] rec_buf = new byte[256];
        int w_re = 0, r_re = 0;

        // open reports failure as 1, as the tests check with a missing port.
        if (CserialRW.open(ref port) == 1)
        {
            Console.WriteLine("cannot open " + args[0]);
            return 1;
        }

        if (values.Length == 1)
        {
            CserialRW.regWrite(ref port, id, addr, values[0], ref send_buf, ref rec_buf, ref w_re, ref r_re);
        }
        else
        {
            CserialRW.regMultiWrite(ref port, id, addr, (UInt16)values.Length, values, ref send_buf, ref rec_buf, ref w_re, ref r_re);
        }
        // Request length is 8 bytes for a single write and 9 + 2n for a multi write, so three
        // values print 15 bytes.
        Console.WriteLine("write sent: " + CserialRW.byteToHex(send_buf, values.Length == 1 ? 8 : 9 + 2 * values.Length));
        // r_re is -1 on timeout, so clamping it to 0 prints an empty hex string.
        Console.WriteLine("write got:  " + CserialRW.byteToHex(rec_buf, Math.Max(r_re, 0)) + "(w_re " + w_re + ", r_re " + r_re + ")");

        CserialRW.regRead(ref port, id, addr, (UInt16)values.Length, ref send_buf, ref rec_buf, ref w_re, ref r_re);
        Console.WriteLine("read sent:  " + CserialRW.byteToHex(send_buf, 8));
        Console.WriteLine("read got:   " + CserialRW.byteToHex(rec_buf, Math.Max(r_re, 0)) + "(w_re " + w_re + ", r_re " + r_re + ")");
        port.Close();
        return 0;
    }
}
