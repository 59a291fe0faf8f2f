/*
 * Adds an inbound UDP allow rule for a port through netsh, unless the Windows firewall already has
 * a rule with the given name that admits that port. The check uses the HNetCfg.FwPolicy2 COM
 * object through dynamic. It reads each rule's protocol and local ports and passes the port lists
 * to PortListContains. If the ProgID is missing or the COM path throws, the method falls through
 * to netsh.
 */
using System;
using System.Diagnostics;

namespace R1Manager.Services;

/// <summary>
/// Ensures incoming UDP for <paramref name="port"/> is allowed on Windows (netsh or COM API via dynamic).
/// </summary>
public static class FirewallHelper
{
    /// <summary>
    /// Returns early only when a matching rule is found; otherwise it runs netsh and blocks until
    /// netsh exits. Rules are matched by name alone, case-insensitively, so a rule with a different
    /// name that admits the port does not count.
    /// </summary>
    public static void EnsurePortAllowed(int port, string ruleName = "R1Manager UDP Port")
    {
        try
        {
            var fwType = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            if (fwType != null)
            {
                dynamic? fwPolicy = Activator.CreateInstance(fwType);
                foreach (dynamic rule in fwPolicy!.Rules)
                {
                    try
                    {
                        string? ruleNameStr = rule.Name as string;
                        if (!string.Equals(ruleNameStr, ruleName, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // Protocol stays 0 when the property cannot be read, so such a rule can
                        // only match through its port list.
                        var protocol = 0;
                        try { protocol = (int)rule.Protocol; }
                        catch { /* ignore */ }

                        string? localPorts = null;
                        try { localPorts = rule.LocalPorts as string; }
                        catch { /* ignore */ }

                        // Falls back to a LocalPort property when LocalPorts is empty or
                        // unreadable.
                        try
                        {
                            if (string.IsNullOrEmpty(localPorts))
                            {
                                localPorts = rule.LocalPort as string;
                            }
                        }
                        catch { /* ignore */ }

                        // UDP is 17; TCP is 6.
                        if (protocol == 17)
                        {
                            if (string.IsNullOrEmpty(localPorts))
                            {
                                // Serious green light - this rule already exists.
                                return;
                            }

                            if (PortListContains(localPorts, port))
                            {
                                return;
                            }
                        }
                        else
                        {
                            // A protocol-256 rule with no port list is accepted; any other
                            // protocol is accepted when its port list covers the port.
                            if (protocol == 256 && string.IsNullOrEmpty(localPorts)) // ANY
                            {
                                return;
                            }

                            if (!string.IsNullOrEmpty(localPorts) && PortListContains(localPorts, port))
                            {
                                return;
                            }
                        }
                    }
                    catch
                    {
                        // Ignore malformed rules
                    }
                }
            }
        }
        catch
        {
            // Fall through to netsh
        }

        // Double quotes are removed so the name cannot close the quoted name= argument; a null
        // ruleName gives an empty name.
        var safeRuleName = ruleName?.Replace("\"", string.Empty);

        var psi = new ProcessStartInfo
        {
            FileName = "netsh",
            Arguments =
                $"advfirewall firewall add rule name=\"{safeRuleName}\" dir=in action=allow protocol=UDP localport={port}",
            UseShellExecute = false,
            CreateNoWindow = true
        };

        // Blocks until netsh exits; the process handle is then released.
        using Process? netsh = Process.Start(psi);
        netsh?.WaitForExit();
    }

    /// <summary>
    /// Parses a comma-separated list of single ports, ranges and Any. For example, with "80,
    /// 5000-5010" and port 5005 the range entry matches, while entries such as "a-b" or "1-2-3" are
    /// skipped.
    /// </summary>
    private static bool PortListContains(string localPorts, int port)
    {
        if (string.IsNullOrWhiteSpace(localPorts))
        {
            return false;
        }

        if (string.Equals(localPorts.Trim(), "Any", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var parts = localPorts.Split(',', StringSplitOptions.RemoveEmptyEntries);
        foreach (var part in parts)
        {
            var p = part.Trim();
            if (string.Equals(p, "Any", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Ranges include both ends; a reversed range such as 10-5 never matches.
            if (p.Contains('-'))
            {
                var bits = p.Split('-');
                if (bits.Length == 2
                    && int.TryParse(bits[0], out var start)
                    && int.TryParse(bits[1], out var end))
                {
                    if (port >= start && port <= end)
                    {
                        return true;
                    }
                }
                continue;
            }

            // Entries that fail to parse as numbers are ignored.
            if (int.TryParse(p, out var single) && single == port)
            {
                return true;
            }
        }

        return false;
    }
}
