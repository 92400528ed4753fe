// Stand-in for the maker's controller library and the robot controller it reaches, which can't be
// had here: a controller is its entry in the network file, read again about twice a second.
using System;
using System.Threading;
using System.Xml;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
  public class Controller
  {
    public event Handler<Controller, bool> ConnectionChanged;

    private ControllerInfo m_Info;
    private RapidDomain m_Rapid;
    private bool m_Connected;
    private Timer m_Timer;

    public Controller(ControllerInfo info)
    {
      m_Info = info;
      m_Rapid = new RapidDomain();
    }

    public RapidDomain Rapid
    {
      get { return m_Rapid; }
    }

    /// <summary>
    /// Reads the controller's entry now, then on a timer thread, as a real controller's events
    /// arrive on other threads.
    /// </summary>
    public void Connect()
    {
      this.Read();
      if (m_Timer == null)
        m_Timer = new Timer(new TimerCallback(this.m_Timer_Tick), null, 500, Timeout.Infinite);
    }

    private void m_Timer_Tick(object state)
    {
      try
      {
        this.Read();
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      m_Timer.Change(500, Timeout.Infinite);
    }

    /// <summary>
    /// Connected while the entry is in the network file: when it comes, the tasks are read anew;
    /// while it stays, each task gets its entry.
    /// </summary>
    private void Read()
    {
      XmlElement entry = null;
      foreach (XmlElement element in Network.Controllers())
        if (element.GetAttribute("GUID") == m_Info.GUID)
          entry = element;

      if (entry == null)
      {
        if (m_Connected)
        {
          m_Connected = false;
          if (ConnectionChanged != null)
            ConnectionChanged(this, false);
        }
      }
      else if (m_Connected == false)
      {
        m_Rapid.Read(entry);
        m_Connected = true;
        if (ConnectionChanged != null)
          ConnectionChanged(this, true);
      }
      else
        m_Rapid.Update(entry);
    }
  }
}
