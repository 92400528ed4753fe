/*
 * Puts a task tree in a form and feeds it controllers picked through the selection dialog. It then
 * pumps the UI thread while the stub controllers reread the network file on timer threads, and
 * checks the tree's nodes, image indexes, selection and events as the entries change. Nodes
 * flattens the tree to one string, so WaitFor can poll until it matches; a step that expects no
 * change pumps for a fixed time instead. The disposal check runs a controller read on a worker
 * thread and keeps any exception in a field, so the main thread can assert on it after Join.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using NUnit.Framework;

using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using RobotController = DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller;

namespace DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5.Tests
{
  [TestFixture]
  public class TaskTreeTests : ControlsTest
  {
    /// <summary>
    /// Tasks and modules are given out of name order, so the sorted expected strings show the tree
    /// sorting them.
    /// </summary>
    private const string Tasks = "<Task Name='T_B' State='Stopped'><Module Name='Main' /><Module Name='Base' /><Module Name='Paint' /></Task>"
      + "<Task Name='T_A' State='Running'><Module Name='X' /></Task>";

    private Form m_Window;
    private TaskTree m_Tree;
    private TreeView m_View;
    private object m_Selected;
    private object m_DoubleClicked;
    private RobotController m_Controller;
    private Exception m_Error;

    [SetUp]
    public void ShowTree()
    {
      m_Tree = new TaskTree();
      m_Tree.Dock = DockStyle.Fill;
      m_Window = new Form();
      m_Window.Controls.Add(m_Tree);
      m_Window.Show();
      m_View = (TreeView)m_Tree.Controls["m_TreeView"];
    }

    [TearDown]
    public void CloseTree()
    {
      m_Window.Dispose();
    }

    /// <summary>
    /// Hands the tree a controller for the one picked in the dialog and connects it, as the example
    /// program does.
    /// </summary>
    private RobotController Connect(string host)
    {
      ControllerInfo info;
      using (FrmSelectController dialog = new FrmSelectController())
      {
        dialog.Show();
        // Every row is set, so only the row whose host column matches stays selected, and
        // ControllerInfo is that row's info.
        foreach (ListViewItem item in ((ListView)dialog.Controls["lvControllers"]).Items)
          item.Selected = item.SubItems[2].Text == host;
        info = dialog.ControllerInfo;
      }
      RobotController controller = new RobotController(info);
      m_Tree.SetController(controller);
      controller.Connect();
      return controller;
    }

    /// <summary>
    /// Each task node with its image and its module nodes.
    /// </summary>
    private string Nodes()
    {
      StringBuilder text = new StringBuilder();
      foreach (TreeNode task in m_View.Nodes)
      {
        // Each task reads as "Text:ImageIndex( modules ) ", e.g. "T_A:-1( X ) "; -1 is a tree
        // node's image index when none is set.
        text.Append(task.Text + ":" + task.ImageIndex + "(");
        foreach (TreeNode module in task.Nodes)
          text.Append(" " + module.Text);
        text.Append(" ) ");
      }
      return text.ToString();
    }

    /// <summary>
    /// Pumps the UI thread until the tree shows the expected nodes, for ten seconds at most.
    /// </summary>
    private void WaitFor(string expected)
    {
      DateTime end = DateTime.Now.AddSeconds(10);
      while (Nodes() != expected && DateTime.Now < end)
        Pump(20);
      Assert.AreEqual(expected, Nodes());
    }

    [Test]
    public void ShowsTheTasksOfItsControllerWhileItIsConnected()
    {
      WriteNetwork(Entry("A", "", "127.0.0.1", false, Tasks), Entry("B", "", "127.0.0.2", false, "<Task Name='T_C' State='Running' />"));
      Connect("127.0.0.1");
      // Both tasks show -1 even though their states differ, because the stub task reads its first
      // state in its constructor, before anyone listens.
      WaitFor("T_A:-1( X ) T_B:-1( Base Main Paint ) ");
      foreach (TreeNode task in m_View.Nodes)
        Assert.IsTrue(task.IsExpanded);

      // Another controller empties the tree, and the old one is followed no more.
      Connect("127.0.0.2");
      WaitFor("T_C:-1( ) ");
      // A is dropped. Had the tree still followed A's controller, that disconnect would reach it,
      // so after three 500 ms ticks B's task must still be shown.
      WriteNetwork(Entry("B", "", "127.0.0.2", false, "<Task Name='T_C' State='Running' />"));
      Pump(1500);
      Assert.AreEqual("T_C:-1( ) ", Nodes());

      // With B gone, the tree's controller disconnects and the tree is expected to empty.
      WriteNetwork();
      WaitFor("");

      // Once the tree is disposed, its controller's events on another thread no longer reach it.
      WriteNetwork(Entry("A", "", "127.0.0.1", false, Tasks));
      m_Controller = Connect("127.0.0.1");
      m_Window.Dispose();
      WriteNetwork();
      // Connect on the worker thread reads the now empty network at once, so the disconnect is
      // raised there against the disposed tree.
      Thread thread = new Thread(new ThreadStart(this.ReadControllerAgain));
      thread.Start();
      thread.Join();
      Assert.IsNull(m_Error);
    }

    /// <summary>
    /// Has the controller read the network on this thread, as its own thread does.
    /// </summary>
    private void ReadControllerAgain()
    {
      try
      {
        m_Controller.Connect();
      }
      catch (Exception ex)
      {
        m_Error = ex;
      }
    }

    [Test]
    public void FollowsTheModulesAndStatesOfTheTasks()
    {
      WriteNetwork(Entry("A", "", "127.0.0.1", false, Tasks));
      Connect("127.0.0.1");
      WaitFor("T_A:-1( X ) T_B:-1( Base Main Paint ) ");

      WriteNetwork(Entry("A", "", "127.0.0.1", false, "<Task Name='T_B' State='Running'><Module Name='Paint' /><Module Name='Cell' /><Module Name='Base' /></Task>"
        + "<Task Name='T_A' State='Stopped'><Module Name='X' /></Task>"));
      // T_B, now Running, is expected to get image 2 and T_A, now Stopped, image 3. Main goes and
      // Cell comes, and Cell is expected as the selected node.
      WaitFor("T_A:3( X ) T_B:2( Base Cell Paint ) ");
      Assert.AreEqual("Cell", m_View.SelectedNode.Text);
    }

    [Test]
    public void RaisesSelectionChangedAndDoubleClickWithTheSelectedTaskOrModule()
    {
      m_Tree.SelectionChanged += new Handler<TaskTree, object>(this.m_Tree_SelectionChanged);
      m_Tree.DoubleClick += new Handler<TaskTree, object>(this.m_Tree_DoubleClick);
      WriteNetwork(Entry("A", "", "127.0.0.1", false, Tasks));
      Connect("127.0.0.1");
      WaitFor("T_A:-1( X ) T_B:-1( Base Main Paint ) ");

      // T_B's modules sort to Base, Main and Paint, so index 1 is Main.
      m_View.SelectedNode = m_View.Nodes[1].Nodes[1];
      Assert.AreEqual("Main", ((Module)m_Selected).Name);
      m_View.SelectedNode = m_View.Nodes[0];
      Assert.AreEqual("T_A", ((Task)m_Selected).Name);

      DoubleClick(m_View);
      // The double-click is expected to hand over the tag of the node selected last, here T_A's.
      Assert.AreSame(m_View.Nodes[0].Tag, m_DoubleClicked);
    }

    private void m_Tree_SelectionChanged(TaskTree sender, object value)
    {
      m_Selected = value;
    }

    private void m_Tree_DoubleClick(TaskTree sender, object value)
    {
      m_DoubleClicked = value;
    }

    [Test]
    public void AReadOnlyModuleShowsOnlyWhenTheTreeIsBuilt()
    {
      WriteNetwork(Entry("A", "", "127.0.0.1", false, "<Task Name='T_A' State='Running'><Module Name='X' /></Task>"));
      Connect("127.0.0.1");
      WaitFor("T_A:-1( X ) ");

      WriteNetwork(Entry("A", "", "127.0.0.1", false, "<Task Name='T_A' State='Running'><Module Name='X' /><Module Name='Sys' Attributes='ReadOnly' /><Module Name='Y' /></Task>"));
      // The read-only Sys, added by an update, is expected to stay out of the tree.
      WaitFor("T_A:-1( X Y ) ");

      // A new controller makes the tree build anew, and then Sys shows, sorted before X.
      Connect("127.0.0.1");
      WaitFor("T_A:-1( Sys X Y ) ");
    }
  }
}
