/*
 * Defines the row's drag states and the resize modes that lock start, stop, both or the centre.
 */
namespace MelriLia.GTP
{
  public enum MoveState { none, move, resizee, resizew }

  public enum ResizingType { StartAndStopLocked, StartLocked, StopLocked, CenterLocked }

}
