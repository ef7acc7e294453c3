/*
 * Moves byte payloads over a serial port in checksummed frames. A header announces the type, size
 * and packet count, and the data then follows in slices of up to 512 bytes, each behind its own
 * checksummed packet header. The sending side waits for an Ack after the header and after every
 * slice. Read answers with Ack, or with CrcError on a bad checksum before throwing. Headers travel
 * as raw struct bytes, and every checksum comes from StmCRC32.Calculate.
 */
namespace LanvaVo.Services
{
    using System;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    public partial class EthProtocol : IProtocol
    {
        /// <summary>
        /// Largest payload slice per packet; a 1300-byte payload is sent as 3 packets of 512, 512
        /// and 276 bytes.
        /// </summary>
        static readonly int packetSize = 512;

        enum NcDataType : uint
        {
            //  Data packet.
            Data = 0U,
            //  Confirmation.
            Ack = 1U,
            //  NC is busy.
            Busy = 2U,
            //  CRC error.
            CrcError = 3U,
            //  Ping
            Ping = 4
        }

        /// <summary>
        /// Pack=1 with five 4-byte fields gives a 20-byte wire image, which is exactly the size
        /// ReadObject asks the reader for.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        struct NcHeader
        {
            public NcDataType Type;
            public uint       Id;
            public uint       Packets;
            public uint       DataSize;
            public uint       Crc;
        };

        [StructLayout(LayoutKind.Sequential, Pack=1)]
        struct NcPacket
        {
            public uint Idx;
            public uint PacketDataSize;
            public uint DataCrc;
            /// <summary>
            /// Checksum over Idx, PacketDataSize and DataCrc, so a damaged packet header is caught
            /// before its data length is trusted.
            /// </summary>
            public uint PacketCrc;
        };

        private SerialPort serialPort;
        private BinaryReader reader;

        public EthProtocol(SerialPort serialPort)
        {
            this.serialPort = serialPort;

            // The reader is only built when the port is already open, so the port must be opened
            // before this object is made or reads fail.
            if (serialPort.IsOpen)
            {
                reader = new BinaryReader(serialPort.BaseStream);
            }
        }

        public bool Send(byte[] data)
        {
            var header = new NcHeader()
            {
                Id       = 0,
                Type     = NcDataType.Data,
                DataSize = (uint)data.Length,
                Packets  = (uint)Math.Ceiling((double)data.Length / packetSize)
            };

            header.Crc = GetCRC(header);

            // Write device header
            WriteObject(header);

            // Wait for ACK
            if(ReadAck())
                for (uint i = 0; i < header.Packets; ++i)
                {
                    // Bytes left after i full packets, capped at packetSize; for 1300 bytes and i
                    // = 2 this is 1300 - 1024 = 276.
                    int chunk = Math.Min(data.Length - (int)i * packetSize, packetSize);

                    var packet = new NcPacket()
                    {
                        Idx            = i,
                        PacketDataSize = (uint)chunk
                    };

                    // chunk to send
                    byte[] sendData = data
                        .Skip((int)i * packetSize)
                        .Take(chunk)
                        .ToArray();

                    packet.DataCrc   = GetCRC(sendData);
                    packet.PacketCrc = GetCRC(packet.Idx, packet.PacketDataSize, packet.DataCrc);

                    // Each write is preceded by a one-millisecond pause, and the packet header
                    // goes out before its data, in the order Read expects.
                    Thread.Sleep(1);
                    WriteObject(packet);

                    // Write buffer
                    Thread.Sleep(1);
                    WriteData(sendData, 0, chunk);

                    // Wait for ACK
                    if (!ReadAck())
                    {
                        // Dropping pending bytes keeps a leftover reply from being read as the
                        // answer to the next exchange.
                        DiscardBuffers();
                        return false;
                    }
                }
            else
            {
                DiscardBuffers();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a header of type Ping and counts a valid Ack reply as success, trying a second
        /// time before reporting failure.
        /// </summary>
        public bool Ping()
        {
            var ping = new NcHeader()
            {
                Type = NcDataType.Ping
            };

            WriteObject(ping);

            bool pong = ReadAck();

            if (!pong)
            {
                WriteObject(ping);
                pong = ReadAck();
            }


            return pong;
        }

        /// <summary>
        /// Mirrors Send: it checks and acknowledges the header, then for each announced packet
        /// checks its header, reads its data and acknowledges it. Non-Data headers or a DataSize of
        /// 0 yield an empty array. A packet with an unexpected Idx or a size of 0 adds no bytes but
        /// is still acknowledged.
        /// </summary>
        public byte[] Read()
        {
            MemoryStream ms = new MemoryStream();

            var header = ReadObject<NcHeader>();

            if (header.Crc != GetCRC(header))
            {
                WriteCrcError(header.Id);

                throw new Exception("CRC mismatch");
            }

            if (header.Type == NcDataType.Data)
            {
                WriteAck(header.Id);

                // Not empty packets
                if (header.DataSize > 0U)
                {
                    for (uint i = 0; i < header.Packets; ++i)
                    {
                        var packet = ReadObject<NcPacket>();

                        if (packet.PacketCrc != GetCRC(packet.Idx, packet.PacketDataSize, packet.DataCrc))
                        {
                            WriteCrcError(header.Id);

                            throw new Exception("CRC mismatch");
                        }

                        if (packet.Idx == i && packet.PacketDataSize > 0)
                        {
                            byte[] buff = ReadBytes((int)packet.PacketDataSize);
                            ms.Write(buff, 0, buff.Length);
                        }

                        WriteAck(header.Id);
                    }
                }
            }

            return ms.ToArray();
        }

        private void DiscardBuffers()
        {
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
        }

        /// <summary>
        /// True only for a header with a matching checksum and type Ack; Busy, CrcError or any read
        /// exception give false.
        /// </summary>
        private bool ReadAck()
        {
            try
            {
                var ret = ReadObject<NcHeader>();

                return (ret.Crc == GetCRC(ret)) && (ret.Type == NcDataType.Ack);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Checksums Type, Id, Packets and DataSize in that order as BitConverter bytes, leaving
        /// out Crc so the stored value never feeds its own computation.
        /// </summary>
        private static uint GetCRC(NcHeader data)
        {
            return StmCRC32.Calculate(
                BitConverter.GetBytes((uint)data.Type).Concat(
                BitConverter.GetBytes(data.Id)).Concat(
                BitConverter.GetBytes(data.Packets)).Concat(
                BitConverter.GetBytes(data.DataSize)).ToArray()
            );
        }

        private static uint GetCRC(byte[] data)
        {
            return StmCRC32.Calculate(data);
        }

        /// <summary>
        /// Concatenates each value's four BitConverter bytes in argument order before checksumming,
        /// so the order of arguments matters.
        /// </summary>
        private static uint GetCRC(params uint[] data)
        {
            return StmCRC32.Calculate(
                data.SelectMany(d => BitConverter.GetBytes(d)).ToArray()
            );
        }

        private void WriteAck(uint id)
        {
            var ack = new NcHeader()
            {
                Id   = id,
                Type = NcDataType.Ack
            };

            ack.Crc = GetCRC(ack);

            WriteObject(ack);
        }

        private void WriteCrcError(uint id)
        {
            var crc = new NcHeader()
            {
                Id   = id,
                Type = NcDataType.CrcError
            };

            crc.Crc = GetCRC(crc);

            WriteObject(crc);
        }

        private void WriteData(byte[] data, int offset, int count)
        {
            serialPort.Write(data, offset, count);
        }

        private void WriteObject<T>(T data) where T : struct
        {
            byte[] bytes = SerializeValueType(data);

            WriteData(bytes, 0, bytes.Length);
        }

        private byte[] ReadBytes(int count)
        {
            return reader.ReadBytes(count);
        }

        private T ReadObject<T>() where T : struct
        {
            // Asks for exactly the struct's marshalled size, 20 bytes for NcHeader and 16 for
            // NcPacket, then overlays those bytes on the struct.
            return DeserializeValueType<T>(ReadBytes(Marshal.SizeOf(typeof(T))));
        }

        private static unsafe T DeserializeValueType<T>(byte[] data) where T : struct
        {
            fixed (byte* pins = data)
                return Marshal.PtrToStructure<T>((IntPtr)pins);
        }

    }
}
