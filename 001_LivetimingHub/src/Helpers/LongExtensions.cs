/*
 * Turns millisecond counts into display text. TimeStampToString gives a signed, compact duration
 * whose layout depends on its size, and ClockTimeToString always gives padded
 * hours:minutes:seconds.
 */
namespace LivetimingHub.Helpers {
  /// <summary>
  /// Class LongExtensions.
  /// </summary>
  public static class LongExtensions {
    #region Methods

    /// <summary>
    /// Timestamps to string.
    /// </summary>
    /// <param name="timeStampInput">The time stamp input.</param>
    /// <returns>System.String.</returns>
    public static string TimeStampToString(this long timeStampInput) {
      bool negative = false;
      int timeStamp = (int)timeStampInput;
      if (timeStamp < 0) {
        // keeping the variable timeStamp means less variable shifting.
        negative = true;
        // The sign is removed so the divisions below work on a positive value; the minus is added
        // back only as text in the format strings.
        timeStamp *= -1;
      }
      if (timeStamp != 0) {
        int howManyHours = timeStamp / 3600000;
        int howManyMins = (timeStamp - (howManyHours * 3600000)) / 60000;
        int howManySecs = (timeStamp - (howManyHours * 3600000) - (howManyMins * 60000)) / 1000;
        // Leftover milliseconds are divided by 10, so this field holds hundredths: 83456 gives 1
        // min, 23 s and 45, formatted as "1.23,45".
        int howManyMils = (timeStamp - (howManyHours * 3600000) - (howManyMins * 60000) - (howManySecs * 1000)) / 10;
        if (negative) {
          if (howManyHours <= 0) {
            if (howManyMins <= 0) {
              return string.Format("-{0},{1:D2}", howManySecs, howManyMils);
            } else {
              return string.Format("-{0}.{1:D2},{2:D2}", howManyMins, howManySecs, howManyMils);
            }
          } else {
            // From one hour up the hundredths are dropped, so -3723000 becomes "-1:02:03".
            return string.Format("-{0}:{1:D2}:{2:D2}", howManyHours, howManyMins, howManySecs);
          }
        } else if (howManyHours <= 0) {
          if (howManyMins <= 0) {
            return string.Format("{0},{1:D2}", howManySecs, howManyMils);
          } else {
            return string.Format("{0}.{1:D2},{2:D2}", howManyMins, howManySecs, howManyMils);
          }
        } else {
          return string.Format("{0}:{1:D2}:{2:D2}", howManyHours, howManyMins, howManySecs);
        }
      } else {
        // Zero yields an empty string rather than "0,00", so a zero value shows blank.
        return "";
      }
    }

    /// <summary>
    /// Clocks the time to string.
    /// </summary>
    /// <param name="timeStampInput">The time stamp input.</param>
    /// <returns>System.String.</returns>
    public static string ClockTimeToString(this long timeStampInput) {
      int timeStamp = (int)timeStampInput;
      // Hours do not wrap at 24, so 90000000 gives "25:00:00".
      int howManyHours = timeStamp / 3600000;
      int howManyMins = (timeStamp - (howManyHours * 3600000)) / 60000;
      int howManySecs = (timeStamp - (howManyHours * 3600000) - (howManyMins * 60000)) / 1000;
      return string.Format("{0:D2}:{1:D2}:{2:D2}", howManyHours, howManyMins, howManySecs);
    }
    #endregion Methods
  }
}
