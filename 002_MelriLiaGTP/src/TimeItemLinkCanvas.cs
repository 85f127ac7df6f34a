/*
 * Supplies the plain Canvas used as the items panel of TimeItemLinks.
 */
using System.Windows.Controls;
using System.Windows;

namespace MelriLia.GTP
{
  public class TimeItemLinkCanvas : Canvas
  {
    public TimeItemLinkCanvas()
      : base()
    {
    }
  }
}
