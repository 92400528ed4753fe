using System;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Controls.Controller.IRC5;

namespace Example
{
  /// <summary>
  /// Hosts the controls as the paint-robot program does: the dialog picks a controller, then a
  /// window shows its task tree until it is closed, and the dialog comes again. Ends when the
  /// dialog is closed without a choice.
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static void Main()
    {
      Application.EnableVisualStyles();
      while (true)
      {
        DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerInfo info;
        using (FrmSelectController dialog = new FrmSelectController())
        {
          if (dialog.ShowDialog() != DialogResult.OK || dialog.ControllerInfo == null)
            return;
          info = dialog.ControllerInfo;
        }

        DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller controller = new DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller(info);
        TaskTree tree = new TaskTree();
        tree.Dock = DockStyle.Fill;
        tree.SelectionChanged += new Handler<TaskTree, object>(Program.tree_SelectionChanged);
        tree.DoubleClick += new Handler<TaskTree, object>(Program.tree_DoubleClick);

        Form window = new Form();
        window.Text = info.SystemName.Length > 0 ? info.SystemName : info.Host;
        window.Controls.Add(tree);

        tree.SetController(controller);
        controller.Connect();
        Application.Run(window);
      }
    }

    private static void tree_SelectionChanged(TaskTree sender, object value)
    {
      Console.WriteLine("SelectionChanged: " + value);
    }

    private static void tree_DoubleClick(TaskTree sender, object value)
    {
      Console.WriteLine("DoubleClick: " + value);
    }
  }
}
