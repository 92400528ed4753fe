using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using NUnit.Framework;

namespace DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5.Tests
{
  /// <summary>
  /// Gives each test a network file of its own and no settings file.
  /// </summary>
  public abstract class ControlsTest
  {
    private string m_Network;

    [SetUp]
    public void CreateNetwork()
    {
      m_Network = Path.GetTempFileName();
      Environment.SetEnvironmentVariable("IRC5_NETWORK", m_Network);
      WriteNetwork();
      File.Delete(SettingsPath());
    }

    [TearDown]
    public void DeleteNetwork()
    {
      File.Delete(m_Network);
    }

    /// <summary>
    /// The dialog's settings file, beside the controls' assembly.
    /// </summary>
    protected static string SettingsPath()
    {
      string path = typeof(FrmSelectController).Assembly.ManifestModule.FullyQualifiedName;
      return Path.Combine(Path.GetDirectoryName(path), "DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5.xml");
    }

    protected void WriteNetwork(params string[] controllers)
    {
      File.WriteAllText(m_Network, "<Network>" + String.Concat(controllers) + "</Network>");
    }

    /// <summary>
    /// A controller's entry in the network file; its GUID follows its host.
    /// </summary>
    protected static string Entry(string systemName, string controllerName, string host, bool isVirtual, string tasks)
    {
      return String.Format("<Controller GUID='G-{2}' SystemName='{0}' ControllerName='{1}' ControllerID='ID-{2}' Host='{2}' Virtual='{3}'>{4}</Controller>",
        systemName, controllerName, host, isVirtual ? "true" : "false", tasks);
    }

    /// <summary>
    /// Raises the control's DoubleClick, as a double-click of the mouse does.
    /// </summary>
    protected static void DoubleClick(Control control)
    {
      MethodInfo method = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
      method.Invoke(control, new object[] { EventArgs.Empty });
    }

    /// <summary>
    /// Pumps the UI thread for a while, so that the controllers' timer threads get their turn.
    /// </summary>
    protected static void Pump(int milliseconds)
    {
      DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
      while (DateTime.Now < end)
      {
        Application.DoEvents();
        System.Threading.Thread.Sleep(20);
      }
    }
  }
}
