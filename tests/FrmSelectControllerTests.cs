using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using NUnit.Framework;

using DRAVEVIO.Robotics.Paint.Controller.IRC5;

namespace DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5.Tests
{
  [TestFixture]
  public class FrmSelectControllerTests : ControlsTest
  {
    private static FrmSelectController Open()
    {
      FrmSelectController dialog = new FrmSelectController();
      dialog.Show();
      Application.DoEvents();
      return dialog;
    }

    private static ListView List(FrmSelectController dialog)
    {
      return (ListView)dialog.Controls["lvControllers"];
    }

    private static string Rows(FrmSelectController dialog)
    {
      List<string> rows = new List<string>();
      foreach (ListViewItem item in List(dialog).Items)
        rows.Add(item.Text + "|" + item.SubItems[1].Text + "|" + item.SubItems[2].Text);
      return String.Join("; ", rows.ToArray());
    }

    [Test]
    public void ListsTheRealAndVirtualControllersSorted()
    {
      WriteNetwork(Entry("Bravo", "", "127.0.0.2", false, ""), Entry("", "Alpha", "127.0.0.9", false, ""),
        Entry("Virtual", "VC1", "127.0.0.1", true, ""));
      using (FrmSelectController dialog = Open())
        Assert.AreEqual("127.0.0.9|Alpha|127.0.0.9; Bravo|ID-127.0.0.2|127.0.0.2; Virtual|VC1|127.0.0.1", Rows(dialog));
    }
  }
}
