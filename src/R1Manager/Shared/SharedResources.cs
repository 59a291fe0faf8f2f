using Avalonia;
using Avalonia.Media.Imaging;
using R1_Setup;
using R1_Setup.Repositories;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Timers;
using System.Threading;
using System.Net.Http;

namespace R1Manager.Shared
{
    public class SharedResources
    {
        /// <summary>
        /// Static, so one list is shared by every caller that reaches it through this class.
        /// </summary>
        public static List<VinduSocket> vinduSockets = new List<VinduSocket>();
        /// <summary>
        /// Within this class it is written only by FindIP, so it stays null until a FindIP call
        /// succeeds. GetIpAddress returns it as its fallback.
        /// </summary>
        public static string? masterIPAddress;
        public static string? GetIpAddress(string reelIpAddress)
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkInterface in networkInterfaces)
            {
                // Only Wi-Fi and Ethernet are considered, so loopback, tunnel and other interface
                // types are never matched here.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    // Interfaces that are down are skipped even if they still have addresses
                    // configured.
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties properties = networkInterface.GetIPProperties();
                        foreach (UnicastIPAddressInformation ipInfo in properties.UnicastAddresses)
                        {
                        // Check for IPv4 address (AddressFamily.InterNetwork)
                        if (ipInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                // The mask is fixed at /24 whatever prefix the interface really
                                // uses, so two hosts on a wider subnet only match when their first
                                // three octets are equal.
                                if (AreInSameSubnet(ipInfo.Address.ToString(), reelIpAddress, "255.255.255.0"))
                            {
                                    return ipInfo.Address.ToString();
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no interface shares the /24 with the reel address; the result is
            // whatever FindIP last stored, or null.
            return masterIPAddress;
        }
        /// <summary>
        /// Returns true and records the first IPv4 address of the first up interface of
        /// networkType. Returns false when there is none, leaving masterIPAddress at its previous
        /// value rather than clearing it.
        /// </summary>
        public static bool FindIP(NetworkInterfaceType networkType)
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkInterface in networkInterfaces)
            {
                if (networkInterface.NetworkInterfaceType == networkType)
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties properties = networkInterface.GetIPProperties();
                        foreach (UnicastIPAddressInformation ipInfo in properties.UnicastAddresses)
                        {
                            // Check for IPv4 address (AddressFamily.InterNetwork)
                            if (ipInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                // This side effect supplies the fallback value returned by
                                // GetIpAddress.
                                masterIPAddress = ipInfo.Address.ToString();
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        static bool AreInSameSubnet(string ip1, string ip2, string subnetMask)
        {
            byte[] ipBytes1 = IPAddress.Parse(ip1).GetAddressBytes();
            byte[] ipBytes2 = IPAddress.Parse(ip2).GetAddressBytes();
            byte[] subnetMaskBytes = IPAddress.Parse(subnetMask).GetAddressBytes();

            for (int i = 0; i < ipBytes1.Length; i++)
            {
                // The first masked byte that differs ends the comparison with false.
                if ((ipBytes1[i] & subnetMaskBytes[i]) != (ipBytes2[i] & subnetMaskBytes[i]))
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Fills Panel row 0 at indices 0 to 4, and rows 1 and 2 at indices 0 to 9, so those rows
        /// must be at least that long. ControlVariables must accept every key used below. Each
        /// branch writes every one of those slots, with null marking an empty one, so no control
        /// from the previous fishing system remains.
        /// </summary>
        public static void UpdatePanel(Vinda vinda)
        {
            // This switch lays out rows 0 and 1. Any system without its own case here, such as DNG
            // or bait, gets the default layout.
            switch (vinda.CurrentFishingSystem)
            {
                case FishingSystemIDRepo.squid:
                    // Squid fills all five slots of row 0 and three slots of row 1.
                    vinda.Panel[0][0] = vinda.ControlVariables[10131];
                    vinda.Panel[0][1] = vinda.ControlVariables[10132];
                    vinda.Panel[0][2] = vinda.ControlVariables[10133];
                    vinda.Panel[0][3] = vinda.ControlVariables[10134];
                    vinda.Panel[0][4] = vinda.ControlVariables[10135];
                    vinda.Panel[1][0] = vinda.ControlVariables[10136];
                    vinda.Panel[1][1] = vinda.ControlVariables[10137];
                    // Control 10210 comes right after the system's own controls in the squid,
                    // mackerel and default layouts. It does not appear in the lineHaul or
                    // mackerelBelt layouts.
                    vinda.Panel[1][2] = vinda.ControlVariables[10210];
                    vinda.Panel[1][3] = null;
                    vinda.Panel[1][4] = null;
                    vinda.Panel[1][5] = null;
                    vinda.Panel[1][6] = null;
                    vinda.Panel[1][7] = null;
                    vinda.Panel[1][8] = null;
                    vinda.Panel[1][9] = null;
                    break;
                case FishingSystemIDRepo.mackerel:
                    vinda.Panel[0][0] = vinda.ControlVariables[10111];
                    vinda.Panel[0][1] = vinda.ControlVariables[10112];
                    vinda.Panel[0][2] = vinda.ControlVariables[10113];
                    vinda.Panel[0][3] = vinda.ControlVariables[10114];
                    vinda.Panel[0][4] = vinda.ControlVariables[10210];
                    vinda.Panel[1][0] = null;
                    vinda.Panel[1][1] = null;
                    vinda.Panel[1][2] = null;
                    vinda.Panel[1][3] = null;
                    vinda.Panel[1][4] = null;
                    vinda.Panel[1][5] = null;
                    vinda.Panel[1][6] = null;
                    vinda.Panel[1][7] = null;
                    vinda.Panel[1][8] = null;
                    vinda.Panel[1][9] = null;
                    break;
                case FishingSystemIDRepo.lineHaul:
                    // Line haul shows only two controls, both in row 0, and leaves all of row 1
                    // empty.
                    vinda.Panel[0][0] = vinda.ControlVariables[10102];
                    vinda.Panel[0][1] = vinda.ControlVariables[10141];
                    vinda.Panel[0][2] = null;
                    vinda.Panel[0][3] = null;
                    vinda.Panel[0][4] = null;
                    vinda.Panel[1][0] = null;
                    vinda.Panel[1][1] = null;
                    vinda.Panel[1][2] = null;
                    vinda.Panel[1][3] = null;
                    vinda.Panel[1][4] = null;
                    vinda.Panel[1][5] = null;
                    vinda.Panel[1][6] = null;
                    vinda.Panel[1][7] = null;
                    vinda.Panel[1][8] = null;
                    vinda.Panel[1][9] = null;
                    break;
                case FishingSystemIDRepo.mackerelBelt:
                    // The belt variant reuses several mackerel controls but in a different order,
                    // moving 10112 and 10113 down to row 1.
                    vinda.Panel[0][0] = vinda.ControlVariables[10111];
                    vinda.Panel[0][1] = vinda.ControlVariables[10114];
                    vinda.Panel[0][2] = vinda.ControlVariables[10115];
                    vinda.Panel[0][3] = vinda.ControlVariables[10121];
                    vinda.Panel[0][4] = vinda.ControlVariables[10122];
                    vinda.Panel[1][0] = vinda.ControlVariables[10112];
                    vinda.Panel[1][1] = vinda.ControlVariables[10113];
                    vinda.Panel[1][2] = null;
                    vinda.Panel[1][3] = null;
                    vinda.Panel[1][4] = null;
                    vinda.Panel[1][5] = null;
                    vinda.Panel[1][6] = null;
                    vinda.Panel[1][7] = null;
                    vinda.Panel[1][8] = null;
                    vinda.Panel[1][9] = null;
                    break;
                default:
                    vinda.Panel[0][0] = vinda.ControlVariables[10101];
                    vinda.Panel[0][1] = vinda.ControlVariables[10102];
                    vinda.Panel[0][2] = vinda.ControlVariables[10103];
                    vinda.Panel[0][3] = vinda.ControlVariables[10104];
                    vinda.Panel[0][4] = vinda.ControlVariables[10105];
                    // Control 10208's own value decides the tail of row 1. For example, a value of
                    // 1 inserts 10291 at slot 8 and pushes 10210 to slot 9. A value of 0 or less
                    // puts 10210 at slot 8 and leaves slot 9 empty.
                    if (vinda.ControlVariables[10208].Value > 0)
                    {
                        vinda.Panel[1][0] = vinda.ControlVariables[10201];
                        vinda.Panel[1][1] = vinda.ControlVariables[10202];
                        vinda.Panel[1][2] = vinda.ControlVariables[10203];
                        vinda.Panel[1][3] = vinda.ControlVariables[10204];
                        vinda.Panel[1][4] = vinda.ControlVariables[10205];
                        vinda.Panel[1][5] = vinda.ControlVariables[10206];
                        vinda.Panel[1][6] = vinda.ControlVariables[10207];
                        vinda.Panel[1][7] = vinda.ControlVariables[10208];
                        vinda.Panel[1][8] = vinda.ControlVariables[10291];
                        vinda.Panel[1][9] = vinda.ControlVariables[10210];
                    }
                    else
                    {
                        vinda.Panel[1][0] = vinda.ControlVariables[10201];
                        vinda.Panel[1][1] = vinda.ControlVariables[10202];
                        vinda.Panel[1][2] = vinda.ControlVariables[10203];
                        vinda.Panel[1][3] = vinda.ControlVariables[10204];
                        vinda.Panel[1][4] = vinda.ControlVariables[10205];
                        vinda.Panel[1][5] = vinda.ControlVariables[10206];
                        vinda.Panel[1][6] = vinda.ControlVariables[10207];
                        vinda.Panel[1][7] = vinda.ControlVariables[10208];
                        vinda.Panel[1][8] = vinda.ControlVariables[10210];
                        vinda.Panel[1][9] = null;
                    }
                    break;
            }
            // Row 2 depends only on this flag, not on the fishing system. Both branches share
            // seven controls (10304 to 10309 and 10311) but place some of them in different slots.
            if (vinda.ControlVariables[10705].Value > 0) //Split Floatation Controls Enabled
            {
                // Only this branch shows 10301 to 10303, and it fills all ten slots.
                vinda.Panel[2][0] = vinda.ControlVariables[10301];
                vinda.Panel[2][1] = vinda.ControlVariables[10302];
                vinda.Panel[2][2] = vinda.ControlVariables[10303];
                vinda.Panel[2][3] = vinda.ControlVariables[10304];
                vinda.Panel[2][4] = vinda.ControlVariables[10305];
                vinda.Panel[2][5] = vinda.ControlVariables[10311];
                vinda.Panel[2][6] = vinda.ControlVariables[10306];
                vinda.Panel[2][7] = vinda.ControlVariables[10307];
                vinda.Panel[2][8] = vinda.ControlVariables[10308];
                vinda.Panel[2][9] = vinda.ControlVariables[10309];
            }
            else //Show Height Lock Buttons and normal Floatation
            {
                // Only this branch shows 10313 and 10310, and it leaves slot 9 empty.
                vinda.Panel[2][0] = vinda.ControlVariables[10313];
                vinda.Panel[2][1] = vinda.ControlVariables[10307];
                vinda.Panel[2][2] = vinda.ControlVariables[10308];
                vinda.Panel[2][3] = vinda.ControlVariables[10304];
                vinda.Panel[2][4] = vinda.ControlVariables[10305];
                vinda.Panel[2][5] = vinda.ControlVariables[10311];
                vinda.Panel[2][6] = vinda.ControlVariables[10310];
                vinda.Panel[2][7] = vinda.ControlVariables[10306];
                vinda.Panel[2][8] = vinda.ControlVariables[10309];
                vinda.Panel[2][9] = null;
            }
            // Picks the icon for the system. A system with no case here leaves FishingSystemImage
            // unchanged from its previous value. Each path is relative, so it resolves against the
            // process's current working directory, and the Bitmap constructor throws if the file
            // is not found there.
            switch (vinda.CurrentFishingSystem)
            {
                case FishingSystemIDRepo.DNG:
                    // A new Bitmap is created on every call, even when the system has not changed.
                    vinda.FishingSystemImage = new Bitmap("Assets/DNG_Icon.png");
                    break;
                case FishingSystemIDRepo.bait:
                    vinda.FishingSystemImage = new Bitmap("Assets/Bait_Icon.png");
                    break;
                case FishingSystemIDRepo.pollock:
                    vinda.FishingSystemImage = new Bitmap("Assets/Pollock_Icon.png");
                    break;
                case FishingSystemIDRepo.step:
                    vinda.FishingSystemImage = new Bitmap("Assets/Step_Jigging_Icon.png");
                    break;
                case FishingSystemIDRepo.squid:
                    vinda.FishingSystemImage = new Bitmap("Assets/Squid_Icon.png");
                    break;
                case FishingSystemIDRepo.mackerel:
                    vinda.FishingSystemImage = new Bitmap("Assets/Mackerel_Icon.png");
                    break;
                case FishingSystemIDRepo.norway:
                    vinda.FishingSystemImage = new Bitmap("Assets/Norwegian_FS.png");
                    break;
                case FishingSystemIDRepo.faroe:
                    vinda.FishingSystemImage = new Bitmap("Assets/Faroese_FS.png");
                    break;
                case FishingSystemIDRepo.brake:
                vinda.FishingSystemImage = new Bitmap("Assets/Brake_Icon.png");
                    break;
                case FishingSystemIDRepo.lineHaul:
                    vinda.FishingSystemImage = new Bitmap("Assets/Line_Haul_Icon.png");
                    break;
                case FishingSystemIDRepo.mackerelScotland:
                    vinda.FishingSystemImage = new Bitmap("Assets/Mackerel_Scotland_Icon.png");
                    break;
                case FishingSystemIDRepo.mackerelBelt:
                    vinda.FishingSystemImage = new Bitmap("Assets/Mackerel_Belt_Icon.png");
                    break;
                case FishingSystemIDRepo.search:
                    vinda.FishingSystemImage = new Bitmap("Assets/Total_Search_Icon.png");
                    break;
                case FishingSystemIDRepo.searchDown:
                    vinda.FishingSystemImage = new Bitmap("Assets/Search_Down_Icon.png");
                    break;
                case FishingSystemIDRepo.searchUp:
                    vinda.FishingSystemImage = new Bitmap("Assets/Search_Up_Icon.png");
                    break;
            }
        }

    }

}
