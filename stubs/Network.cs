// Stand-in for the robot controllers on the network, which can't be had here: the network is the
// XML file named by the environment variable IRC5_NETWORK.
using System;
using System.IO;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
  internal static class Network
  {
    /// <summary>
    /// Reads the controller entries of the network file; none when the variable is unset or the
    /// file is missing.
    /// </summary>
    public static XmlNodeList Controllers()
    {
      XmlDocument document = new XmlDocument();
      string path = Environment.GetEnvironmentVariable("IRC5_NETWORK");
      if (String.IsNullOrEmpty(path) == false && File.Exists(path))
      {
        // Shared for writing, so the file can be edited while it is read.
        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
          document.Load(stream);
      }
      return document.SelectNodes("/Network/Controller");
    }
  }
}
