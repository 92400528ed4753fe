// Stand-in for the maker's controller library, which can't be had here: the RAPID side of a
// controller, its tasks.
using System.Collections.Generic;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
  public class RapidDomain
  {
    private Task[] m_Tasks = new Task[0];

    public Task[] Tasks
    {
      get { return m_Tasks; }
    }

    /// <summary>
    /// Reads the tasks anew from the controller's entry.
    /// </summary>
    internal void Read(XmlElement entry)
    {
      List<Task> tasks = new List<Task>();
      foreach (XmlElement element in entry.SelectNodes("Task"))
        tasks.Add(new Task(element));
      m_Tasks = tasks.ToArray();
    }

    /// <summary>
    /// Hands each task its entry, found by name.
    /// </summary>
    internal void Update(XmlElement entry)
    {
      foreach (Task task in m_Tasks)
        foreach (XmlElement element in entry.SelectNodes("Task"))
          if (element.GetAttribute("Name") == task.Name)
            task.Update(element);
    }
  }
}
