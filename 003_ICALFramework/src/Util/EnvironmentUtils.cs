/*
 * Reports whether the Azure role environment says it is available. The check uses reflection on
 * Microsoft.WindowsAzure.ServiceRuntime on first read and then returns the cached result.
 */
using System;

namespace ICAL.Framework.Util
{
  public static class EnvironmentUtils
  {
    private static bool? isAzure;
    public static bool IsAzure
    {
      get
      {
        if (!isAzure.HasValue)
        {
          isAzure = CheckAzure();
        }
        return isAzure.Value;
      }
    }

    private static bool CheckAzure()
    {
      AssemblyUtils utils = new AssemblyUtils();

      try
      {
        Type roleEnvironment = utils.GetType("Microsoft.WindowsAzure.ServiceRuntime", "Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment");
        // If the assembly or type is missing, roleEnvironment is null and the resulting exception
        // is caught, which gives false.
        return (bool)roleEnvironment.GetProperty("IsAvailable").GetValue(null);
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
