// Stand-in for the maker's controller library, which can't be had here: a task of a controller,
// taken from its entry in the network file.
using System;
using System.Collections.Generic;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
  public class Task : IComparable<Task>
  {
    public event Handler<Task> Changed;

    public event Handler<Task, ExecutionState> ExecutionStateChanged;

    private string m_Name;
    private Module[] m_Modules;
    private ExecutionState m_State;

    internal Task(XmlElement entry)
    {
      m_Name = entry.GetAttribute("Name");
      m_Modules = new Module[0];
      // Nobody listens yet, so this only reads the modules and the state.
      this.Update(entry);
    }

    public string Name
    {
      get { return m_Name; }
    }

    public Module[] Modules
    {
      get { return m_Modules; }
    }

    /// <summary>
    /// Takes the task's entry anew. Other module names replace Modules, the modules that stay
    /// keeping their objects, and raise Changed; another state raises ExecutionStateChanged.
    /// </summary>
    internal void Update(XmlElement entry)
    {
      ExecutionState state = (ExecutionState)Enum.Parse(typeof(ExecutionState), entry.GetAttribute("State"));

      List<Module> modules = new List<Module>();
      bool changed = false;
      foreach (XmlElement element in entry.SelectNodes("Module"))
      {
        string name = element.GetAttribute("Name");
        Module module = null;
        foreach (Module m in m_Modules)
          if (m.Name == name)
            module = m;

        if (module == null)
        {
          module = new Module(element);
          changed = true;
        }
        modules.Add(module);
      }

      if (changed || modules.Count != m_Modules.Length)
      {
        m_Modules = modules.ToArray();
        if (Changed != null)
          Changed(this);
      }

      if (state != m_State)
      {
        m_State = state;
        if (ExecutionStateChanged != null)
          ExecutionStateChanged(this, state);
      }
    }

    public int CompareTo(Task other)
    {
      return String.Compare(m_Name, other.m_Name);
    }

    public override string ToString()
    {
      return m_Name;
    }
  }
}
