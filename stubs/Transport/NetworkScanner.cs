// Stand-in for the maker's controller library, which can't be had here: a scanner of the network
// file for the controllers of one kind.
using System;
using System.Collections.Generic;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport
{
  public abstract class NetworkScanner : IDisposable
  {
    public event Handler<ControllerInfo> NewController;

    public event Handler<ControllerInfo> DroppedController;

    private bool m_Virtual;
    private List<ControllerInfo> m_Found;

    protected NetworkScanner(bool isVirtual)
    {
      m_Virtual = isVirtual;
      m_Found = new List<ControllerInfo>();
    }

    /// <summary>
    /// Reports each controller of this kind in the network file, those reported before included,
    /// then drops each one the previous scan reported that is gone.
    /// </summary>
    public void Scan()
    {
      List<ControllerInfo> found = new List<ControllerInfo>();
      foreach (XmlElement entry in Network.Controllers())
        if ((entry.GetAttribute("Virtual") == "true") == m_Virtual)
          found.Add(new ControllerInfo(entry));

      List<ControllerInfo> previous = m_Found;
      m_Found = found;

      foreach (ControllerInfo info in found)
        if (NewController != null)
          NewController(info);

      foreach (ControllerInfo info in previous)
        if (found.Contains(info) == false && DroppedController != null)
          DroppedController(info);
    }

    /// <summary>
    /// Nothing to release: Scan reads the file on the calling thread.
    /// </summary>
    public void Dispose()
    {
    }
  }
}
