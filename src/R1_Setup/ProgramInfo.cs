/*
 * Downloads a firmware image over HTTP, splits it into packets of 512, 1024, 2048 and 4096 bytes
 * held in two-dimensional buffers, and computes an STM32 checksum over the image read as 32-bit
 * words. DownloadFileContent sets OriginalFile and FileLength before calling PrepareFirmwareFile,
 * which sizes every buffer from FileLength rather than from the array it is given.
 * FileContentDownloaded becomes true only when download and preparation both finish without an
 * exception.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using R1Manager.Connection;
using System;
using System.Net.Http;
using System.Buffers;


namespace R1_Setup
{
    public class ProgramInfo
    {
        // file data
        public int ProgramVersion { get; set; }
        public string Filename { get; set; }
        public Uri FileURI { get; set; }
        public bool FileContentDownloaded { get; set; }
        public int FileLength { get; set; }

        // prepared for sending files
        public int FullPacketCount { get; set; }
        public int TotalPacketCount { get; set; }
        public int LastPacketSize { get; set; }
        /// <summary>
        /// Each row is one packet. Rows before the last are full, and the last row holds
        /// LastPacketSize bytes followed by zeros.
        /// </summary>
        public byte[,] ProgramBuffer { get; set; }

        public int FullPacketCount1024 { get; set; }
        public int TotalPacketCount1024 { get; set; }
        public int LastPacketSize1024 { get; set; }
        public byte[,] ProgramBuffer1024 { get; set; }

        public int FullPacketCount2048 { get; set; }
        public int TotalPacketCount2048 { get; set; }
        public int LastPacketSize2048 { get; set; }
        public byte[,] ProgramBuffer2048 { get; set; }

        public int FullPacketCount4096 { get; set; }
        public int TotalPacketCount4096 { get; set; }
        public int LastPacketSize4096 { get; set; }
        public byte[,] ProgramBuffer4096 { get; set; }

        public uint STMCrcCheckSum { get; set; }

        public byte[] OriginalFile { get; set; }


        /// <summary>
        /// Requires FileLength to be set first. If file holds fewer than FileLength bytes, the copy
        /// loops throw IndexOutOfRangeException.
        /// </summary>
        public void PrepareFirmwareFile(byte[] file)
        {
            // generate 512 buffer
            FullPacketCount = FileLength / 512;
            // A row for the remainder is always added, even when the length divides evenly. For
            // example, 1300 bytes gives 2 full packets, 3 in total and a last size of 276. 1024
            // bytes gives 2 full packets, 3 in total and a last size of 0, leaving an all-zero
            // final row.
            TotalPacketCount = FullPacketCount + 1;
            LastPacketSize = FileLength % 512;
            ProgramBuffer = new byte[TotalPacketCount, 512];
            int counter = 0;

            // counter walks the file from start to end across all packets and carries on into the
            // remainder loop.
            for (int pkt = 0; pkt < FullPacketCount; pkt++)
            {
                for (int i = 0; i < 512; i++)
                {
                    ProgramBuffer[pkt, i] = file[counter++];
                }
            }
            for (int i = 0; i < LastPacketSize; i++)
            {
                ProgramBuffer[FullPacketCount, i] = file[counter++];
            }

            // generate 1024 buffer
            FullPacketCount1024 = FileLength / 1024;
            TotalPacketCount1024 = FullPacketCount1024 + 1;
            LastPacketSize1024 = FileLength % 1024;
            ProgramBuffer1024 = new byte[TotalPacketCount1024, 1024];
            counter = 0;

            for (int pkt = 0; pkt < FullPacketCount1024; pkt++)
            {
                for (int i = 0; i < 1024; i++)
                {
                    ProgramBuffer1024[pkt, i] = file[counter++];
                }
            }
            for (int i = 0; i < LastPacketSize1024; i++)
            {
                ProgramBuffer1024[FullPacketCount1024, i] = file[counter++];
            }

            // generate 2048 buffer
            FullPacketCount2048 = FileLength / 2048;
            TotalPacketCount2048 = FullPacketCount2048 + 1;
            LastPacketSize2048 = FileLength % 2048;
            ProgramBuffer2048 = new byte[TotalPacketCount2048, 2048];
            counter = 0;

            for (int pkt = 0; pkt < FullPacketCount2048; pkt++)
            {
                for (int i = 0; i < 2048; i++)
                {
                    ProgramBuffer2048[pkt, i] = file[counter++];
                }
            }
            for (int i = 0; i < LastPacketSize2048; i++)
            {
                ProgramBuffer2048[FullPacketCount2048, i] = file[counter++];
            }

            // generate 4096 buffer
            FullPacketCount4096 = FileLength / 4096;
            TotalPacketCount4096 = FullPacketCount4096 + 1;
            LastPacketSize4096 = FileLength % 4096;
            ProgramBuffer4096 = new byte[TotalPacketCount4096, 4096];
            counter = 0;

            for (int pkt = 0; pkt < FullPacketCount4096; pkt++)
            {
                for (int i = 0; i < 4096; i++)
                {
                    ProgramBuffer4096[pkt, i] = file[counter++];
                }
            }
            for (int i = 0; i < LastPacketSize4096; i++)
            {
                ProgramBuffer4096[FullPacketCount4096, i] = file[counter++];
            }

            // for stm32 when doing crc checksum
            // the expected size is code/4 since stm32 has size of 32bits
            // the expected num type is uint32 (uint)
            // so we have to add fill gaps to the buffer,
            // it is match by coping 4*code/4 our buffer size might be 4*code/4 + 2 or 3
            uint[] fileAfterTransform = new uint[(FileLength + 3) / 4];
            // Copies raw bytes, so each word is assembled in the host's byte order.
            Buffer.BlockCopy(file, 0, fileAfterTransform, 0, FileLength);
            STMCrcCheckSum = OTAMessageHelper.ComputeSTM32Checksum(fileAfterTransform, 0xFFFFFFFF, 0x04C11DB7);

        }

        public void DownloadFileContent()
        {
            try
            {
                using HttpClient _client = new HttpClient();
                // Waiting blocks the calling thread until the whole body has arrived. A failed
                // request surfaces here as an exception.
                Task<byte[]> contentTask = Task.Run(() => _client.GetByteArrayAsync(FileURI));
                contentTask.Wait();
                OriginalFile = contentTask.Result;
                // Must come before PrepareFirmwareFile, which reads FileLength to size its
                // buffers.
                FileLength = OriginalFile.Length;
                PrepareFirmwareFile(OriginalFile);
                // Reached only if nothing above threw. The empty catch hides any failure from the
                // caller, who must check this flag. OriginalFile may already be set even when
                // preparation failed.
                FileContentDownloaded = true;
            }
            catch (Exception) { }
        }
    }
}
