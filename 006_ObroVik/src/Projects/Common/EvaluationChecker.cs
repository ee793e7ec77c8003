namespace ObroVik.Projects.Common
{
  using System;
  using System.Globalization;

  /// <summary>
  /// The product's evaluation period. The package's COM registration (the install) starts it with
  /// Initialize(days); the package and the module designers ask ValidateLicense whether it still
  /// runs. The first registration's record stays: registering again does not restart the period.
  /// </summary>
  internal static class EvaluationChecker
  {
    private const string StartedValue = "Started";
    private const string DaysValue = "Days";

    /// <summary>
    /// Records the start of a period of the given number of days, unless one was started before.
    /// </summary>
    public static void Initialize(int days)
    {
      using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.CreateKey(OBDELIXConstants.obdelixProductTrialRegKey))
      {
        if (key.CurrentKey != null && key.CurrentKey.GetValue(StartedValue) == null)
        {
          key.CurrentKey.SetValue(DaysValue, days);
          key.CurrentKey.SetValue(StartedValue, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
        }
      }
    }

    /// <summary>
    /// True while the evaluation period runs: it was started on this machine and its days are not
    /// over. No record, or one that cannot be read, means the period is over.
    /// </summary>
    public static bool ValidateLicense()
    {
      try
      {
        using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey(OBDELIXConstants.obdelixProductTrialRegKey, false))
        {
          if (key.CurrentKey == null)
            return false;

          var started = key.CurrentKey.GetValue(StartedValue) as string;
          var days = key.CurrentKey.GetValue(DaysValue);
          if (started == null || !(days is int))
            return false;

          var start = DateTime.Parse(started, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
          return DateTime.UtcNow < start.AddDays((int)days);
        }
      }
      catch
      {
        return false;
      }
    }
  }
}
