// Stand-in for the maker's controller library, which can't be had here: what a module allows.
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
  [Flags]
  public enum ModuleAttributes
  {
    ReadOnly = 1
  }
}
