/*
 * Builds over-the-air firmware update messages in the ZALREREN envelope from a firmware image held
 * in memory. InitializeLocalFileForUpdate loads a local file, takes its version number from the
 * file name and makes it the only entry in programList. PrepareOTAMessageBinary then looks that
 * program up by version and returns either an ASCII info message or one numbered data packet of
 * 1024, 2048 or 4096 bytes. The static fields are shared by all callers, and the packet path
 * writes vRows and vLastRowLength on each request. ComputeSTM32Checksum is a standalone CRC over
 * 32-bit words.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using R1_Setup;

namespace R1Manager.Connection;
using MsgBox;
using static Shared.SharedResources;
using static R1Manager.Connection.TcpService;

public class OTAMessageHelper
{
    /// <summary>
    /// Looked up by ProgramVersion; InitializeLocalFileForUpdate replaces its contents, so it
    /// normally holds one program.
    /// </summary>
    public static List<ProgramInfo> programList = new List<ProgramInfo>();
    public static int vLineIndex = 0;
    /// <summary>
    /// Set by the packet branch of PrepareOTAMessageBinary and left holding the packet count and
    /// last-packet length of the most recent request.
    /// </summary>
    public static int vRows = 0;
    public static int vLastRowLength = 0;

    /// <summary>
    /// With programInfo true, returns the info message for the version; otherwise returns packet
    /// packetRequested of size bytes. An empty array comes back when the version is not found in
    /// packet mode or when packetRequested is past the last packet.
    /// </summary>
    public static byte[] PrepareOTAMessageBinary(int programVersion, int packetRequested, bool programInfo, int bytes)
    {
        byte[] vBytes = new byte[0];
        int checksum;
        // Version 0 marks "not found"; both branches test ProgramVersion > 0 rather than null.
        ProgramInfo program = new ProgramInfo { ProgramVersion = 0 };

        try
        {
            // find the program by program version 
            for (int i = 0; i < programList.Count; i++)
            {
                if (programList[i].ProgramVersion == programVersion)
                {
                    program = programList[i];
                    break;
                }
            }

            if (programInfo)
            {
                string msg;
                if (program.ProgramVersion > 0)
                {
                    // This local shadows the static vRows, so an info request leaves the packet
                    // state untouched; a size other than the three supported ones reports 0
                    // packets.
                    int vRows = 0;
                    if (bytes == 1024) { vRows = program.TotalPacketCount1024; }
                    else if (bytes == 2048) { vRows = program.TotalPacketCount2048; }
                    else if (bytes == 4096) { vRows = program.TotalPacketCount4096; }
                    msg = "<ZALREREN><OTA><VER>" + program.ProgramVersion.ToString() + "</VER><SIZE>" + program.FileLength.ToString() + "</SIZE><PACKETS>" + vRows.ToString() + "</PACKETS><CHKSUM>" + program.STMCrcCheckSum.ToString() + "</CHKSUM></OTA></ZALREREN>";
                }
                else
                {
                    // An unknown version still gets a well-formed reply, with every field set to
                    // 0.
                    msg = "<ZALREREN><OTA><VER>0</VER><SIZE>0</SIZE><PACKETS>0</PACKETS><CHKSUM>0</CHKSUM></OTA></ZALREREN>";
                }
                vBytes = System.Text.Encoding.ASCII.GetBytes(msg);
            }
            else
            {
                if (program.ProgramVersion > 0)
                {
                    if (bytes == 1024)
                    {
                        vRows = program.TotalPacketCount1024;
                        vLastRowLength = program.LastPacketSize1024;
                    }
                    else if (bytes == 2048)
                    {
                        vRows = program.TotalPacketCount2048;
                        vLastRowLength = program.LastPacketSize2048;
                    }
                    else if (bytes == 4096)
                    {
                        (vRows, vLastRowLength) = (program.TotalPacketCount4096, program.LastPacketSize4096);
                    }
                    // Every packet before the last is full size. Example: with 3 packets, packets
                    // 0 and 1 take this branch, packet 2 takes the next one, and 3 or more returns
                    // the empty array.
                    if (packetRequested < (vRows - 1))
                    {
                        // Copied from row packetRequested of the two-dimensional buffer that
                        // matches the packet size.
                        byte[] vData = new byte[bytes]; // bytes indicates size of the needed array

                        for (int vLineIndex = 0; vLineIndex < bytes; vLineIndex++)
                        {
                            if (bytes == 1024) vData[vLineIndex] = program.ProgramBuffer1024[packetRequested, vLineIndex];
                            else if (bytes == 2048) vData[vLineIndex] = program.ProgramBuffer2048[packetRequested, vLineIndex];
                            else if (bytes == 4096) vData[vLineIndex] = program.ProgramBuffer4096[packetRequested, vLineIndex];
                        }

                        checksum = 0;
                        for (int vLineIndex = 0; vLineIndex < bytes; vLineIndex++)
                        {
                            checksum += vData[vLineIndex];
                        }
                        // The checksum is the plain byte sum kept to 16 bits; for 1024 bytes of
                        // 0xFF the sum 261120 becomes 64512.
                        checksum &= 0xFFFF;
                        string vHeader = "<ZALREREN><OTA><VER>" + program.ProgramVersion.ToString() + "</VER><PACKET>" + packetRequested.ToString() + "</PACKET><SIZE>" + bytes.ToString() + "</SIZE><CHKSUM>" + checksum.ToString() + "</CHKSUM><DATA>";
                        string vFooter = "</DATA></OTA></ZALREREN>";

                        // vHeader.Length serves as a byte count because ASCII encodes one byte per
                        // character. The data goes between the DATA tags as raw binary, not as
                        // text.
                        vBytes = new byte[vHeader.Length + bytes + vFooter.Length];
                        byte[] vHeaderBytes = System.Text.Encoding.ASCII.GetBytes(vHeader);
                        byte[] vFooterBytes = System.Text.Encoding.ASCII.GetBytes(vFooter);

                        int vBytesIndex = 0;
                        for (int i = 0; i < vHeader.Length; i++)
                        {
                            vBytes[vBytesIndex++] = vHeaderBytes[i];
                        }

                        for (int i = 0; i < bytes; i++)
                        {
                            vBytes[vBytesIndex++] = vData[i];
                        }

                        for (int i = 0; i < vFooter.Length; i++)
                        {
                            vBytes[vBytesIndex++] = vFooterBytes[i];
                        }
                    }
                    else if (packetRequested == (vRows - 1))
                    {
                        // The last packet is only vLastRowLength bytes long, and its SIZE tag
                        // reports that length instead of the packet size.
                        byte[] vData = new byte[vLastRowLength];
                        for (int vLineIndex = 0; vLineIndex < vLastRowLength; vLineIndex++)
                        {
                            if (bytes == 1024) vData[vLineIndex] = program.ProgramBuffer1024[packetRequested, vLineIndex];
                            else if (bytes == 2048) vData[vLineIndex] = program.ProgramBuffer2048[packetRequested, vLineIndex];
                            else if (bytes == 4096) vData[vLineIndex] = program.ProgramBuffer4096[packetRequested, vLineIndex];
                        }

                        checksum = 0;
                        for (int vLineIndex = 0; vLineIndex < vLastRowLength; vLineIndex++)
                        {
                            checksum += vData[vLineIndex];
                        }

                        checksum &= 0xFFFF;
                        string vHeader = "<ZALREREN><OTA><VER>" + program.ProgramVersion.ToString() + "</VER><PACKET>" + packetRequested.ToString() + "</PACKET><SIZE>" + vLastRowLength.ToString() + "</SIZE><CHKSUM>" + checksum.ToString() + "</CHKSUM><DATA>";
                        string vFooter = "</DATA></OTA></ZALREREN>";

                        vBytes = new byte[vHeader.Length + vLastRowLength + vFooter.Length];

                        byte[] vHeaderBytes = System.Text.Encoding.ASCII.GetBytes(vHeader);
                        byte[] vFooterBytes = System.Text.Encoding.ASCII.GetBytes(vFooter);

                        int vBytesIndex = 0;
                        for (int i = 0; i < vHeader.Length; i++)
                        {
                            vBytes[vBytesIndex++] = vHeaderBytes[i];
                        }

                        for (int i = 0; i < vLastRowLength; i++)
                        {
                            vBytes[vBytesIndex++] = vData[i];
                        }

                        for (int i = 0; i < vFooter.Length; i++)
                        {
                            vBytes[vBytesIndex++] = vFooterBytes[i];
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // Whatever vBytes held when the exception was thrown is returned, so callers get no
            // error signal.
            return vBytes;
        }
        return vBytes;
    }

    /// <summary>
    /// Computes a CRC-32 that is MSB-first, not reflected and has no final XOR. Each whole word is
    /// XORed into the register, followed by 32 shift steps. The defaults are the standard CRC-32
    /// polynomial and the all-ones start value used by the STM32 hardware CRC unit. Empty input
    /// returns initial unchanged.
    /// </summary>
    public static uint ComputeSTM32Checksum(uint[] inputData, uint initial = 0xFFFFFFFF, uint polynomial = 0x04C11DB7)
    {
        uint checksum = initial;

        foreach (uint data in inputData)
        {
            checksum = checksum ^ data;

            for (uint i = 0; i < 32; i++)
            {
                // Check if the most significant bit (bit 31) is set to 1.
                if ((checksum & 0x80000000) != 0)
                {
                    // If bit 31 is 1, perform polynomial division and shift left.
                    checksum = (checksum << 1) ^ polynomial;
                }
                else
                {
                    // If bit 31 is 0, just shift left without polynomial division.
                    checksum <<= 1;
                }
            }
        }

        return checksum;
    }

    /// <summary>
    /// The error box for a firmware file name without a version number, over owner when given.
    /// </summary>
    public static Task ShowInvalidVersionBox(Window? owner, string localFileName) =>
        MessageBox.Show(owner, "Invalid Version Number in the file name: " + localFileName + "\nFile name should contain \"C7-XXX\" where XXX is the version number", "Error", MessageBox.MessageBoxButtons.Ok, "", null);

    /// <summary>
    /// The version is the text between the first dash and the first dot of the file name. For
    /// "C7-105.bin", posDash is 2 and posDot is 6, so verLength is 3 and the version is 105. A name
    /// without a dash after its first character, or with its first dot before the dash, is ignored
    /// without any message.
    /// </summary>
    public static void InitializeLocalFileForUpdate(string filenameWithPath)
    {
        string localFileName = Path.GetFileName(filenameWithPath);
        int posDash = localFileName.IndexOf("-");
        int posDot = localFileName.IndexOf(".");
        if (posDash > 0 && posDot > 0 && posDot > posDash)
        {
            var vInfo = new ProgramInfo();
            int verLength = posDot - posDash - 1;
            string vVersion = localFileName.Substring(posDash + 1, verLength);

            try
            {
                vInfo.ProgramVersion = Convert.ToInt32(vVersion);
            }
            catch (Exception ex)
            {
                // The box's task is not awaited, so the exception is rethrown while the box may
                // still be open.
                ShowInvalidVersionBox(null, localFileName);
                throw ex;
            }

            vInfo.Filename = localFileName;

            vInfo.FileContentDownloaded = true;
            var vBytes = File.ReadAllBytes(filenameWithPath);
            vInfo.FileLength = vBytes.Length;
            // PrepareFirmwareFile works from the raw bytes read above.
            vInfo.PrepareFirmwareFile(vBytes);
            
            vInfo.FileContentDownloaded = true;

            // Clearing first means only this file's version can be found by
            // PrepareOTAMessageBinary afterwards.
            programList.Clear();
            programList.Add(vInfo);


        }
    }
}
