/*
 * Declares an area enum with normal and fish-eye members and a ten-step magnification enum. It
 * also defines an internal contract for a time base that hides or shows hours and weekdays, has
 * lower and upper bounds and a week start, and reports whether a given time exists on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelriLia.GTP
{
  public enum AreaEnum
  {
    NormalFirst,
    FishEye,
    NormalSecond
  }

  public enum FishEyeMagnification
  {
    M1 = 0,
    M2,
    M3,
    M4,
    M5,
    M6,
    M7,
    M8,
    M9,
    M10
  }

  internal interface INonLinearTime
  {

    void HideHours(int[] hoursToHide);
    
    void HideDays(DayOfWeek[] daysToHide);

    int[] VisibleHours
    {
      get;
    }

    void ShowHours(int[] hoursToShow);

    void ShowDays(DayOfWeek[] daysToShow);

    DayOfWeek[] VisibleDays
    {
      get;
    }

    DateTime LowerBound
    {
      get;
      set;
    }

    DateTime UpperBound
    {
      get;
      set;
    }
    DayOfWeek StartOfWeek
    {
      get;
      set;
    }
    bool Exists(DateTime time);
  }
}
