/*
 * Checks the firmware update path from start to finish. OTAMessageHelper loads a file named like
 * C7-123.bin into programList and builds the summary and the 1024-byte packets with their headers
 * and checksums, and the STM32 CRC runs over little-endian words. UdpBroadcastService answers a
 * machine's packet requests, cancels and results over a Harness socket pair, and a ProgramInfo is
 * also filled from a file fetched by URL. Most tests load the same 1500-byte Firmware first,
 * because programList is shared static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using R1_Setup;
using R1Manager.Connection;
using Xunit;

namespace R1Manager.Tests;

public class FirmwareTests
{
    // 1500 bytes: one full 1024-byte packet and a last one of 476.
    private static readonly byte[] Firmware = Enumerable.Range(0, 1500).Select(i => (byte)(i * 7 + 3)).ToArray();

    /// <summary>
    /// Writes Firmware under a new directory in the temp folder, so the file keeps exactly the
    /// given name, which the helper reads the version from, and no two calls share a path.
    /// </summary>
    private static string WriteFirmware(string name)
    {
        var path = Path.Combine(Path.GetTempPath(), "r1m-" + Guid.NewGuid().ToString("N"), name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, Firmware);
        return path;
    }

    /// <summary>
    /// The expected start of a packet message, up to the opening DATA tag, with the raw bytes
    /// following it; Frame(1, 476, s), for example, gives PACKET 1 and SIZE 476 with checksum s.
    /// </summary>
    private static string Frame(int packet, int size, int checksum) =>
        $"<ZALREREN><OTA><VER>123</VER><PACKET>{packet}</PACKET><SIZE>{size}</SIZE><CHKSUM>{checksum}</CHKSUM><DATA>";

    [AvaloniaFact]
    public void The_file_name_gives_the_version_and_a_name_without_one_loads_nothing()
    {
        OTAMessageHelper.InitializeLocalFileForUpdate(WriteFirmware("C7-123.bin"));
        var program = Assert.Single(OTAMessageHelper.programList);
        Assert.Equal(123, program.ProgramVersion);
        Assert.Equal("C7-123.bin", program.Filename);
        // 1500 bytes make one packet of 1024 and one of 476, so the count is 2.
        Assert.Equal(2, program.TotalPacketCount1024);

        // ThrowsAny also accepts exceptions derived from FormatException; "abc" in the version
        // place cannot be parsed as a number.
        Assert.ThrowsAny<FormatException>(() => OTAMessageHelper.InitializeLocalFileForUpdate(WriteFirmware("C7-abc.bin")));
        OTAMessageHelper.InitializeLocalFileForUpdate(WriteFirmware("firmware.bin"));
        // Assert.Same shows that the earlier C7-123 entry is still the only one, so loading a name
        // without a version changed nothing.
        Assert.Same(program, Assert.Single(OTAMessageHelper.programList));
    }

    [AvaloniaFact]
    public void The_summary_and_the_packets_carry_sizes_and_byte_sum_checksums()
    {
        OTAMessageHelper.InitializeLocalFileForUpdate(WriteFirmware("C7-123.bin"));
        // The CRC is read back rather than worked out here; it is checked against hand-worked
        // vectors in its own test.
        uint crc = OTAMessageHelper.programList[0].STMCrcCheckSum;

        // The summary carries the file size 1500, the packet count 2 and that CRC, with no data.
        Assert.Equal($"<ZALREREN><OTA><VER>123</VER><SIZE>1500</SIZE><PACKETS>2</PACKETS><CHKSUM>{crc}</CHKSUM></OTA></ZALREREN>",
            Encoding.ASCII.GetString(OTAMessageHelper.PrepareOTAMessageBinary(123, 0, true, 1024)));

        var first = OTAMessageHelper.PrepareOTAMessageBinary(123, 0, false, 1024);
        // The header checksum is the plain sum of the packet's bytes, with & 0xFFFF keeping its
        // low 16 bits.
        var header = Frame(0, 1024, Firmware.Take(1024).Sum(b => b) & 0xFFFF);
        Assert.Equal(header, Encoding.ASCII.GetString(first, 0, header.Length));
        Assert.Equal(Firmware.Take(1024), first.Skip(header.Length).Take(1024));
        // Whatever follows the 1024 data bytes must be exactly the closing tags.
        Assert.Equal("</DATA></OTA></ZALREREN>", Encoding.ASCII.GetString(first, header.Length + 1024, first.Length - header.Length - 1024));

        var last = OTAMessageHelper.PrepareOTAMessageBinary(123, 1, false, 1024);
        // The last packet holds the remaining 1500 - 1024 = 476 bytes.
        header = Frame(1, 476, Firmware.Skip(1024).Sum(b => b) & 0xFFFF);
        Assert.Equal(header, Encoding.ASCII.GetString(last, 0, header.Length));
        Assert.Equal(Firmware.Skip(1024), last.Skip(header.Length).Take(476));

        // Packet index 2 comes after the last one (0 and 1), and the answer is an empty array.
        Assert.Empty(OTAMessageHelper.PrepareOTAMessageBinary(123, 2, false, 1024));
    }

    [AvaloniaFact]
    public void Packets_built_on_two_threads_at_once_equal_the_ones_built_alone()
    {
        // Two machines updating at once ask for their packets on their own connection threads.
        OTAMessageHelper.InitializeLocalFileForUpdate(WriteFirmware("C7-123.bin"));
        // Reference packets built on this thread with no other caller.
        var alone = new[] { OTAMessageHelper.PrepareOTAMessageBinary(123, 0, false, 1024), OTAMessageHelper.PrepareOTAMessageBinary(123, 1, false, 1024) };

        // The barrier releases both threads together, so their calls overlap.
        var start = new Barrier(2);
        bool[] equal = { true, true };
        var threads = Enumerable.Range(0, 2).Select(t => new Thread(() =>
        {
            start.SignalAndWait();
            // Each thread alternates between packets 0 and 1 and writes only its own slot of
            // equal, which stays false once any packet differs.
            for (int i = 0; i < 2000; i++) equal[t] &= OTAMessageHelper.PrepareOTAMessageBinary(123, i % 2, false, 1024).SequenceEqual(alone[i % 2]);
        })).ToArray();
        foreach (var thread in threads) thread.Start();
        foreach (var thread in threads) thread.Join();
        Assert.Equal(new[] { true, true }, equal);
    }

    [AvaloniaFact]
    public void The_STM32_checksum_matches_vectors_worked_out_by_hand()
    {
        // 0xFFFFFFFF cancels the seed; 0xFFFFFFFE leaves one bit, which shifts out into the polynomial.
        Assert.Equal(0u, OTAMessageHelper.ComputeSTM32Checksum(new uint[] { 0xFFFFFFFF }));
        Assert.Equal(0x04C11DB7u, OTAMessageHelper.ComputeSTM32Checksum(new uint[] { 0xFFFFFFFE }));

        // The file is read as little-endian words: FE FF FF FF is the word 0xFFFFFFFE.
        var info = new ProgramInfo { FileLength = 4 };
        info.PrepareFirmwareFile(new byte[] { 0xFE, 0xFF, 0xFF, 0xFF });
        // This is the same result as the word given directly above, so the byte order is the only
        // thing this step adds.
        Assert.Equal(0x04C11DB7u, info.STMCrcCheckSum);
    }

    [AvaloniaFact]
    public void A_packet_request_is_answered_with_that_packet()
    {
        OTAMessageHelper.InitializeLocalFileForUpdate(WriteFirmware("C7-123.bin"));
        // machine is the far end of the vinda's socket; the test reads what the program sends from
        // it.
        var (vinda, machine) = Harness.ConnectedVinda("OTA-1", "127.0.0.51");
        vinda.TimeOfHeartbeat = DateTime.UtcNow.AddHours(1);
        bool progressNotified = false;
        // |= keeps the flag true once any OtaProgress change has been raised.
        vinda.PropertyChanged += (s, e) => progressNotified |= e.PropertyName == nameof(Vinda.OtaProgress);

        // A request for packet 1 of version 123, handed in as if it came from the machine's
        // address.
        UdpBroadcastService.MessageInputProcessing("<DNG><OTA><SN>OTA-1</SN><VER>123</VER><PACKET>1</PACKET></OTA></DNG>", "127.0.0.51");

        var expected = OTAMessageHelper.PrepareOTAMessageBinary(123, 1, false, 1024);
        // Reading exactly expected.Length bytes checks that the packet arrives whole and
        // unchanged.
        Assert.Equal(expected, Harness.ReadBytes(machine, expected.Length));
        Assert.Equal(1, vinda.OtaPacket);
        Assert.True(progressNotified);

        // Cancel on the panel is sent with the machine's next request, and the update ends.
        (vinda.OtaUpdateInProgress, vinda.OtaCancel) = (true, true);
        // The same request now gets the cancel instead of a packet.
        UdpBroadcastService.MessageInputProcessing("<DNG><OTA><SN>OTA-1</SN><VER>123</VER><PACKET>1</PACKET></OTA></DNG>", "127.0.0.51");
        Assert.Equal("<ZALREREN><OTA><CANCEL></OTA></ZALREREN>", Harness.Read(machine, "<ZALREREN><OTA><CANCEL></OTA></ZALREREN>"));
        Assert.False(vinda.OtaUpdateInProgress);
    }

    [AvaloniaFact]
    public void Update_results_set_the_counters_and_OtaResult_and_end_the_update()
    {
        var (vinda, machine) = Harness.ConnectedVinda("OTA-2", "127.0.0.52");
        vinda.OtaUpdateInProgress = true;

        // A CHECKSUM error counts one CRC error and ends the update.
        UdpBroadcastService.MessageInputProcessing("<DNG><OTA><SN>OTA-2</SN><ERROR>CHECKSUM</ERROR><PACKET>3</PACKET></OTA></DNG>", "127.0.0.52");
        Assert.Equal(1, vinda.OtaCrcErrorCount);
        Assert.False(vinda.OtaUpdateInProgress);
        UdpBroadcastService.MessageInputProcessing("<DNG><OTA><SN>OTA-2</SN><ERROR>COMPARE</ERROR><PACKET>3</PACKET></OTA></DNG>", "127.0.0.52");
        Assert.Equal(1, vinda.OtaCompareErrorCount);
        UdpBroadcastService.MessageInputProcessing("<DNG><OTA><SN>OTA-2</SN><ERROR>TIMEOUT</ERROR><PACKET>3</PACKET></OTA></DNG>", "127.0.0.52");
        // TIMEOUT sets OtaResult to -1, and ERASE below sets it to -2.
        Assert.Equal(-1, vinda.OtaResult);
        UdpBroadcastService.MessageInputProcessing("<DNG><OTA><SN>OTA-2</SN><ERROR>ERASE</ERROR><PACKET>3</PACKET></OTA></DNG>", "127.0.0.52");
        Assert.Equal(-2, vinda.OtaResult);
        // The update is started again so the OK below can be seen ending it.
        vinda.OtaUpdateInProgress = true;
        // The OK message names no serial number; it comes from the same address as the others.
        UdpBroadcastService.MessageInputProcessing("<DNG><OTA><OK></OTA></DNG>", "127.0.0.52");
        Assert.Equal(1, vinda.OtaResult);
        Assert.False(vinda.OtaUpdateInProgress);

        // A failure's box carries the machine's socket: closing it cancels the machine's update.
        Harness.RunUntil(() => Harness.Desktop.Windows.Any(w => w.Title == "CRC Error"));
        // The box is found by its title among the desktop's open windows.
        var box = Harness.Desktop.Windows.First(w => w.Title == "CRC Error");
        // Closing runs MessageBox's Closed handler, which sends the cancel through
        // TcpService.CancelUpdate because the box was given the machine's socket.
        box.Close();
        Assert.Equal("<ZALREREN><OTA><CANCEL></OTA></ZALREREN>", Harness.Read(machine, "<ZALREREN><OTA><CANCEL></OTA></ZALREREN>"));
        // Closes the boxes the other results opened and leaves the main window for later tests.
        foreach (var window in Harness.Desktop.Windows.Where(w => w != Harness.MainWindow).ToArray()) window.Close();
    }

    [AvaloniaFact]
    public void A_file_fetched_from_its_URL_is_prepared_as_a_local_one()
    {
        using var listener = new HttpListener();
        // The port lies between 18000 and 18999 and follows the process id; process 4321, for
        // example, listens on 18321.
        int port = 18000 + Environment.ProcessId % 1000;
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Serves a single request with the firmware bytes, then closes the response.
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(Firmware);
            context.Response.Close();
        });

        var info = new ProgramInfo { FileURI = new Uri($"http://127.0.0.1:{port}/C7-123.bin") };
        info.DownloadFileContent();
        // Gives the server task up to 5 seconds to finish; the Wait result is not checked.
        serve.Wait(5000);

        Assert.True(info.FileContentDownloaded);
        Assert.Equal(1500, info.FileLength);
        // 476 = 1500 - 1024, the same as for the local file.
        Assert.Equal(476, info.LastPacketSize1024);
        // A local file of the same bytes gives the CRC that the download must match.
        var local = new ProgramInfo { FileLength = 1500 };
        local.PrepareFirmwareFile(Firmware);
        Assert.Equal(local.STMCrcCheckSum, info.STMCrcCheckSum);
    }
}
