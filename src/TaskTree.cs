/*
 * A user control that shows a controller's RAPID tasks as a tree, with one top-level node per task
 * and one child per module. SetController swaps the controller and subscribes to
 * ConnectionChanged, which builds the tree on connect and clears it on disconnect. Each task node
 * subscribes to the task's Changed and ExecutionStateChanged events, so module children and
 * run-state icons are updated in place. Every handler that can be called from another thread
 * re-posts itself to the UI thread. Tree selection and double-click are passed on as
 * SelectionChanged and DoubleClick, carrying the node's Tag.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;

using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5
{
  public class TaskTree : UserControl
  {
    /// <summary>
    /// The argument is the selected node's Tag: a Task for a top-level node, a Module for a child.
    /// </summary>
    public event Handler<TaskTree, Object> SelectionChanged;

    public event Handler<TaskTree, Object> DoubleClick;

    public TaskTree()
    {
      try
      {
        this.InitializeComponent();
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// Clears the tree and unsubscribes from the previous controller before taking the new one. The
    /// tree is filled only when the controller raises ConnectionChanged with true, not by this
    /// call.
    /// </summary>
    public void SetController(DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller controller)
    {
      ClearTree();

      if (m_Controller != null)
      {
        // deregister!
        m_Controller.ConnectionChanged -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller, bool>(this.m_Controller_ConnectionChanged);
        m_Controller = null;
      }

      // Remember for later
      m_Controller = controller;
      if (m_Controller == null)
        return;

      // register for connection changed event
      m_Controller.ConnectionChanged += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller, bool>(this.m_Controller_ConnectionChanged);
    }

    public DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller GetController()
    {
      return m_Controller;
    }

    /// <summary>
    /// Handles connection changes: false empties the tree and true rebuilds it from m_Controller.
    /// </summary>
    private void m_Controller_ConnectionChanged(DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller sender, bool value)
    {
      // Ensure UIThread
      if (this.InvokeRequired)
      {
        // Found a false thread!
        Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller, bool> h = new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller, bool>(this.m_Controller_ConnectionChanged);
        this.BeginInvoke(h, new object[]{sender, value});
        return;
      }

      if (value == false)
      {
        ClearTree();

        m_TreeView.Nodes.Clear();
        return;
      }

      BuildTree();
    }

    /// <summary>
    /// Brings the module children of the sender's node in line with sender.Modules. It removes
    /// modules that are no longer there, then inserts new ones in text order.
    /// </summary>
    private void task_Changed(DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task sender)
    {
      // Ensure UIThread
      if (this.InvokeRequired)
      {
        // Found a false thread!
        Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task> h = new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task>(this.task_Changed);
        this.BeginInvoke(h, new object[] { sender });
        return;
      }

      try
      {
        TreeNode node = null;
        // Only top-level nodes are searched, because task nodes sit at the root.
        foreach (TreeNode n in m_TreeView.Nodes)
          if ((n.Tag as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task) == sender)
          {
            node = n;
            break;
          }
        if (node == null)
          return;

        // taskModules holds the task's current modules, shownModules those shown; nodes whose module
        // is gone are removed by case-insensitive name.
        List<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module> taskModules = new List<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module>();
        taskModules.AddRange(sender.Modules);

        List<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module> shownModules = new List<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module>();
        foreach (TreeNode n in node.Nodes)
          shownModules.Add(n.Tag as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module);

        // A stale module's node is found by case-insensitive name. The break after Remove stops
        // enumeration of the collection that was just modified.
        foreach (DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module module in shownModules)
          if (taskModules.Contains(module) == false)
          {
            foreach (TreeNode n in node.Nodes)
              if (n.Text.Equals(module.Name, StringComparison.OrdinalIgnoreCase))
              {
                node.Nodes.Remove( n );
                break;
              }
          }

        // Unlike BuildTree, this skips read-only modules when adding. Selecting the new node
        // raises AfterSelect, and so SelectionChanged.
        foreach (DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module module in taskModules)
          if (shownModules.Contains(module) == false)
          if ((module.Attributes & ModuleAttributes.ReadOnly) == 0) {
            // Add this module
            TreeNode n = new TreeNode(module.Name);
            n.Tag = module;
            n.ImageIndex = 1;
            n.SelectedImageIndex = 1;

            // j counts existing children whose text sorts before the new name. Example: children
            // "A" and "C" with a new "B" give j = 1, so the result is A, B, C. When j equals
            // Count, the node is appended.
            int j = 0;
            foreach (TreeNode nx in node.Nodes)
              if (nx.Text.CompareTo(n.Text) < 0)
                j++;
            if (j < node.Nodes.Count)
              node.Nodes.Insert(j, n);
            else
              node.Nodes.Add(n);
            
            // Select this item so we can activate command buttons
            m_TreeView.SelectedNode = n;
          }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// Unsubscribes every task node before dropping the nodes, so discarded tasks stop calling into
    /// this control.
    /// </summary>
    void ClearTree() 
    {
      foreach (TreeNode n in m_TreeView.Nodes)
      {
        DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task task = n.Tag as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task;
        if (task != null)
        {
          task.Changed -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task>(this.task_Changed);
          task.ExecutionStateChanged -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task, ExecutionState>(this.task_ExecutionStateChanged);
        }
      }

      m_TreeView.Nodes.Clear();
    }

    /// <summary>
    /// Sets the task node's icon: 2 (PlayGreen) while Running, 3 (StopGray) for every other state.
    /// Only the first node whose Tag equals the sender is updated.
    /// </summary>
    private void task_ExecutionStateChanged(DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task sender, ExecutionState value)
    {
      // Ensure UIThread
      if (this.InvokeRequired)
      {
        // Found a false thread!
        Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task, ExecutionState> h = new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task, ExecutionState>(this.task_ExecutionStateChanged);
        this.BeginInvoke(h, new object[] { sender, value });
        return;
      }

      foreach (TreeNode n in m_TreeView.Nodes)
        if (sender.Equals(n.Tag))
        { 
          if (value == ExecutionState.Running)
            n.ImageIndex = 2;
          else
            n.ImageIndex = 3;
          n.SelectedImageIndex = n.ImageIndex;
          m_TreeView.Invalidate();
          return;
        }
    }

    /// <summary>
    /// ClearTree runs first so a rebuild after reconnecting does not subscribe the same tasks
    /// twice. Tasks and modules are sorted with their default ordering, and each task node is
    /// expanded.
    /// </summary>
    void BuildTree()
    {
      this.ClearTree();

      TreeNode n, moduleNode;

      List<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task> tasks = new List<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task>(m_Controller.Rapid.Tasks);
      tasks.Sort();
      foreach (DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task task in tasks)
      {
        n = new TreeNode(task.Name);
        n.Tag = task;
        m_TreeView.Nodes.Add(n);

        task.Changed += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task>(this.task_Changed);
        task.ExecutionStateChanged += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task, ExecutionState>(
          this.task_ExecutionStateChanged);
        List<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module> modules = new List<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module>(task.Modules);
        modules.Sort();

        foreach (DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module module in modules)
        {
          moduleNode = new TreeNode(module.Name);
          moduleNode.Tag = module;
          moduleNode.ImageIndex = 1;
          moduleNode.SelectedImageIndex = 1;
          n.Nodes.Add(moduleNode);
        }

        n.Expand();
      }
    }

    /// <summary>
    /// Passes the Tag of the node that was just selected to SelectionChanged subscribers.
    /// </summary>
    private void m_TreeView_AfterSelect(object sender, TreeViewEventArgs e)
    {
      try
      { 
        if (SelectionChanged != null)
          SelectionChanged(this, e.Node.Tag);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// Uses the tree's SelectedNode rather than hit-testing the mouse position. Nothing is raised
    /// when no node is selected.
    /// </summary>
    private void m_TreeView_DoubleClick(object sender, EventArgs e)
    {
      try
      { 
        TreeNode node = this.m_TreeView.SelectedNode;
        if (node != null)
          if (DoubleClick != null)
            DoubleClick(this, node.Tag);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    ///<!-- PROTECTED -->

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Detach from the controller and its tasks, so their events no longer reach this control.
      if (disposing)
        this.SetController(null);
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    ///<!-- MEMBERS -->

    private DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller m_Controller;
    private IContainer components;
    private TreeView m_TreeView;
    /// <summary>
    /// Image indices: 0 is blank and is the tree's default for task nodes, 1 is a module, 2 is a
    /// running task, and 3 is a stopped task.
    /// </summary>
    private ImageList m_ImageList;

    ///<!-- METHODS -->

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskTree));
      this.m_TreeView = new System.Windows.Forms.TreeView();
      this.m_ImageList = new System.Windows.Forms.ImageList(this.components);
      this.SuspendLayout();
      // 
      // m_TreeView
      // 
      this.m_TreeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_TreeView.HideSelection = false;
      this.m_TreeView.ImageIndex = 0;
      this.m_TreeView.ImageList = this.m_ImageList;
      this.m_TreeView.Location = new System.Drawing.Point(0, 0);
      this.m_TreeView.Name = "m_TreeView";
      this.m_TreeView.SelectedImageIndex = 0;
      this.m_TreeView.Size = new System.Drawing.Size(150, 213);
      this.m_TreeView.TabIndex = 0;
      this.m_TreeView.DoubleClick += new System.EventHandler(this.m_TreeView_DoubleClick);
      this.m_TreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.m_TreeView_AfterSelect);
      // 
      // m_ImageList
      // 
      this.m_ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_ImageList.ImageStream")));
      this.m_ImageList.TransparentColor = System.Drawing.Color.Transparent;
      this.m_ImageList.Images.SetKeyName(0, "Blank16.gif");
      this.m_ImageList.Images.SetKeyName(1, "Program16.gif");
      this.m_ImageList.Images.SetKeyName(2, "PlayGreen16.gif");
      this.m_ImageList.Images.SetKeyName(3, "StopGray16.gif");
      // 
      // TaskTree
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.m_TreeView);
      this.Name = "TaskTree";
      this.Size = new System.Drawing.Size(150, 213);
      this.ResumeLayout(false);

    }
  }
}
