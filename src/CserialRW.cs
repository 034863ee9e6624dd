/*
 * Builds and exchanges Modbus RTU frames over a serial port: single-register write (0x06),
 * multi-register write (0x10) and holding-register read (0x03). Each register helper zeroes both
 * buffers, packs the request big-endian, appends the CRC from CRC.CRC16_M, clears stale input,
 * then calls write and read. Their return value is always 0; the real outcome goes back through
 * w_re and r_re. The port must already be opened with open.
 */
using System;
using System.IO.Ports;
using System.Threading;
using PD_GUI;


namespace pd_gui
{
   public static class CserialRW
   {
       /// <summary>
       /// Returns 0 if the port is open afterwards, whether it was already open or not, and 1 on an
       /// IOException; other exceptions propagate.
       /// </summary>
       public static int open(ref SerialPort serialPort)
       {
           try
           {
               if (!serialPort.IsOpen)
               {
                   serialPort.Open();
               }
           }
           catch (System.IO.IOException)
           {
               return 1;
           }
           return 0;
       }
       /// <summary>
       /// Gathers exactly count bytes into re_buffer, one partial Read at a time, for at most 100
       /// attempts with a 10 ms pause after each short one. Returns count on success, -1 on a read
       /// timeout, and 0 if the attempts run out, so 0 also means failure.
       /// </summary>
       public static int read(ref SerialPort serialPort, ref byte[] re_buffer, int count)
       {
           int total = 0;
           int tries = 0;

           try
           {
               while (tries++ < 100)
               {
                   total += serialPort.Read(re_buffer, total, count - total);
                   if (total < count)
                   {
                       Thread.Sleep(10);
                   }
                   else
                   {
                       return total;
                   }
               }
           }
           catch (System.TimeoutException)
           {
               return -1;
           }

           return 0;
       }
       /// <summary>
       /// Returns 0 on success and -1 on an IOException.
       /// </summary>
       public static int write(ref SerialPort serialPort, byte[] send_buf, int count)
       {
           try
           {
               serialPort.Write(send_buf, 0, count);
           }
           catch (System.IO.IOException)
           {
               return -1;
           }

           return 0;
       }

       /// <summary>
       /// Formats the first lens bytes as uppercase hex pairs, each followed by a space, so {0x01,
       /// 0xAB} gives "01 AB ". lens must not exceed value.Length.
       /// </summary>
       public static string byteToHex(byte[] value, int lens)
       {
           string msg = "";
           for (int i = 0; i < lens; i++)
           {
               msg = msg + value[i].ToString("X2") + " ";
           }

           return msg;
       }

      /// <summary>
      /// Both buffers need at least 8 bytes. The reply expected for 0x06 is an 8-byte echo of the
      /// request.
      /// </summary>
      public static int regWrite(ref SerialPort serialPort, UInt16 id, UInt16 addr, UInt16 value, ref byte[] send_buf, ref byte[] rec_buf, ref int w_re, ref int r_re)
      {
          Array.Clear(send_buf, 0, send_buf.Length);
          Array.Clear(rec_buf, 0, rec_buf.Length);

          send_buf[0] = (byte)id; //从机地址
          send_buf[1] = 0x06;     //06为写单个保持寄存器，0x10为写多个保持寄存器          
          send_buf[2] = (byte)(addr >> 8); //要写的其实地址高字节，对应MODBUS标准协议的3~6字节
          send_buf[3] = (byte)(addr & 0xff);  //要写的其实地址低字节		
          send_buf[4] = (byte)(value >> 8);    //写值高字节每个地址占2个字节，这两个字节代表1个寄存器的值，对应MODBUS标准协议的7~10字节
          send_buf[5] = (byte)(value & 0xff);     //写值低字节                                                                                                                         
          // The CRC covers only the six bytes before it, so it must be computed after they are
          // filled.
          UInt16 crc = CRC.CRC16_M(send_buf, 6);
          
          send_buf[6] = (byte)(crc >> 8);       // 对应MODBUS标准协议的11~12字节
          send_buf[7] = (byte)(crc & 0xff);  //modbus要求先发送低字节，后发送高字节

          // Drops leftover bytes so they are not counted as part of this reply.
          serialPort.DiscardInBuffer();   //清空接受缓存区

          w_re = write(ref serialPort, send_buf, 8);   //写操作
          r_re = read(ref serialPort, ref rec_buf, 8);  //读操作

          return 0;
      }

      /// <summary>
      /// value must hold count entries and send_buf at least 9 + 2*count bytes. The expected reply
      /// is 8 bytes: id, function, address, count and CRC.
      /// </summary>
      public static int regMultiWrite(ref SerialPort serialPort, UInt16 id, UInt16 addr, UInt16 count, UInt16[] value, ref byte[] send_buf, ref byte[] rec_buf, ref int w_re, ref int r_re)
      {
          Array.Clear(send_buf, 0, send_buf.Length);
          Array.Clear(rec_buf, 0, rec_buf.Length);

          send_buf[0] = (byte)id; //从机地址
          send_buf[1] = 0x10;     //06为写单个保持寄存器，0x10为写多个保持寄存器          
          send_buf[2] = (byte)(addr >> 8); //要写的其实地址高字节，对应MODBUS标准协议的3~6字节
          send_buf[3] = (byte)(addr & 0xff);  //要写的其实地址低字节         
          send_buf[4] = (byte)(count >> 8);    //要写的寄存器数量高字节
          send_buf[5] = (byte)(count & 0xff);     //要写的寄存器数量低字节        
          // The byte count is taken from the count's low byte only. For count 2 it gives 4, and
          // the frame is 7 + 4 data + 2 CRC = 13 bytes, which is the length sent below.
          send_buf[6] = (byte)(send_buf[5] * 2);  //4**的功能码，一次写一个寄存，要发送的字节数为寄存器数量*2

          for (int i = 0; i < count; i++)
          {
              send_buf[7 + 2 * i] = (byte)(value[i] >> 8);  //设置的参数值高字节，对应MODBUS标准协议的7~10字节
              send_buf[7 + 2 * i + 1] = (byte)(value[i] & 0xff);   //设置的参数值低字节
          }

          // The data loop must finish first, because the CRC covers the header and all data bytes.
          UInt16 crc = CRC.CRC16_M(send_buf, 7 + count * 2); //求modbus crc校验码                                                                                                             
          send_buf[7 + count * 2] = (byte)(crc >> 8);       // 对应MODBUS标准协议的11~12字节
          send_buf[7 + count * 2 + 1] = (byte)(crc & 0xff);  //modbus要求先发送低字节，后发送高字节

          serialPort.DiscardInBuffer();   //清空接受缓存区

          w_re = write(ref serialPort, send_buf, 9 + count * 2);  //写操作
          r_re = read(ref serialPort, ref rec_buf, 8);  //读操作

          return 0;
      }


      /// <summary>
      /// The reply length is 5 + 2*lens: id, function, byte count, data and two CRC bytes. For lens
      /// 3 that is 11 bytes, so rec_buf must be at least that long.
      /// </summary>
      public static int regRead(ref SerialPort serialPort, UInt16 id, UInt16 addr, UInt16 lens, ref byte[] send_buf, ref byte[] rec_buf, ref int w_re, ref int r_re)
      {
          Array.Clear(send_buf, 0, send_buf.Length);
          Array.Clear(rec_buf, 0, rec_buf.Length);

          send_buf[0] = (byte)id; //从机地址
          send_buf[1] = 0x03;     //06为写单个保持寄存器，0x10为写多个保持寄存器,03为读        
          send_buf[2] = (byte)(addr >> 8); //要读的起始地址高字节，对应MODBUS标准协议的3~6字节
          send_buf[3] = (byte)(addr & 0xff);  //要读的起始地址低字节		
          send_buf[4] = (byte)(lens >> 8);    //读长度高字节
          send_buf[5] = (byte)(lens & 0xff);     //读长度低字节                                                                                                                        

          UInt16 crc = CRC.CRC16_M(send_buf, 6);

          send_buf[6] = (byte)(crc >> 8);       // 对应MODBUS标准协议的11~12字节
          send_buf[7] = (byte)(crc & 0xff);  //modbus要求先发送低字节，后发送高字节

          serialPort.DiscardInBuffer();   //清空接受缓存区

          w_re = write(ref serialPort, send_buf, 8);   //写操作
          r_re = read(ref serialPort, ref rec_buf, 5 + lens * 2);  //读操作

          return 0;
      }

   }
}
