// Stand-in for the maker's controller library, which can't be had here: what a scanner tells of a
// controller it found, taken from the controller's entry in the network file.
using System;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
  public class ControllerInfo
  {
    private string m_GUID;
    private string m_SystemName;
    private string m_ControllerName;
    private string m_ControllerID;
    private string m_Host;

    internal ControllerInfo(XmlElement entry)
    {
      // A missing attribute reads as an empty string.
      m_GUID = entry.GetAttribute("GUID");
      m_SystemName = entry.GetAttribute("SystemName");
      m_ControllerName = entry.GetAttribute("ControllerName");
      m_ControllerID = entry.GetAttribute("ControllerID");
      m_Host = entry.GetAttribute("Host");
    }

    public string GUID
    {
      get { return m_GUID; }
    }

    public string SystemName
    {
      get { return m_SystemName; }
    }

    public string ControllerName
    {
      get { return m_ControllerName; }
    }

    public string ControllerID
    {
      get { return m_ControllerID; }
    }

    public string Host
    {
      get { return m_Host; }
    }

    /// <summary>
    /// Two infos stand for the same controller when their GUIDs are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      ControllerInfo other = obj as ControllerInfo;
      return other != null && m_GUID == other.m_GUID;
    }

    public override int GetHashCode()
    {
      return m_GUID.GetHashCode();
    }
  }
}
