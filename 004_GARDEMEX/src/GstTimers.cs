/*
 * Declares a minimum and maximum timer period pair, plus a one-shot-or-periodic mode choice.
 */
namespace GARDEMEX
{
  public struct TimerCaps
  {
    public int periodMin;
    public int periodMax;
  };

  public enum TimerMode
  {
    OneShot,
    Periodic
  };
}
