// Stand-in for the maker's controller library, which can't be had here: finds the virtual controllers.
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.VC
{
  public class Scanner : NetworkScanner
  {
    public Scanner() : base(true)
    {
    }
  }
}
