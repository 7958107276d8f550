/*
 * Resolves types from an assembly name and a type name through reflection and creates instances of
 * them. GetType tries Assembly.Load, then a DLL with the same simple name in the application base
 * directory, and optionally this class's own assembly. It logs failures and returns null instead
 * of throwing. CreateInstance and GetSingletonInstance build on GetType: the first calls the
 * parameterless constructor, and the second reads a public static Instance property.
 */
using ICAL.Framework.Logger;
using System;
using System.IO;
using System.Reflection;

namespace ICAL.Framework.Util
{
  public class AssemblyUtils
  {
    private ILogger logger;
    public AssemblyUtils(ILogger logger = null)
    {
      // A NullLogger stands in when no logger is given, so later logger calls need no null checks.
      this.logger = logger ?? new NullLogger();
    }

    public Type GetType(string assemblyName, string typeName, bool tryLoadFromCurrentAssembly = false)
    {
      Assembly loadedAssembly = null;
      Type t = null;

      try
      {
        loadedAssembly = Assembly.Load(assemblyName);
      }
      catch (Exception e)
      {
        try
        {
          // assemblyName may be a full display name, but only its simple name is used to build the
          // file name in AppContext.BaseDirectory.
          loadedAssembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, new AssemblyName(assemblyName).Name + ".dll"));
        }
        catch (Exception)
        {
        }
        try
        {
          // The own-assembly lookup is tried only when both loads failed, and a type found there
          // is returned at once without logging.
          if (loadedAssembly == null && tryLoadFromCurrentAssembly)
          {
            t = Assembly.GetAssembly(GetType()).GetType(typeName);
            if (t != null)
            {
              return t;
            }
          }
        }
        catch (Exception)
        {
        }

        if (loadedAssembly == null)
        {
          // Reports the original Assembly.Load error, not the LoadFrom one.
          logger.Error("Unable to load " + assemblyName + ": " + e.Message);
        }
      }

      if (loadedAssembly != null)
      {
        t = loadedAssembly.GetType(typeName);
        if (t == null)
        {
          logger.Error("Type " + typeName + " not found in " + assemblyName);
        }
      }

      return t;
    }

    public T CreateInstance<T>(string assemblyName, string typeName, bool tryLoadFromCurrentAssembly = false)
    {
      Type t = GetType(assemblyName, typeName, tryLoadFromCurrentAssembly);
      if (t != null)
      {
        object classInstance = Activator.CreateInstance(t);
        try
        {
          // A failed cast is logged and default(T) is returned, which is null for reference types.
          return (T) classInstance;
        }
        catch
        {
          logger.Error($"Unable to cast instance of {typeName} to expected type {typeof(T)}");
        }
      }
      return default;
    }

    public T GetSingletonInstance<T>(string assemblyName, string typeName, bool tryLoadFromCurrentAssembly = false)
    {
      Type t = GetType(assemblyName, typeName, tryLoadFromCurrentAssembly);
      if (t != null)
      {
        // The type must expose a public static Instance property, and it is read with a null
        // target because it is static.
        object instanceProperty = t.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
        try
        {
          return (T) instanceProperty;
        }
        catch
        {
          logger.Error($"Unable to cast instance of {typeName} to expected type {typeof(T)}");
        }
      }
      return default;
    }

  }
}
