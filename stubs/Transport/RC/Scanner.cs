// Stand-in for the maker's controller library, which can't be had here: finds the real controllers.
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC
{
  public class Scanner : NetworkScanner
  {
    public Scanner() : base(false)
    {
    }
  }
}
