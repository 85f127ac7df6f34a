/*
 * Lists the kinds of date scaler change and the handler signature raised before a scale or span
 * change.
 */
using System.Windows;


namespace MelriLia.GTP
{
    public enum DateScalerChangeKind
    {
        code,
        userzoom,
        userpan,
        animation
    }
  

    public delegate void BeforeScaleOrSpanChangeEventHandler(object dateScaler, BeforeScaleOrSpanChangeArgs e);

}
