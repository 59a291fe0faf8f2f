/*
 * Keeps a shared live list of machines built from datagrams received on UDP port 8086, and drives
 * the connection, settings, bootloader and firmware-update exchanges with them.
 * StartUdpBroadcastService blocks in a receive loop and passes each datagram's text and sender
 * address to MessageInputProcessing, which runs one handler chosen by the first tag it finds.
 * Handlers find a machine by serial number or IP address, update its fields, add new machines in
 * their saved order, and reply over TcpService using sockets taken from SharedResources. A
 * background loop drops machines whose last heartbeat is more than 15 seconds old. All of this
 * shares the static vinduList, and its lock makes message handling and the heartbeat loop take
 * turns.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using R1_Setup;
using R1Manager.Models;
using R1Manager.Services;
using R1Manager.Shared;
using R1Manager.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace R1Manager.Connection
{
    public class UdpBroadcastService
    {
        public static bool listening = true;
        public static bool monitoringHeartbeats = true;
        /// <summary>
        /// Static and shared by every thread; code that looks up an index and then uses it takes
        /// lock(vinduList) so the heartbeat loop cannot remove entries in between. Changes to it
        /// are forwarded through VinduListChanged.
        /// </summary>
        public static ObservableCollection<Vinda> vinduList = new ObservableCollection<Vinda>();
        /// <summary>
        /// Used both for the listening socket and as the destination port in SendBroadcastMessage.
        /// </summary>
        public static int broadcastPort = 8086;
        public static UdpClient udpClient;
        public static Socket broadcastSocket;
        public static byte[] broadcastBuffer = new byte[2048];
        public static byte[] broadcastSendBuffer = new byte[2048];

        /// <summary>
        /// Raised for every add, insert or remove on vinduList, with the collection as sender and
        /// its change arguments.
        /// </summary>
        public static event EventHandler VinduListChanged;
        /// <summary>
        /// Read only by ProcessManagementStatus: "ft" and "fa" scale the reported depth, and any
        /// other value leaves it as received.
        /// </summary>
        public static string unitSystem = "m";

        /// <summary>
        /// Never returns: after subscribing, starting the heartbeat loop on the thread pool and
        /// opening the port, it loops on receive forever, so it ties up the calling thread. Each
        /// call adds another CollectionChanged handler and starts another heartbeat loop.
        /// </summary>
        public void StartUdpBroadcastService()
        {
            vinduList.CollectionChanged += OnVinduListChanged;
            Task.Run(() => StartHeartbeatMonitoring());

            // Ensure firewall rules for UDP listening
            FirewallHelper.EnsurePortAllowed(broadcastPort, "R1Manager UDP Port");

            // Binding throws a SocketException if the port is already held; this local client, not
            // the static field, is the one that receives.
            UdpClient udpClient = new UdpClient(broadcastPort);
            IPEndPoint broadcastEndPoint = new IPEndPoint(IPAddress.Any, broadcastPort);

            while (true)
            {
                // Blocks until a datagram arrives; Receive returns an array sized to that datagram
                // and fills broadcastEndPoint with the sender.
                broadcastBuffer = udpClient.Receive(ref broadcastEndPoint);
                // For an IPv4 sender this keeps the text before the first colon, the address
                // without the port, which is the form the handlers compare with Vinda.IpAddress
                // and VinduSocket.UnitIPaddress.
                string unitIPAddress = broadcastEndPoint.ToString().Split(":")[0];
                // Decoded as ASCII, so any byte above 127 becomes '?'.
                string inputString = Encoding.ASCII.GetString(broadcastBuffer, 0, broadcastBuffer.Length);
                try
                {
                    // An exception from a handler is caught and printed here, so one bad datagram
                    // does not end the loop.
                    MessageInputProcessing(inputString, unitIPAddress);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs until StopHeartbeatMonitoring clears the flag; the flag is read once per pass, so
        /// stopping can take up to one 5-second sleep.
        /// </summary>
        private static void StartHeartbeatMonitoring()
        {
            while (monitoringHeartbeats)
            {
                // The list is locked as in MessageInputProcessing, so no message is handled while a
                // machine leaves it.
                lock (vinduList)
                {
                    // Walks backwards so RemoveAt(i) only shifts entries that were already
                    // visited.
                    for (int i = vinduList.Count - 1; i >= 0; i--)
                    {
                        Vinda vinda = vinduList[i];
                        // Skip vindas with an OTA update in progress
                        if (vinda.OtaUpdateInProgress)
                            continue;
                        // Status handlers refresh TimeOfHeartbeat. With a 15-second limit and a
                        // pass every 5 seconds, a machine that falls silent is dropped between 15
                        // and about 20 seconds after its last message.
                        if (((DateTime.UtcNow) - vinda.TimeOfHeartbeat).TotalSeconds > 15)
                        {
                            // Runs while the lock is held; the UI work inside it is posted to the
                            // dispatcher, not awaited.
                            DisconnectVinda(vinda);
                            // The entry is removed even when DisconnectVinda did nothing because
                            // the machine had no socket.
                            vinduList.RemoveAt(i);
                        }
                    }
                }
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Acts only on a machine that has a TCP socket: sends the &lt;MCL&gt; message on it, marks
        /// the socket and the machine as disconnected, stamps TimeOfDisconnect, and queues removal
        /// of its VinduWindow from the main window. Exceptions are printed, not thrown, so the
        /// caller's loop keeps going.
        /// </summary>
        public static void DisconnectVinda(Vinda vinda)
        {
            try
            {
                if (vinda.vinduSocket != null)
                {
                    string message = "<DNG><MCL></DNG>";
                    R1Manager.Connection.TcpService.SendMasterMessage(message, vinda.IpAddress, vinda.vinduSocket);
                    vinda.vinduSocket.Active = false;
                    vinda.VindaConnected = false;
                    vinda.TimeOfDisconnect = DateTime.UtcNow;
                    vinda.ConnectionInProgress = false;

                    // Open/close window MUST run on UI thread (Avalonia rule)
                    if (vinda.window != null)
                    {
                        // Posted rather than awaited, so the removal and IsButtonEnabled run later
                        // on the UI thread while the caller carries on.
                        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            try
                            {
                                var mainWindow = vinda.window as R1Manager.Views.MainWindow;
                                if (mainWindow != null)
                                {
                                    var wrapPanel = mainWindow.FindControl<Avalonia.Controls.WrapPanel>("VinduWrapPanel");
                                    if (wrapPanel != null)
                                    {
                                        // Find window by SerialNumber
                                        var winToRemove = wrapPanel.Children.ToArray();
                                        // Walks a copy taken by ToArray, so removals do not change
                                        // the sequence being iterated.
                                        foreach (var child in winToRemove)
                                        {
                                            // Matches by serial number, not by object, so every
                                            // panel in the wrap panel showing this machine is
                                            // removed.
                                            if (child is R1Manager.Views.VinduWindow vinduWin && vinduWin.vinda != null && vinduWin.vinda.SerialNumber == vinda.SerialNumber)
                                            {
                                                wrapPanel.Children.Remove(vinduWin);
                                            }
                                        }
                                    }
                                }
                                // Set whenever vinda.window was set, even if no main window, panel
                                // or matching child was found.
                                vinda.IsButtonEnabled = true;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine($"Error removing VinduWindow from UI: {ex.Message}");
                            }
                        });
                    }

                    Console.WriteLine($"Vinda {vinda.SerialNumber} disconnected due to heartbeat timeout.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error disconnecting Vinda {vinda.SerialNumber}: {ex.Message}");
            }
        }

        /// <summary>
        /// Only clears the flag; the loop ends after its current sleep and one more check.
        /// </summary>
        public static void StopHeartbeatMonitoring() => monitoringHeartbeats = false;

        /// <summary>
        /// Sends to the single given address on broadcastPort, not to a broadcast address, using a
        /// new client for each call. IPAddress.Parse throws FormatException on text that is not an
        /// address.
        /// </summary>
        public static void SendBroadcastMessage(string message, string unitIPAddress)
        {
            using UdpClient udpClient = new UdpClient();
            IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(unitIPAddress), broadcastPort);
            Byte[] senddata = Encoding.ASCII.GetBytes(message);
            _ = udpClient.Send(senddata, senddata.Length, ipe);
            udpClient.Close();
        }

        /// <summary>
        /// Exactly one handler runs per message, chosen by the first tag in this order that appears
        /// anywhere in the text; a message with none of them is ignored. Only
        /// ProcessBroadcastStatus catches its own exceptions, so errors in the others reach the
        /// caller.
        /// </summary>
        public static void MessageInputProcessing(string inputString, string unitIPAddress)
        {
            // The UDP and TCP threads and the heartbeat monitor take turns with the list, so an index
            // looked up here still points at the same machine when it is used.
            lock (vinduList)
            {
                if (inputString.IndexOf("<BST>") > -1) ProcessBroadcastStatus(inputString, unitIPAddress);
                else if (inputString.IndexOf("<MST>") > -1) ProcessManagementStatus(inputString, unitIPAddress);
                else if (inputString.IndexOf("<MSE><INIT>") > -1) ProcessInitSettings(inputString, unitIPAddress);
                else if (inputString.IndexOf("<MSE><1>") > -1) ProcessChanges(inputString, unitIPAddress);
                else if (inputString.IndexOf("<BLST>") > -1) ProcessBootloaderStatus(inputString, unitIPAddress);
                else if (inputString.IndexOf("<BLMST>") > -1) ProcessBootloaderManagementStatus(inputString, unitIPAddress);
                else if (inputString.IndexOf("<OTA>") > -1) ProcessOTA(inputString, unitIPAddress);
            }
        }

        private static void ProcessBroadcastStatus(string inputString, string unitIPAddress)
        {
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.LoadXml(inputString);
                // Accepts only a <DNG> root whose first child is <BST>; anything else is dropped
                // without a message.
                if (xmlDocument.DocumentElement?.Name == "DNG" && xmlDocument.DocumentElement?.FirstChild?.Name == "BST")
                {
                    string data = xmlDocument.DocumentElement?.FirstChild?.InnerText;
                    string[] elements = data.Split(',');
                    // Exactly seven comma fields are required, taken in the order of the variables
                    // below; any other count is ignored.
                    if (elements.Length == 7)
                    {
                        string serialNumber = elements[0];
                        string motorStatus = elements[1];
                        string depth = elements[2];
                        string pseudoBottom = elements[3];
                        string bottom = elements[4];
                        string requestL2SUpdate = elements[5];
                        string programVersion = elements[6];

                        // Depth is parsed with the invariant culture, so a decimal point is
                        // expected; bottom must be a whole number, or Convert throws and the catch
                        // below prints it.
                        double numericTmpValue = Convert.ToDouble(depth, CultureInfo.InvariantCulture);
                        int numericBottomValue = Convert.ToInt32(bottom);
                        // Bottom values above 999000 are stored as 0.
                        if (numericBottomValue > 999000) numericBottomValue = 0;

                        // Program versions below 130 have depth and bottom divided by 509. For
                        // example depth 1018 and bottom 2036 become 2.0 and 4; bottom uses integer
                        // division, so 2040 also gives 4.
                        if (Convert.ToInt32(programVersion) < 130)
                        {
                            if (numericTmpValue != 0) numericTmpValue = (numericTmpValue / 509);
                            if (numericBottomValue != 0) numericBottomValue = (numericBottomValue / 509);
                        }

                        // A known serial is refreshed in place, including its IP address, so a
                        // machine that changes address keeps its entry; an unknown serial is
                        // added.
                        int index = UdpBroadcastService.FindVindaBySerial(serialNumber);
                        if (index > -1)
                        {
                            vinduList[index].TimeOfHeartbeat = DateTime.UtcNow;
                            vinduList[index].MotorStatus = Convert.ToInt32(motorStatus);
                            // Convert.ToInt32 on a double rounds to the nearest integer, with ties
                            // going to the even one.
                            vinduList[index].DepthInMM = Convert.ToInt32(numericTmpValue);
                            vinduList[index].Pseudobottom = pseudoBottom == "1";
                            vinduList[index].Bottom = numericBottomValue;
                            vinduList[index].IpAddress = unitIPAddress;
                            // This status clears BootloaderMode, which ProcessBootloaderStatus
                            // sets.
                            vinduList[index].BootloaderMode = false;
                            vinduList[index].ProgramVersion = programVersion;
                            vinduList[index].MasterConnected = requestL2SUpdate == "1";
                        }
                        else
                        {
                            // Id is the list size before insertion; SettingsChanged starts at 0.
                            Vinda vinda = new Vinda
                            {
                                Id = vinduList.Count,
                                SerialNumber = serialNumber,
                                TimeOfHeartbeat = DateTime.UtcNow,
                                MotorStatus = Convert.ToInt32(motorStatus),
                                DepthInMM = Convert.ToInt32(numericTmpValue),
                                Pseudobottom = pseudoBottom == "1",
                                Bottom = numericBottomValue,
                                IpAddress = unitIPAddress,
                                BootloaderMode = false,
                                ProgramVersion = programVersion,
                                MasterConnected = requestL2SUpdate == "1",
                                SettingsChanged = 0
                            };
                            // Inserted by saved order rather than appended, which raises
                            // VinduListChanged.
                            AddInSavedOrder(vinda);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        private static void ProcessManagementStatus(string inputString, string unitIPAddress)
        {
            if (inputString.IndexOf("<MST>") > -1)
            {
                // Strips the exact wrapper text; anything else around the fields ends up inside
                // the first or last value.
                string stringValue = inputString.Replace("<DNG><MST>", "");
                stringValue = stringValue.Replace("</MST></DNG>", "");
                string[] values = stringValue.Split(',');
                // Eight fields are required. Unknown serials are ignored here, so a machine must
                // first appear through a broadcast or bootloader status.
                if (values.Length == 8)
                {
                    string serialNumber = values[0];
                    string motorStatus = values[1];
                    string sDepth = values[2];
                    string sPseudoBottom = values[3];
                    string sBottom = values[4];
                    string sVolt = values[5];
                    string sRotation = values[6];
                    string sAmp = values[7];

                    // Parsed with the current culture, unlike the broadcast depth.
                    double dDepth = Convert.ToDouble(sDepth);

                    // Any other unitSystem, including the default "m", leaves the depth unscaled.
                    // Example: 10 with "ft" gives 32.808, which is stored as 33.
                    if (unitSystem == "ft") dDepth *= 3.2808;
                    else if (unitSystem == "fa") dDepth *= 0.5468;

                    int nBottom = Convert.ToInt32(sBottom);
                    if (nBottom > 1000) nBottom = 0;

                    int index = UdpBroadcastService.FindVindaBySerial(serialNumber);
                    if (index > -1)
                    {
                        // A management status marks the machine connected and ends the handshake
                        // that ProcessInitSettings started.
                        vinduList[index].VindaConnected = true;
                        vinduList[index].TimeOfHeartbeat = DateTime.UtcNow;
                        vinduList[index].MotorStatus = Convert.ToInt32(motorStatus);
                        vinduList[index].DepthInMM = Convert.ToInt32(dDepth);
                        vinduList[index].Pseudobottom = sPseudoBottom == "1";
                        vinduList[index].IpAddress = unitIPAddress;
                        vinduList[index].Rpm = Convert.ToInt32(sRotation);
                        // Volts and amps arrive in tenths: 124 becomes 12.4.
                        vinduList[index].Volt = Convert.ToDouble(sVolt) / 10;
                        vinduList[index].Amper = Convert.ToDouble(sAmp) / 10;
                        // Links a socket only if none is linked yet. The loop does not stop at the
                        // first match, so if several active sockets share this IP, all of them get
                        // the serial and the last one stays linked.
                        if (vinduList[index].vinduSocket == null)
                        {
                            foreach (VinduSocket vSocket in SharedResources.vinduSockets)
                            {
                                if (vSocket.UnitIPaddress == unitIPAddress && vSocket.Active)
                                {
                                    vSocket.SerialNumber = serialNumber;
                                    vinduList[index].vinduSocket = vSocket;
                                }
                            }
                        }
                        vinduList[index].ConnectionInProgress = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a settings-init message: takes the serial from between the tags, links the TCP
        /// socket that has the sender's IP, marks a connection as in progress and replies with
        /// &lt;PCC&gt;. ProcessManagementStatus later clears ConnectionInProgress.
        /// </summary>
        private static void ProcessInitSettings(string inputString, string unitIPAddress)
        {
            string sInit = "<DNG><MSE><INIT>";
            string eInit = "</MSE></DNG>";
            int sIndex = inputString.IndexOf(sInit);
            int eIndex = inputString.IndexOf(eInit);
            if (sIndex > -1 && eIndex > -1)
            {
                int offset = sIndex + sInit.Length;
                // With the start tag at position 0, the offset is 16 and eIndex - 12 - 4 equals
                // eIndex - 16, which is the serial's length. The check below returns when the
                // result falls outside the string.
                int length = eIndex - eInit.Length - 4;
                if (length < 0 || offset + length > inputString.Length) return;
                string serialNumber = inputString.Substring(offset, length);
                int index = UdpBroadcastService.FindVindaBySerial(serialNumber);
                if (index == -1) return;
                vinduList[index].IpAddress = unitIPAddress;
                // Unlike ProcessManagementStatus, Active is not checked and an existing link is
                // replaced, so the last socket with this IP wins. If none matches, vinduSocket
                // keeps its previous value.
                foreach (VinduSocket vSocket in SharedResources.vinduSockets)
                {
                    if (vSocket.UnitIPaddress == unitIPAddress)
                    {
                        vSocket.SerialNumber = serialNumber;
                        vinduList[index].vinduSocket = vSocket;
                    }
                }
                vinduList[index].TimeOfAttemptedConnection = DateTime.UtcNow;
                vinduList[index].ConnectionInProgress = true;
                TcpService.SendMasterMessage("<DNG><PCC></DNG>", unitIPAddress, vinduList[index].vinduSocket);
            }
        }

        // A machine with a saved order (MainWindow.VindaDrop writes it) goes before the first listed
        // machine with a later one; one with none goes last.
        private static void AddInSavedOrder(Vinda vinda)
        {
            // Example: the listed machines have saved orders 0, 2 and 5, and the new one has 3.
            // TakeWhile counts 0 and 2, stops at 5, and the new entry goes in at index 2.
            int order = SavedOrder(vinda);
            vinduList.Insert(order < 0 ? vinduList.Count : vinduList.TakeWhile(v => SavedOrder(v) <= order).Count(), vinda);
        }

        /// <summary>
        /// Looks up the machine's serial in the app's ConfigurationFile.Vindas and returns -1 when
        /// the app, its configuration or a matching entry is missing.
        /// </summary>
        private static int SavedOrder(Vinda vinda) =>
            (Avalonia.Application.Current as App)?.ConfigurationFile?.Vindas.FirstOrDefault(v => v.SerialNumber == vinda.SerialNumber)?.Order ?? -1;

        /// <summary>
        /// Linear search that returns the index of the first entry with this serial, or -1. Callers
        /// that then index vinduList rely on holding its lock so the index stays valid.
        /// </summary>
        public static int FindVindaBySerial(string ser)
        {
            if (vinduList.Count > 0)
            {
                foreach (Vinda vinda in vinduList)
                {
                    if (vinda.SerialNumber == ser) return vinduList.IndexOf(vinda);
                }
            }
            return -1;
        }

        /// <summary>
        /// Works like FindVindaBySerial but matches on IP address; if two entries share an IP, the
        /// first one listed is returned.
        /// </summary>
        public static int FindVindaByIp(string ip)
        {
            if (vinduList.Count > 0)
            {
                foreach (Vinda vinda in vinduList)
                {
                    if (vinda.IpAddress == ip) return vinduList.IndexOf(vinda);
                }
            }
            return -1;
        }

        /// <summary>
        /// Lets subscribers watch list changes through a static event without holding the
        /// collection.
        /// </summary>
        private static void OnVinduListChanged(object? sender, NotifyCollectionChangedEventArgs e) => VinduListChanged?.Invoke(sender, e);

        /// <summary>
        /// Applies a settings report. The first comma field after &lt;1&gt; is the serial, and
        /// every later field containing '&lt;' carries an id and a value. Values equal to the
        /// current one, or that CheckSpecialValue accepts, are skipped; the rest go through
        /// SetControlVariableFromVinda, and the panel is refreshed once at the end.
        /// </summary>
        private static void ProcessChanges(string inputString, string unitIPAddress)
        {
            // <DNG><MSE><1>
            string[] parts = inputString.Split("<1>");
            if (parts.Length < 2) return;
            string[] settings = parts[1].Split(",");
            string serial = settings[0];

            int vindaIndex = UdpBroadcastService.FindVindaBySerial(serial);
            if (vindaIndex == -1) return;
            Vinda vinda = vinduList[vindaIndex];
            foreach (string str in settings)
            {
                // Trace for the fields "<5>3" and "<7>1</MSE></DNG>": dropping '<' gives "5>3" and
                // "7>1/MSE>/DNG>". The end marker and each '>' then become commas, giving "5,3"
                // and "7,1,", so id 5 gets 3 and id 7 gets 1.
                if (str.IndexOf('<') > -1)
                {
                    string setting = str.Replace("<", "");
                    if (setting.IndexOf("/MSE>/DNG>") > -1)
                    {
                        setting = setting.Replace("/MSE>/DNG>", ",");
                    }
                    setting = setting.Replace(">", ",");
                    string[] idAndValue = setting.Split(",");
                    // Fields whose id or value is not an integer are skipped.
                    if (idAndValue.Length < 2 || !int.TryParse(idAndValue[0], out int index) || !int.TryParse(idAndValue[1], out int value))
                        continue;
                    VindaVariable vindaVariable = vinda.GetControlVariable(index);

                    if (vindaVariable.GetValue() == value)
                    {
                        continue;
                    }
                    if (vinda.CheckSpecialValue(index, value))
                    {
                        continue;
                    }
                    vinda.SetControlVariableFromVinda(index, value);
                }
            }
            // Called whenever the serial was found, even if no value changed.
            SharedResources.UpdatePanel(vinda);
        }

        /// <summary>
        /// Handles firmware-update messages from a machine found by its sender IP. Packet requests
        /// are answered with binary data over TCP, and errors and completion are recorded on the
        /// Vinda. A pending cancel is sent first, and the same message is still processed
        /// afterwards.
        /// </summary>
        private static void ProcessOTA(string inputString, string unitIPAddress)
        {
            // OTA Update Mode
            string message = inputString.Replace("<DNG><OTA>", "");
            message = message.Replace("</OTA></DNG>", "");

            int indexOfVinda = FindVindaByIp(unitIPAddress);
            if (indexOfVinda == -1) return;

            Vinda vinda = vinduList[indexOfVinda];

            if (vinda.OtaCancel)
            {
                vinda.OtaCancel = false;
                vinda.OtaUpdateInProgress = false;
                TcpService.CancelUpdate(unitIPAddress, vinda.vinduSocket);
            }

            // Packet request
            if ((message.IndexOf("<SN>") > -1) && (message.IndexOf("<VER>") > -1))
            {
                message = message.Replace("<SN>", "");
                message = message.Replace("</SN>", ",");
                message = message.Replace("<VER>", "");
                message = message.Replace("</VER>", ",");
                message = message.Replace("<PACKET>", "");
                message = message.Replace("</PACKET>", ",");

                // For "<SN>X</SN><VER>131</VER><PACKET>7</PACKET>" the replacements give
                // "X,131,7,", so data[1] holds the version and data[2] the packet.
                string[] data = message.Split(",");
                if (data.Length < 3) return;

                if (!int.TryParse(data[1], out int programVersion)) return;
                if (!int.TryParse(data[2], out int packetRequested)) return;
                vinda.OtaPacket = packetRequested;

                byte[] otaMessageBuffer = new byte[1];
                // The size argument depends on the packet text: exactly "4096" or "2048" selects
                // that size, and any other value uses 1024.
                if (data[2] == "4096")
                    otaMessageBuffer = OTAMessageHelper.PrepareOTAMessageBinary(programVersion, packetRequested, false, 4096);
                else if (data[2] == "2048")
                    otaMessageBuffer = OTAMessageHelper.PrepareOTAMessageBinary(programVersion, packetRequested, false, 2048);
                else
                    otaMessageBuffer = OTAMessageHelper.PrepareOTAMessageBinary(programVersion, packetRequested, false, 1024);

                TcpService.SendMasterByteMessage(otaMessageBuffer, unitIPAddress, vinda.vinduSocket);
            }
            else if ((message.IndexOf("<ERROR>") > -1))
            {
                message = message.Replace("<SN>", "");
                message = message.Replace("</SN>", ",");
                message = message.Replace("<ERROR>", "");
                message = message.Replace("</ERROR>", ",");
                message = message.Replace("<PACKET>", "");
                message = message.Replace("</PACKET>", ",");

                string[] data = message.Split(",");
                if (data.Length < 3) return;
                string serial = data[0];
                string errorMessage = data[1];
                string packetId = data[2];

                // The Vinda is found again by the serial in the message, not the one matched by IP
                // above.
                HandleOtaError(serial, errorMessage, packetId);
            }
            else if ((message.IndexOf("<OK>") > -1))
            {
                // Clearing the in-progress flag lets the heartbeat loop time this machine out
                // again.
                vinda.OtaUpdateInProgress = false;
                vinda.OtaResult = 1;
            }
        }

        /// <summary>
        /// Maps an error text to the machine's update state. COMPARE and CHECKSUM stop the update
        /// and count the error without touching OtaResult; the timeouts set OtaResult to -1 and
        /// ERASE sets it to -2. Unknown texts and unknown serials change nothing.
        /// </summary>
        private static void HandleOtaError(string serial, string error, string packet)
        {
            int index = FindVindaBySerial(serial);
            if (index == -1) return;

            Vinda vinda = vinduList[index];

            if (error == "COMPARE")
            {
                vinda.OtaUpdateInProgress = false;
                vinda.OtaCompareErrorCount++;
            }
            else if (error == "CHECKSUM")
            {
                vinda.OtaUpdateInProgress = false;
                vinda.OtaCrcErrorCount++;
            }
            else if (error == "TIMEOUT" || error == "RETRY TIMEOUT")
            {
                vinda.OtaUpdateInProgress = false;
                vinda.OtaResult = -1;
            }
            else if (error == "ERASE")
            {
                vinda.OtaUpdateInProgress = false;
                vinda.OtaResult = -2;
            }
        }

        /// <summary>
        /// Handles a status from a machine in bootloader mode: at least six comma fields with the
        /// serial first. A known machine is refreshed, marked connected and switched to bootloader
        /// mode; an unknown one is added in saved order.
        /// </summary>
        private static void ProcessBootloaderStatus(string inputString, string unitIPAddress)
        {
            string message = inputString.Replace("<DNG><BLST>", "");
            message = message.Replace("</BLST></DNG>", "");
            string[] elements = message.Split(",");
            if (elements.Length < 6) return;
            string serialNumber = elements[0];
            string currentVersion = elements[1];
            string newVersion = elements[2];
            string requestL2SUpdate = elements[3];
            string sIntProgVersion = elements[4];
            string sPulseLimit = elements[5];

            // Process bootloader status
            int index = UdpBroadcastService.FindVindaBySerial(serialNumber);
            if (index > -1)
            {
                Vinda vinda = vinduList[index];
                vinda.TimeOfHeartbeat = DateTime.UtcNow;
                vinda.IpAddress = unitIPAddress;
                vinda.MasterConnected = requestL2SUpdate == "1";
                vinda.CurrentVersion = currentVersion;
                vinda.NewVersion = newVersion;
                vinda.BootloaderMode = true;
                vinda.ProgramVersion = sIntProgVersion;
                vinda.VindaConnected = true;
            }
            else
            {
                Vinda vinda = new Vinda
                {
                    Id = vinduList.Count,
                    TimeOfHeartbeat = DateTime.UtcNow,
                    SerialNumber = serialNumber,
                    IpAddress = unitIPAddress,
                    MasterConnected = requestL2SUpdate != "0",
                    CurrentVersion = currentVersion,
                    NewVersion = newVersion,
                    BootloaderMode = true,
                    VindaConnected = true,
                    SettingsChanged = 0
                };
                AddInSavedOrder(vinda);
            }
        }

        /// <summary>
        /// Takes the serial from between the &lt;BLMST&gt; tags, links the socket with the sender's
        /// IP as ProcessInitSettings does, and replies with &lt;PCC&gt;; unlike that handler, it
        /// does not set ConnectionInProgress.
        /// </summary>
        private static void ProcessBootloaderManagementStatus(string inputString, string unitIPAddress)
        {
            string start = "<DNG><BLMST>";
            string end = "</BLMST></DNG>";
            int sIndex = inputString.IndexOf(start);
            int eIndex = inputString.IndexOf(end);
            if (sIndex > -1 && eIndex > -1)
            {
                int offset = sIndex + start.Length;
                // Here the length is measured from the end of the start tag, so the serial is
                // whatever lies between the tags, wherever they sit in the text.
                int length = eIndex - offset;
                if (length < 0 || offset + length > inputString.Length) return;
                string serialNumber = inputString.Substring(offset, length);
                int index = UdpBroadcastService.FindVindaBySerial(serialNumber);
                if (index == -1) return;
                vinduList[index].IpAddress = unitIPAddress;
                foreach (VinduSocket vSocket in SharedResources.vinduSockets)
                {
                    if (vSocket.UnitIPaddress == unitIPAddress)
                    {
                        vSocket.SerialNumber = serialNumber;
                        vinduList[index].vinduSocket = vSocket;
                    }
                }
                TcpService.SendMasterMessage("<DNG><PCC></DNG>", unitIPAddress, vinduList[index].vinduSocket);
            }
        }
    }
}
