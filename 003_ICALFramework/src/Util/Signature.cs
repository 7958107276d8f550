/*
 * Collects an IP address, a UTC timestamp, the machine name, a domain-qualified user name and the
 * first network interface's MAC. It converts them to and from a semicolon-delimited string. Init
 * fills the fields from the environment, toString writes them between semicolons, and ReadFrom
 * reads them back from the end of a longer string.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace ICAL.Framework.Util
{
  internal class Signature
  {
    public string strIP;
    public string strDateTime;
    public string strMachineName;
    public string strUserName;
    public string strMAC;

    public void Init()
    {
      strIP = "127.0.0.1";

      try
      {
        IPAddress[] hostIPs = Dns.GetHostAddresses("");
        foreach (IPAddress oIP in hostIPs)
        {
          if (!oIP.IsIPv6LinkLocal)
          {
            strIP = oIP.ToString();
            break;
          }
        }
      }
      catch (Exception)
      {
      }

      // UTC time with second precision in a sortable format.
      strDateTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
      strMachineName = Environment.MachineName;

      if (Environment.UserDomainName.Length > 0)
        strUserName = Environment.UserDomainName + "\\" + Environment.UserName;
      else
        strUserName = Environment.UserName;

      NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
      if (interfaces.Length != 0)
      {
        // Only the first interface returned is read, whatever its type or state.
        strMAC = interfaces[0].GetPhysicalAddress().ToString();
      }
      else
      {
        strMAC = "";
      }
    }


    /// <summary>Merkmal aus der Zeichenkette entnehmen.</summary>
    /// <param name="strString">Zeichenkette</param>
    /// <returns>Anzahl der extrahierten Zeichen aus der Zeichenkette</returns>
    public int ReadFrom(string strString)
    {
      // Fields are taken from the end, so other text may precede them. "A;B;C;D;E;F;" splits into
      // seven parts with an empty last one, giving IP B, time C, machine D, user E and MAC F.
      if (!strString.EndsWith(";"))
        return 0;

      string[] words = strString.Split(';');
      int n = words.Length;
      if (n < 7)
        return 0;

      strMAC = words[n - 2];
      strUserName = words[n - 3];
      strMachineName = words[n - 4];
      strDateTime = words[n - 5];
      strIP = words[n - 6];
      // Returns the length of the rebuilt signature, which is 11 characters for ";B;C;D;E;F;" in
      // that example.
      return toString().Length;
    }

    /// <summary>Merkmal als Zeichenkette ausgeben.</summary>
    /// <returns>Zeichenkette</returns>
    public string toString()
    {
      return ";" + strIP + ";" + strDateTime + ";" + strMachineName + ";" + strUserName + ";" + strMAC + ";";
    }

  } // class Signature
}
