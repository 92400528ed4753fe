// Stand-in for the maker's controller library, which can't be had here: whether a task runs.
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
  public enum ExecutionState
  {
    Running,
    Stopped
  }
}
