/*
 * A modal dialog that lists IRC5 controllers found by two scanners, one per transport (RC and VC),
 * and returns the chosen one through ControllerInfo. The constructor loads a settings XML file
 * from the assembly's directory, creates the window handle, then starts both scanners. Their
 * NewController and DroppedController events are re-posted onto the UI thread before the list is
 * touched. The stored LastController GUID preselects a matching row when it appears, and the
 * current selection's GUID is written back when the form closes. Closing also unsubscribes and
 * disposes both scanners. A failure creating or starting the VC scanner is logged, and the dialog
 * carries on with RC alone.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;

using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5
{
  public class FrmSelectController : Form
  {
    private DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC.Scanner m_ScannerRC;
    private DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.VC.Scanner m_ScannerVC;
    /// <summary>
    /// Set only when the list has a selection; it keeps its last value when the selection becomes
    /// empty or the selected row is removed.
    /// </summary>
    private ControllerInfo m_ControllerInfo;
    /// <summary>
    /// Holds /Configuration/LastController; it stays an empty document when the file does not
    /// exist.
    /// </summary>
    private XmlDocument m_xmlDocument;

    /// <summary>
    /// Read by the caller after the dialog closes; null if the user never selected a row.
    /// </summary>
    public ControllerInfo ControllerInfo
    {
      get { return m_ControllerInfo; }
    }

    public FrmSelectController()
    {
      this.InitializeComponent();

      // Create XML statistics
      m_xmlDocument = new XmlDocument();

      // Build path to file
      string path = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
      // Directory of the executing assembly's module plus a separator; OnFormClosing builds the
      // same path to save to.
      path = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;

      // Open statistics XML file
      if (File.Exists(path + "DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5.xml"))
        m_xmlDocument.Load(path + "DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5.xml");

      m_ControllerInfo = null;

      // Scanner events arrive on other threads; the handle is created before scanning starts, so
      // InvokeRequired sees them before the form is shown.
      this.CreateHandle();

      // The RC scanner is created outside any try, so a failure here leaves the constructor with
      // an exception, unlike the VC scanner below.
      m_ScannerRC = new DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC.Scanner();
      m_ScannerRC.NewController += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerInfo>(this.m_Scanner_NewController);
      m_ScannerRC.DroppedController += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerInfo>(this.m_Scanner_DroppedController);
      m_ScannerRC.Scan();

      try
      {
        // Cleared first so that, if the constructor throws, the field stays null and OnFormClosing
        // skips it.
        m_ScannerVC = null;
        m_ScannerVC = new DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.VC.Scanner();
        m_ScannerVC.NewController += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerInfo>(this.m_Scanner_NewController);
        m_ScannerVC.DroppedController += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerInfo>(this.m_Scanner_DroppedController);
        m_ScannerVC.Scan();
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// Removes the row whose Tag equals value. When it is called from a scanner thread, it re-posts
    /// itself with BeginInvoke and returns, and the UI-thread call does the work.
    /// </summary>
    private void m_Scanner_DroppedController(ControllerInfo value)
    {
      try
      {
        if (value == null)
          return;

        // Ensure UIThread
        if (this.InvokeRequired)
        {
          // Found a false thread!
          Handler<ControllerInfo> h = new Handler<ControllerInfo>(this.m_Scanner_DroppedController);
          this.BeginInvoke(h, new object[] { value });
          return;
        }

        // Find item that corresponds to controller just lost.
        ControllerInfo ci = null;
        foreach (ListViewItem item in lvControllers.Items)
        {
          ci = item.Tag as ControllerInfo;
          if (ci == null)
            continue;
          if (value.Equals(ci))
          {
            // Remove it
            lvControllers.Items.Remove(item);
            // Returning straight after Remove keeps the foreach from continuing over a collection
            // that has just changed.
            return;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// Adds a row for a newly found controller unless an equal ControllerInfo is already listed, so
    /// repeated scans do not add duplicates. It may preselect the row from the stored GUID. Then it
    /// rebuilds the list in text order and keeps the current selection.
    /// </summary>
    private void m_Scanner_NewController(ControllerInfo value)
    {
      try
      {
        if (value == null)
          return;

        // Ensure UIThread
        if (this.InvokeRequired)
        {
          // Found a false thread!
          Handler<ControllerInfo> h = new Handler<ControllerInfo>(this.m_Scanner_NewController);
          this.BeginInvoke(h, new object[] { value });
          return;
        }

        // Always check that there is not already an item for this controller.
        ListViewItem item = null;
        ControllerInfo ci = null;

        try
        {
          foreach (ListViewItem existing in lvControllers.Items)
          {
            ci = existing.Tag as ControllerInfo;

            // Check if nopt in list already
            if (ci != null && value.Equals(ci))
            {
              // It is found ignore!
              return;
            }
          }

          // Select heading
          if (value.SystemName != null && value.SystemName.Length > 0)
            item = new ListViewItem(value.SystemName);
          else
            item = new ListViewItem(value.Host);

          // Tag carries the ControllerInfo that the duplicate check, the drop handler, the
          // selection handler and OnFormClosing all read back.
          item.Tag = value;

          // The second column shows ControllerName, or ControllerID when the name is empty. The
          // third column always shows Host.
          if (value.ControllerName.Length > 0)
            item.SubItems.Add(new ListViewItem.ListViewSubItem(item, value.ControllerName));
          else
            item.SubItems.Add(new ListViewItem.ListViewSubItem(item, value.ControllerID));

          item.SubItems.Add(new ListViewItem.ListViewSubItem(item, value.Host));

          lvControllers.Items.Add(item);

          // Preselection from the stored GUID happens only while nothing is selected, so it never
          // replaces a row the user has already picked.
          if (lvControllers.SelectedItems == null || lvControllers.SelectedItems.Count == 0)
          {
            // Check previous statistics
            XmlElement ele = m_xmlDocument.SelectSingleNode("/Configuration/LastController") as XmlElement;
            if (ele != null && ele.HasAttribute("GUID"))
            {
              // GUID is compared as a string with the saved attribute value, so it must match the
              // text written by OnFormClosing.
              if (value.GUID.Equals(ele.GetAttribute("GUID")))
              {
                item.Selected = true;
                lvControllers.EnsureVisible(lvControllers.Items.IndexOf(item));
              }
            }
          }

          // Remember selected item so we can re-select after sorting
          ListViewItem select = null;
          // The selected item is saved by reference because Items.Clear below drops it from the
          // list. It is selected again after AddRange.
          if (lvControllers.SelectedItems.Count > 0)
            select = lvControllers.SelectedItems[0];

          // Create temporary list of items for sorting
          List<ListViewItem> items = new List<ListViewItem>();
          // Example: rows "B" and "C" plus a new "A" are copied out, sorted to A, B, C, and put
          // back. A row selected before the sort stays selected.
          foreach (ListViewItem lvi in lvControllers.Items)
            items.Add(lvi);

          // Sort list of items
          items.Sort(new Comparison<ListViewItem>(this.CompareItems));

          // Clear controller display
          lvControllers.Items.Clear();

          // Add items back in list display
          lvControllers.Items.AddRange(items.ToArray());

          // Select item if it was selected before sorting
          if (select != null)
            select.Selected = true;

          // Forces a repaint after the list was cleared and refilled.
          lvControllers.Invalidate();
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// An empty selection is ignored, so m_ControllerInfo is never reset to null here.
    /// </summary>
    private void lvControllers_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (lvControllers.SelectedItems == null || lvControllers.SelectedItems.Count == 0)
        return;

      // Get reference to controller info here.
      m_ControllerInfo = lvControllers.SelectedItems[0].Tag as ControllerInfo;
    }

    /// <summary>
    /// Rows that are already listed are filtered out by the equality check in
    /// m_Scanner_NewController, so rescanning does not duplicate them.
    /// </summary>
    private void btnScan_Click(object sender, EventArgs e)
    {
      // Rescan. Scans only RC transport
      m_ScannerRC.Scan();
    }

    /// <summary>
    /// Closing with OK runs OnFormClosing, which saves the selected GUID.
    /// </summary>
    private void lvControllers_DoubleClick(object sender, EventArgs e)
    {
      // Accept current selection
      this.DialogResult = DialogResult.OK;
      this.Close();
    }

    ///<!-- PROTECTED -->

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      // The file is written only when a row is selected. Configuration and LastController are
      // created if the loaded document lacks them.
      try
      {
        // If controller selected, save in statistics
        if (lvControllers.SelectedItems != null && lvControllers.SelectedItems.Count != 0)
        {
          if (m_xmlDocument.SelectSingleNode("/Configuration") == null)
            m_xmlDocument.AppendChild(m_xmlDocument.CreateElement("Configuration"));

          if (m_xmlDocument.SelectSingleNode("/Configuration/LastController") == null)
            m_xmlDocument.SelectSingleNode("/Configuration").AppendChild(m_xmlDocument.CreateElement("LastController"));

          XmlElement ele = m_xmlDocument.SelectSingleNode("/Configuration/LastController") as XmlElement;
          if (ele != null)
          {
            if (lvControllers.SelectedItems.Count != 0)
              ele.SetAttribute("GUID", (lvControllers.SelectedItems[0].Tag as ControllerInfo).GUID);
            else
              ele.SetAttribute("GUID", "");
          }

          // Build path to file
          string path = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
          // Same directory as in the constructor, so the next dialog loads what is saved here.
          path = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;

          // Save statistics XML file
          m_xmlDocument.Save(path + "DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5.xml");
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Each cleanup step has its own try, so a failure saving the file or releasing one scanner
      // still lets the other scanner be released and base.OnFormClosing run.
      try
      {
        if (m_ScannerRC != null)
        {
          // Removing a new delegate instance works because delegate equality compares the target
          // and the method. The handlers are detached before Dispose so no scanner event reaches
          // the closing form.
          m_ScannerRC.NewController -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerInfo>(this.m_Scanner_NewController);
          m_ScannerRC.DroppedController -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerInfo>(this.m_Scanner_DroppedController);

          if (m_ScannerRC != null)
            ((IDisposable)m_ScannerRC).Dispose();
        }
        m_ScannerRC = null;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      try
      {
        if (m_ScannerVC != null)
        {
          m_ScannerVC.NewController -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerInfo>(this.m_Scanner_NewController);
          m_ScannerVC.DroppedController -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerInfo>(this.m_Scanner_DroppedController);

          if (m_ScannerVC != null)
            ((IDisposable)m_ScannerVC).Dispose();
        }
        m_ScannerVC = null;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Finally call
      base.OnFormClosing( e );
    }

    /// <summary>
    /// Orders rows by first-column text using String.Compare, which is culture-sensitive.
    /// </summary>
    private int CompareItems(ListViewItem x, ListViewItem y)
    {
      return String.Compare(x.Text, y.Text);
    }

    /// <summary>
    /// The third column keeps its width, and the first two split the rest equally. Example: a width
    /// of 448 minus 120 is 328, and 328 &gt;&gt; 1 gives 164 for each column.
    /// </summary>
    private void lvControllers_SizeChanged(object sender, EventArgs e)
    {
      try
      {
        int col3 = lvControllers.Columns[2].Width;

        lvControllers.Columns[0].Width = (lvControllers.Width - col3) >> 1;
        lvControllers.Columns[1].Width = (lvControllers.Width - col3) >> 1;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    ///<!-- MEMBERS -->

    private IContainer components;
    /// <summary>
    /// Each item's Tag is a ControllerInfo. Rows are sorted by their Text, which is SystemName or
    /// Host.
    /// </summary>
    private ListView lvControllers;
    private Button btnOK;
    private ColumnHeader columnHeader1;
    private ColumnHeader columnHeader2;
    private ColumnHeader columnHeader3;
    private Button btnScan;

    ///<!-- METHODS -->

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// btnOK has DialogResult OK and is the AcceptButton, so clicking it or pressing Enter closes
    /// the dialog with OK without a Click handler.
    /// </summary>
    private void InitializeComponent()
    {
      this.lvControllers = new ListView();
      this.columnHeader1 = new ColumnHeader();
      this.columnHeader2 = new ColumnHeader();
      this.columnHeader3 = new ColumnHeader();
      this.btnOK = new Button();
      this.btnScan = new Button();
      this.SuspendLayout();
      // 
      // lvControllers
      // 
      this.lvControllers.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                  | AnchorStyles.Left)
                  | AnchorStyles.Right)));
      this.lvControllers.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
      this.lvControllers.FullRowSelect = true;
      this.lvControllers.GridLines = true;
      this.lvControllers.HeaderStyle = ColumnHeaderStyle.Nonclickable;
      this.lvControllers.HideSelection = false;
      this.lvControllers.Location = new System.Drawing.Point(12, 12);
      this.lvControllers.MultiSelect = false;
      this.lvControllers.Name = "lvControllers";
      this.lvControllers.Size = new System.Drawing.Size(424, 385);
      this.lvControllers.TabIndex = 0;
      this.lvControllers.UseCompatibleStateImageBehavior = false;
      this.lvControllers.View = View.Details;
      this.lvControllers.SelectedIndexChanged += new EventHandler(this.lvControllers_SelectedIndexChanged);
      this.lvControllers.SizeChanged += new EventHandler(this.lvControllers_SizeChanged);
      this.lvControllers.DoubleClick += new EventHandler(this.lvControllers_DoubleClick);
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = "System Name";
      this.columnHeader1.Width = 150;
      // 
      // columnHeader2
      // 
      this.columnHeader2.Text = "Controller Name";
      this.columnHeader2.Width = 150;
      // 
      // columnHeader3
      // 
      this.columnHeader3.Text = "IP Address";
      this.columnHeader3.Width = 120;
      // 
      // btnOK
      // 
      this.btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.btnOK.DialogResult = DialogResult.OK;
      this.btnOK.Location = new System.Drawing.Point(360, 403);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 2;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = true;
      // 
      // btnScan
      // 
      this.btnScan.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.btnScan.Location = new System.Drawing.Point(279, 403);
      this.btnScan.Name = "btnScan";
      this.btnScan.Size = new System.Drawing.Size(75, 23);
      this.btnScan.TabIndex = 1;
      this.btnScan.Text = "Scan";
      this.btnScan.UseVisualStyleBackColor = true;
      this.btnScan.Click += new EventHandler(this.btnScan_Click);
      // 
      // FrmSelectController
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(448, 438);
      this.Controls.Add(this.btnScan);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.lvControllers);
      this.Name = "FrmSelectController";
      this.Text = "Select Controller";
      this.ResumeLayout(false);
    }
  }
}
