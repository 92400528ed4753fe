// Stand-in for the maker's controller library, which can't be had here: a module of a task, taken
// from its entry in the network file.
using System;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
  public class Module : IComparable<Module>
  {
    private string m_Name;
    private ModuleAttributes m_Attributes;

    internal Module(XmlElement entry)
    {
      m_Name = entry.GetAttribute("Name");
      string attributes = entry.GetAttribute("Attributes");
      if (attributes.Length > 0)
        m_Attributes = (ModuleAttributes)Enum.Parse(typeof(ModuleAttributes), attributes);
    }

    public string Name
    {
      get { return m_Name; }
    }

    public ModuleAttributes Attributes
    {
      get { return m_Attributes; }
    }

    public int CompareTo(Module other)
    {
      return String.Compare(m_Name, other.m_Name);
    }

    public override string ToString()
    {
      return m_Name;
    }
  }
}
