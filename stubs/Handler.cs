// Stand-in for the maker's controller library, which can't be had here: the delegates of its events.
namespace DRAVEVIO.Robotics.Paint
{
  public delegate void Handler<T>(T value);

  public delegate void Handler<T1, T2>(T1 sender, T2 value);
}
