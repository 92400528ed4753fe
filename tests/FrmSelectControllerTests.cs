/*
 * Drives the controller dialog through its child controls, found by name, against network files
 * each test writes. The tests check the rows it lists and their order, rescans, picking a row by
 * selection or double-click, the settings file that keeps the last pick, and column widths on
 * resize. Open shows the dialog and runs one pass of the message loop, so the list is filled
 * before the test reads it. Rows flattens the list into one string that each test compares whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using NUnit.Framework;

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
      // An empty system name is expected to show the host in its place, and an empty controller
      // name the ID, so Alpha's entry sorts first as 127.0.0.9. Virtual controllers share the
      // list.
      WriteNetwork(Entry("Bravo", "", "127.0.0.2", false, ""), Entry("", "Alpha", "127.0.0.9", false, ""),
        Entry("Virtual", "VC1", "127.0.0.1", true, ""));
      using (FrmSelectController dialog = Open())
        Assert.AreEqual("127.0.0.9|Alpha|127.0.0.9; Bravo|ID-127.0.0.2|127.0.0.2; Virtual|VC1|127.0.0.1", Rows(dialog));
    }

    [Test]
    public void ScanFindsTheRealControllersAgain()
    {
      WriteNetwork(Entry("A", "", "127.0.0.1", false, ""), Entry("B", "", "127.0.0.2", false, ""));
      using (FrmSelectController dialog = Open())
      {
        // A is gone and C is new; the scanner reports B again as well, yet B is expected only
        // once.
        WriteNetwork(Entry("B", "", "127.0.0.2", false, ""), Entry("C", "", "127.0.0.3", false, ""));
        ((Button)dialog.Controls["btnScan"]).PerformClick();
        Assert.AreEqual("B|ID-127.0.0.2|127.0.0.2; C|ID-127.0.0.3|127.0.0.3", Rows(dialog));
      }
    }

    [Test]
    public void ASelectedRowIsPickedAndADoubleClickEndsWithOK()
    {
      WriteNetwork(Entry("A", "", "127.0.0.1", false, ""), Entry("B", "", "127.0.0.2", false, ""));
      using (FrmSelectController dialog = Open())
      {
        List(dialog).Items[1].Selected = true;
        // Selecting a row already sets ControllerInfo, before any OK.
        Assert.AreEqual("G-127.0.0.2", dialog.ControllerInfo.GUID);

        DoubleClick(List(dialog));
        Assert.AreEqual(DialogResult.OK, dialog.DialogResult);
        Assert.IsFalse(dialog.Visible);
      }
    }

    [Test]
    public void TheControllerPickedLastIsSelectedNextTime()
    {
      WriteNetwork(Entry("A", "", "127.0.0.1", false, ""), Entry("B", "", "127.0.0.2", false, ""));
      using (FrmSelectController dialog = Open())
      {
        List(dialog).Items[1].Selected = true;
        // Closing is expected to write the selected controller's GUID to the settings file, which
        // the next dialog reads to select B.
        dialog.Close();
      }
      XmlDocument settings = new XmlDocument();
      settings.Load(SettingsPath());
      Assert.AreEqual("G-127.0.0.2", settings.SelectSingleNode("/Configuration/LastController/@GUID").Value);

      using (FrmSelectController dialog = Open())
        Assert.AreEqual("B", List(dialog).SelectedItems[0].Text);
    }

    [Test]
    public void ClosingWithNothingSelectedLeavesTheSettingsAsTheyWere()
    {
      // The settings name a controller that the network lacks; a close with no selection must not
      // rewrite them.
      string settings = "<Configuration><LastController GUID='G-127.0.0.9' /></Configuration>";
      File.WriteAllText(SettingsPath(), settings);
      WriteNetwork(Entry("A", "", "127.0.0.1", false, ""));
      using (FrmSelectController dialog = Open())
        dialog.Close();
      Assert.AreEqual(settings, File.ReadAllText(SettingsPath()));
    }

    [Test]
    public void ARescanKeepsOneRowEachAndTheSelection()
    {
      // The controller picked last arrives after the user selected another.
      File.WriteAllText(SettingsPath(), "<Configuration><LastController GUID='G-127.0.0.1' /></Configuration>");
      WriteNetwork(Entry("B", "", "127.0.0.2", false, ""));
      using (FrmSelectController dialog = Open())
      {
        // Items[0] is B, the only row. The rescan then brings A, which the settings name, and the
        // selection must stay on B.
        List(dialog).Items[0].Selected = true;
        WriteNetwork(Entry("A", "", "127.0.0.1", false, ""), Entry("B", "", "127.0.0.2", false, ""));
        ((Button)dialog.Controls["btnScan"]).PerformClick();
        Assert.AreEqual("A|ID-127.0.0.1|127.0.0.1; B|ID-127.0.0.2|127.0.0.2", Rows(dialog));
        Assert.AreEqual("B", List(dialog).SelectedItems[0].Text);
      }
    }

    [Test]
    public void ResizingSharesTheWidthColumnThreeLeaves()
    {
      using (FrmSelectController dialog = Open())
      {
        ListView list = List(dialog);
        dialog.Width += 101;
        // The first two columns are expected to split evenly, rounded down, what column three
        // leaves of the list's width.
        Assert.AreEqual((list.Width - list.Columns[2].Width) / 2, list.Columns[0].Width);
        Assert.AreEqual(list.Columns[0].Width, list.Columns[1].Width);
      }
    }
  }
}
