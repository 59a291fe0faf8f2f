using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using R1Manager.Shared;
using R1_Setup;
using Avalonia.Controls.ApplicationLifetimes;
using System.Text;
using System.Globalization;
using CommunityToolkit.Mvvm.Messaging;


namespace R1Manager.Connection;
using static UdpBroadcastService;
using static R1Manager.Shared.SharedResources;
using static OTAMessageHelper;

/// <summary>
/// Accepts controller TCP connections on controlPort and sends command messages framed in the
/// ZALREREN envelope.
/// </summary>
public class TcpService
{
    public static int controlPort = 8087;
    public TcpListener server;

    /// <summary>
    /// Blocks the calling thread for as long as the listener runs. It returns only on a
    /// SocketException, for example when Stop is called from elsewhere.
    /// </summary>
    public void StartTcpService(string deviceIpAddress)
    {
        try
        {
            IPAddress localAddress = IPAddress.Parse(SharedResources.GetIpAddress(deviceIpAddress));
            server = new TcpListener(localAddress, controlPort);
            server.Start();

            // Pending() is polled every 50 ms, so the accept loop never blocks: AcceptTcpClient is
            // called only when a connection waits, and returns at once.
            while (true)
                if (server.Pending())
                {
                    // Each connection is accepted here, so the next poll no longer sees it, and is
                    // handed to its own thread.
                    TcpClient client = server.AcceptTcpClient();
                    Thread t = new Thread(new ThreadStart(() => HandleDevice(client)));
                    t.Start();
                }
                else
                    Thread.Sleep(50);

        }
        catch (SocketException)
        {
            return;
        }
        finally
        {
            server.Stop();
        }
    }

    void HandleDevice(TcpClient client)
    {
        using (var Client = client)
        {
            var vS = new VinduSocket {
                                        MasterClient = Client,
                                        MasterStream = Client.GetStream(),
                                        SerialNumber = "NEW",
                                        Active = true
                                     };

            // RemoteEndPoint formats as "ip:port". The port is cut off so the address can be
            // matched against the discovered unit list.
            vS.UnitIPaddress = vS.MasterClient.Client.RemoteEndPoint.ToString();
            int pos = vS.UnitIPaddress.IndexOf(':');
            if (pos > -1) vS.UnitIPaddress = vS.UnitIPaddress.Substring(0, pos);

            // The socket is registered before any data is read, so commands can be sent to the
            // unit while its reads are still pending. vinduSockets is changed under the lock that
            // MessageInputProcessing holds while it reads it.
            lock (UdpBroadcastService.vinduList) SharedResources.vinduSockets.Add(vS);

            // Mark it in progress and disable its button
            try
            {
                // Locked as in MessageInputProcessing, so the heartbeat monitor cannot remove a
                // machine between the lookup and its use.
                lock (UdpBroadcastService.vinduList)
                {
                    int idx = UdpBroadcastService.FindVindaByIp(vS.UnitIPaddress);
                    if (idx > -1)
                    {
                        var v = UdpBroadcastService.vinduList[idx];
                        v.TimeOfAttemptedConnection = DateTime.UtcNow;
                        v.ConnectionInProgress = true;
                        v.IsButtonEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error marking vinda connecting: " + ex.Message);
            }
            var bytes = new byte[1024];
            int i;
            try
            {
                // Each read is handled as its own message. A message split across reads, or
                // several messages in one read, reach MessageInputProcessing in pieces as they
                // arrive. Clearing Active ends the loop only after the next read returns.
                while ((i = vS.MasterStream.Read(bytes, 0, bytes.Length)) != 0 && vS.Active)
                {
                    string data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);

                    UdpBroadcastService.MessageInputProcessing(data, vS.UnitIPaddress);
                }
            }
            catch (Exception )
            {
                // On a read error the entry leaves vinduSockets here, as after a close below. The
                // using block disposes the client.
                lock (UdpBroadcastService.vinduList) vinduSockets.Remove(vS);
                return;
            }
            vS.MasterStream.Close();
            vS.MasterClient.Close();

            lock (UdpBroadcastService.vinduList) vinduSockets.Remove(vS);
        }
    }

    /// <summary>
    /// Write failures are swallowed, so callers cannot tell whether the message was sent.
    /// </summary>
    public static void SendMasterMessage(string message, string unitIpAddress, VinduSocket vSocket)
    {
        if (unitIpAddress is null) { return; }
        if (vSocket is null) { return; }
        if (vSocket.MasterStream is null) { return; }
        byte[] data = System.Text.Encoding.ASCII.GetBytes(message);
        try
        {
            vSocket.MasterStream.Write(data, 0, data.Length);
        }
        catch (Exception ex)
        {
            return;
        }
    }

    public static void SendMasterByteMessage(byte[] message, string unitIpAddress, VinduSocket vSocket)
    {
        if (unitIpAddress is null) { return; }
        try
        {
            vSocket?.MasterStream?.Write(message, 0, message.Length);
        }
        catch (Exception exception)
        {
        }
    }

    public static void IncrementAndDecrement(string unitIPAddress, VinduSocket vSocket, string id, bool increment)
    {
        string message = "<ZALREREN><MWR>";

        message += "<" + id + "><";
        if (increment)
        {
            message += "INC";
        }
        else
        {
            message += "DEC";
        }
        message += "></MWR></ZALREREN>";

        SendMasterMessage(message, unitIPAddress, vSocket);

    }

    public static void ChangeVindaVariable(string unitIPAddress, VinduSocket vSocket, string id, double value)
    {
        string message = "<ZALREREN><MWR>";
        // The value is formatted with the invariant culture, so the decimal separator is a dot
        // whatever the machine's locale.
        message += $"<{id}>{value.ToString(CultureInfo.InvariantCulture)}</MWR></ZALREREN>" ;

        SendMasterMessage(message, unitIPAddress, vSocket);

    }

    public static void ChangeVindaVariableAng(string unitIPAddress, VinduSocket vSocket, string id, double value)
    {
        string message = "<ZALREREN><MWR>";
        // Same as ChangeVindaVariable except that the value is wrapped in angle brackets.
        message += $"<{id}><{value.ToString(CultureInfo.InvariantCulture)}></MWR></ZALREREN>";

        SendMasterMessage(message, unitIPAddress, vSocket);

    }
    public static void ConfirmEveryVariable(string unitIPAddress, VinduSocket vSocket)
    {
        string message = "<ZALREREN><MWR>";
        message += "<CAV>";
        message += "</MWR></ZALREREN>";

        SendMasterMessage(message, unitIPAddress, vSocket);

    }
    public static void PseudobottomClicked(string unitIPAddress, VinduSocket vSocket)
    {
        int indexOfVinda = UdpBroadcastService.FindVindaByIp(unitIPAddress);
        // FindVindaByIp returns -1 when the unit is not found, and indexing with -1 throws here.
        var vinda = UdpBroadcastService.vinduList[indexOfVinda];
        // The local flag is toggled right after the send, whether or not the send succeeded.
        if (vinda.Pseudobottom)
        { // then we need to unset this flag
            SendMasterMessage("<ZALREREN><MKY><GERVIBOTN>0</MKY></ZALREREN>", unitIPAddress, vSocket);
            vinda.Pseudobottom = false;
        }
        else
        {
            SendMasterMessage("<ZALREREN><MKY><GERVIBOTN>1</MKY></ZALREREN>", unitIPAddress, vSocket);
            vinda.Pseudobottom = true;
        }

    }

    public static void MainSwitchClicked(string unitIPAddress, VinduSocket vSocket)
    {
        int indexOfVinda = UdpBroadcastService.FindVindaByIp(unitIPAddress);
        var vinda = UdpBroadcastService.vinduList[indexOfVinda];
        SendMasterMessage("<ZALREREN><MKY><ADALROFI></MKY></ZALREREN>", unitIPAddress, vSocket);

    }
    public static void CancelUpdate(string unitIPAddress, VinduSocket vSocket)
    {
        SendMasterMessage("<ZALREREN><OTA><CANCEL></OTA></ZALREREN>", unitIPAddress, vSocket);
    }


}
