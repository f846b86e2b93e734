/*
 * Keeps a process-wide registry of plugin assemblies and the server object classes they declare,
 * and resolves type names against it. AddPlugin records an assembly, reads the static _classInfo
 * property of each XProtocolObjectSkeleton-derived type and hands it to RegisterClass, which files
 * the class under its full and short name; assemblies of base types from elsewhere are pulled in
 * recursively. GetType looks names up in those maps, then searches known assemblies with a
 * rewritten name and rename attributes, caching hits. CreateObject instantiates ServerObjectBase
 * types while tracking, per thread, which types are mid-construction. The static maps are guarded
 * by ms_lock.
 */
#region
using Ixlevik.RpFramework.Metaschema;
using MultiValue;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
#endregion

namespace Ixlevik.RpFramework.Server.Core
{
  public static class PackageManager
  {

    #region Private Members

    /// <summary>
    /// Mechanism to get the class infos by class name
    /// </summary>
    private sealed class NodeType
    {
      /// <summary>
      /// Creates a new node type
      /// </summary>
      public NodeType(Type i_type, ClassInfo i_classInfo)
      {
        type = i_type;
        name = i_type.Name;
        classInfo = i_classInfo;
      }

      /// <summary>
      /// The type name
      /// </summary>
      public readonly string name;

      /// <summary>
      /// The class info - for actual classes (not stubs)
      /// </summary>
      public readonly ClassInfo classInfo;

      /// <summary>
      /// The type.
      /// </summary>
      public readonly Type type;
    }

    /// <summary>
    /// Guards every static map and set below; ms_renamedTypes is only reached from inside GetType's
    /// lock.
    /// </summary>
    private static object ms_lock = new object();

    /// <summary>
    /// Full type name to node: holds classes registered by RegisterClass and also types found by
    /// GetType's fallback search, the latter stored under the requested name with a null classInfo.
    /// </summary>
    private static Dictionary<string, NodeType> ms_namesMap = new Dictionary<string, NodeType>();
    /// <summary>
    /// Short (unqualified) name to node, filled only by RegisterClass; a later class with the same
    /// short name replaces the earlier entry.
    /// </summary>
    private static Dictionary<string, NodeType> ms_shortNamesMap = new Dictionary<string, NodeType>();
    /// <summary>
    /// Assemblies already handled by AddPlugin, plus the MultiValue assembly; this set is also the
    /// search space for GetType's fallback.
    /// </summary>
    private static HashSet<Assembly> ms_assemblies = new HashSet<Assembly>();
    /// <summary>
    /// Rename attributes per assembly full name, filled lazily by GetTypeRenamingAttributes.
    /// </summary>
    private static Dictionary<string, IEnumerable<TypeRenamedToAttribute>> ms_renamedTypes =
        new Dictionary<string, IEnumerable<TypeRenamedToAttribute>>();
    /// <summary>
    /// Simple assembly name to loaded assembly; used to detect the same name loaded from another
    /// location or version, and to list plugins.
    /// </summary>
    private static Dictionary<string, Assembly> ms_assemblyRegirstry = new Dictionary<string, Assembly>();

    /// <summary>
    /// Per-thread set of types whose constructors are running inside CreateObject; a ThreadStatic
    /// field starts null on every thread, so CurrentlyConstructing creates it lazily.
    /// </summary>
    [ThreadStatic]
    private static HashSet<Type> ms_currentlyConstructing = null;

    #endregion

    #region Life Cycle

    /// <summary>
    /// Static initialization
    /// </summary>
    static PackageManager()
    {
      // Added directly, so GetType searches this assembly, but it is never scanned for classes and
      // AddPlugin returns early for it.
      ms_assemblies.Add(typeof(MultiValue.MVCounter).Assembly);
      // Registers the core assembly's own classes first; AddPlugin exempts this assembly from the
      // IsServerPlugin test.
      AddPlugin(Assembly.GetExecutingAssembly());
    }

    #endregion

    #region Public methods
    /// <summary>
    /// Lists every registered assembly except the core one; name and full path come from the local
    /// path of its CodeBase URI.
    /// </summary>
    internal static XPServerRemoteSkeleton.PluginInfoList GetLoadedPlugins()
    {
      lock (ms_lock)
      {
        XPServerRemoteSkeleton.PluginInfoList result = new XPServerRemoteSkeleton.PluginInfoList();
        foreach (Assembly assembly in ms_assemblyRegirstry.Values)
        {
          if (assembly == typeof(PackageManager).Assembly)
          { 
            continue;
          }
          var uri = new Uri(assembly.CodeBase);
          var plugin = new XPServerRemoteSkeleton.PluginInfo();
          plugin.name = System.IO.Path.GetFileName(uri.LocalPath);
          plugin.path = System.IO.Path.GetFullPath(uri.LocalPath);
          plugin.version = assembly.GetName().Version.ToString();
          result.Add(plugin);
        }
        return result;
      }
    }

    /// <summary>
    /// Returns false if no assembly with this simple name is registered, true if one with the same
    /// CodeBase (case-insensitive) and the same version is, and throws InvalidOperationException
    /// when the name matches but the location or version differs.
    /// </summary>
    private static bool IsAssemblyLoaded(AssemblyName aname)
    {
      Assembly assembly = null;
      lock (ms_lock)
      {
        ms_assemblyRegirstry.TryGetValue(aname.Name, out assembly);
      }
      if (assembly != null)
      {
        if (!assembly.CodeBase.Equals(aname.CodeBase, StringComparison.InvariantCultureIgnoreCase))
        {
          throw new InvalidOperationException(string.Format("{0} ({1}) already loaded from different location: {2}",
              aname.Name, aname.CodeBase, assembly.CodeBase));
        }
        if (!assembly.GetName().Version.Equals(aname.Version))
        {
          throw new InvalidOperationException(string.Format("{0} ({1}) different version loaded: {2} ",
              aname.Name, aname.Version, assembly.GetName().Version));
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// The name is read from the file before loading, so a location or version clash throws before
    /// LoadFrom runs; the boolean result is ignored because AddPlugin(Assembly) repeats the check.
    /// </summary>
    public static void AddPlugin(string path)
    {
      AssemblyName aname = AssemblyName.GetAssemblyName(path);
      IsAssemblyLoaded(aname);
      AddPlugin(Assembly.LoadFrom(path));
    }

    /// <summary>
    /// Admission steps run under the lock; type scanning runs after it is released, and
    /// RegisterClass takes it again per class. Recursion into base-type assemblies terminates
    /// because each assembly joins ms_assemblies before its types are scanned.
    /// </summary>
    public static void AddPlugin(Assembly i_plugin)
    {
      lock (ms_lock)
      {
        // Also skips an assembly that is still being scanned higher up the recursion.
        if (ms_assemblies.Contains(i_plugin)) return;

        if (!i_plugin.Equals(Assembly.GetExecutingAssembly()) && !IsServerPlugin(i_plugin))
        {
          Log.Warning("{0} is not RPF plugin.", i_plugin);
          return;
        }

        // A matching registration with the same name stops here; a clash throws.
        if (IsAssemblyLoaded(i_plugin.GetName()))
          return;

        ms_assemblyRegirstry[i_plugin.GetName().Name] = i_plugin;
        ms_assemblies.Add(i_plugin);
      }

      // On a type load failure each loader exception is logged and the error rethrown, leaving the
      // assembly recorded but with none of its classes registered.
      Type[] types = null;
      try
      {
        types = i_plugin.GetTypes();
      }
      catch (ReflectionTypeLoadException err)
      {
        Log.CriticalError(err);
        foreach (var e in err.LoaderExceptions)
        {
          Log.Error(e);
        }
        throw;
      }

      foreach (Type type in types)
      {
        if (typeof(XProtocolObjectSkeleton).IsAssignableFrom(type))
        {
          // The property is read with a null target, that is, as a static property.
          PropertyInfo classInfoProperty = type.GetProperty("_classInfo");

          if (classInfoProperty != null)
          {
            ClassInfo classInfo = classInfoProperty.GetValue(null, null) as ClassInfo;
            RegisterClass(classInfo);
            // A class deriving from a type in another assembly causes that assembly to be added as
            // well, so its base classes get registered.
            if (!type.Assembly.Equals(type.BaseType.Assembly) && type != typeof(XProtocolObjectSkeleton))
            {
              AddPlugin(type.BaseType.Assembly);
            }
          }
        }
      }
      // Messages are added only after all classes of the assembly are registered.
      Messages.AddMessages(i_plugin);
    }

    /// <summary>
    /// Same test as IsServerPlugin, but throws instead of returning false; the core assembly always
    /// passes.
    /// </summary>
    public static void CheckCompatibleVertion(Assembly i_plugin)
    {
      if (i_plugin != Assembly.GetExecutingAssembly())
      {
        AssemblyName corePluginName = Assembly.GetExecutingAssembly().GetName();
        AssemblyName[] referencedBy = i_plugin.GetReferencedAssemblies();
        foreach (AssemblyName aname in referencedBy)
        {
          if (aname.Name == corePluginName.Name)
          {
            return;
          }
        }
        throw new Exception(string.Format("Assembly {0} is not a RPF plug-in.", i_plugin.GetName().Name));
      }
    }

    /// <summary>
    /// True for the core assembly or any assembly referencing one with the core's simple name;
    /// versions are not compared.
    /// </summary>
    public static bool IsServerPlugin(Assembly i_plugin)
    {
      if (i_plugin == typeof(PackageManager).Assembly)
        return true;

      AssemblyName corePluginName = Assembly.GetExecutingAssembly().GetName();
      AssemblyName[] referencedBy = i_plugin.GetReferencedAssemblies();
      foreach (AssemblyName aname in referencedBy)
      {
        if (aname.Name == corePluginName.Name)
        { 
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Order: full-name map, short-name map, then each known assembly with the rewritten name. The
    /// first hit is cached under the original name, so later calls skip the search. An unknown name
    /// returns null, after an Assert.Verify failure when i_throwException is set.
    /// </summary>
    public static Type GetType(string i_typeName, bool i_throwException)
    {
      lock (ms_lock)
      {
        NodeType typeNode = null;
        if (!ms_namesMap.TryGetValue(i_typeName, out typeNode)
            && !ms_shortNamesMap.TryGetValue(i_typeName, out typeNode))
        {
          // Example: "A.stubs.B+C" becomes "A.B+C", then "A.BSkeleton+C".
          var typeNameTransformed = i_typeName.Replace(".stubs.", ".").Replace("+", "Skeleton+");
          foreach (var assembly in ms_assemblies)
          {
            var result = GetTypeInAssembly(assembly, typeNameTransformed);
            if (result != null)
            {
              // The cached node has no classInfo, so GetClassVersionList skips it.
              ms_namesMap[i_typeName] = typeNode = new NodeType(result, null);
              break;
            }
          }
        }

        if (typeNode == null)
        {
          if (i_throwException)
          {
            Assert.Verify(false, "Unknown type : " + i_typeName);
          }
          return null;
        }

        return typeNode.type;
      }
    }

    /// <summary>
    /// Tries the assembly's own lookup first, then an exact ordinal match on OldName among its
    /// TypeRenamedToAttribute entries, returning that entry's CurrentType.
    /// </summary>
    private static Type GetTypeInAssembly(Assembly assembly, string i_typeName)
    {
      var result = assembly.GetType(i_typeName);
      if (result == null)
      {
        var aliases = GetTypeRenamingAttributes(assembly);
        foreach (var alias in aliases)
        {
          if (string.Equals(alias.OldName, i_typeName))
          {
            return alias.CurrentType;
          }
        }
      }
      return result;
    }

    private static IEnumerable<TypeRenamedToAttribute> GetTypeRenamingAttributes(Assembly assembly)
    {
      IEnumerable<TypeRenamedToAttribute> renames = null;
      if (!ms_renamedTypes.TryGetValue(assembly.FullName, out renames))
      {
        // The cached value is the lazy OfType sequence over the attribute array, filtered again on
        // each enumeration.
        ms_renamedTypes[assembly.FullName] = renames =
            assembly.GetCustomAttributes(typeof(TypeRenamedToAttribute), false).OfType<TypeRenamedToAttribute>();
      }
      return renames;
    }

    public static Type GetType(string i_typeName)
    {
      return GetType(i_typeName, true);
    }

    /// <summary>
    /// Resolves by name alone, exactly as GetType(i_typeName).
    /// </summary>
    public static Type GetType(string i_typeName, string i_version)
    {
      return GetType(i_typeName, true);
    }

    private static Type GetTypeNoException(string i_typeName)
    {
      return GetType(i_typeName, false);
    }

    /// <summary>
    /// Resolves by name alone; i_root takes no part in the lookup.
    /// </summary>
    public static Type GetType(Assembly i_root, string i_typeName)
    {
      return GetType(i_typeName, true);
    }

    private static HashSet<Type> CurrentlyConstructing
    {
      get
      {
        if (ms_currentlyConstructing == null)
        {
          ms_currentlyConstructing = new HashSet<Type>();
        }
        return ms_currentlyConstructing;
      }
    }

    /// <summary>
    /// True while CreateObject on the current thread is inside the constructor of this type.
    /// </summary>
    internal static bool IsConstructing(Type type)
    {
      return CurrentlyConstructing.Contains(type);
    }

    /// <summary>
    /// Validates the type, marks it as constructing, creates it allowing a non-public parameterless
    /// constructor, unmarks it, sets m_constructed and calls InitOnce. Any failure, including the
    /// ArgumentException, unmarks the type, is logged and rethrown.
    /// </summary>
    public static ServerObjectBase CreateObject(Type nodeType)
    {
      try
      {
        if (!typeof(ServerObjectBase).IsAssignableFrom(nodeType))
        {
          throw new ArgumentException(string.Format("Provided type {0} is not ServerObjectBase", nodeType.Name));
        }

        CurrentlyConstructing.Add(nodeType);
        ServerObjectBase so = Activator.CreateInstance(nodeType, true) as ServerObjectBase;
        // Unmarked before InitOnce, so IsConstructing is false during InitOnce.
        CurrentlyConstructing.Remove(nodeType);
        so.m_constructed = true;
        so.InitOnce();

        return so;
      }
      catch (Exception ex)
      {
        CurrentlyConstructing.Remove(nodeType);
        Log.CriticalError("Unable to create object type: {0}, exception: {1}", nodeType.Name, ex);
        throw;
      }
    }

    internal static ServerObjectBase CreateObject(string i_typeName)
    {
      return CreateObject(GetType(i_typeName));
    }

    /// <summary>
    /// Entries with the same full or short name are replaced. Reading the public static field
    /// StaticInitOnce, if present, forces the class's static initialization; any exception is
    /// logged, not propagated.
    /// </summary>
    private static void RegisterClass(ClassInfo i_classInfo)
    {
      NodeType nf = new NodeType(i_classInfo.classType, i_classInfo);
      lock (ms_lock)
      {
        ms_namesMap[i_classInfo.classType.FullName] = nf;
        ms_shortNamesMap[i_classInfo.classType.Name] = nf;
      }

      try
      {
        FieldInfo staticInitalizer = i_classInfo.classType.GetField("StaticInitOnce");
        if (staticInitalizer != null)
        {
          staticInitalizer.GetValue(null);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex);
      }
    }

    public struct UserDefinedTypeVersion
    {
      public readonly Type type;
      public readonly int version;
      public readonly bool serverInstantiate;

      public UserDefinedTypeVersion(Type i_type, int i_version, bool i_serverInstantiate)
      {
        type = i_type;
        version = i_version;
        serverInstantiate = i_serverInstantiate;
      }
    }

    /// <summary>
    /// For each registered class, adds its UDT versions followed by one entry for the class itself;
    /// the array is built after leaving the lock.
    /// </summary>
    public static UserDefinedTypeVersion[] GetClassVersionList()
    {
      List<UserDefinedTypeVersion> result;
      lock (ms_lock)
      {
        result = new List<UserDefinedTypeVersion>();
        foreach (NodeType nf in ms_namesMap.Values)
        {
          if (nf.classInfo != null)
          {
            result.AddRange(nf.classInfo.udtVersions);
            result.Add(new UserDefinedTypeVersion(nf.classInfo.classType, nf.classInfo.classVersion,
                nf.classInfo.serverInstantiate));
          }
        }
      }
      return result.ToArray();
    }

    /// <summary>
    /// Checks full names only: registered classes plus names cached by earlier GetType lookups;
    /// short names are not consulted.
    /// </summary>
    public static bool IsPluginRegistered(string i_typeName)
    {
      lock (ms_lock)
        return ms_namesMap.ContainsKey(i_typeName);
    }

    /// <summary>
    /// Metadata supplied by a class's static _classInfo property, linked to its base class metadata
    /// through baseInfo.
    /// </summary>
    public class ClassInfo
    {
      ///<summary>
      /// The base class info 
      ///</summary>
      public readonly ClassInfo baseInfo = null;

      ///<summary>
      /// The class type 
      ///</summary>
      public readonly Type classType = null;

      ///<summary>
      /// The class version 
      ///</summary>
      public readonly int classVersion = 0;

      ///<summary>
      /// UDTs 
      ///</summary>
      public readonly UserDefinedTypeVersion[] udtVersions;

      ///<summary>
      /// Indicator if it has to be instantiated on server
      ///</summary>
      private readonly bool m_serverInstantiate;

      public readonly string licenseKey;

      public ClassInfo(ClassInfo i_baseInfo, Type i_classType, int i_classVersion, bool i_serverInstantiate,
          ArrayList i_udtVersions, string i_licenseKey)
      {
        baseInfo = i_baseInfo;
        classType = i_classType;
        classVersion = i_classVersion;
        m_serverInstantiate = i_serverInstantiate;
        // ArrayList.ToArray(Type) throws InvalidCastException if any element is not a
        // UserDefinedTypeVersion.
        udtVersions = (UserDefinedTypeVersion[])i_udtVersions.ToArray(typeof(UserDefinedTypeVersion));

        licenseKey = i_licenseKey;
      }

      /// <summary>
      /// Inidicates whether it has to be instantiated on server
      /// </summary>
      public bool serverInstantiate
      {
        // Walks the baseInfo chain: true if this class or any ancestor sets the flag. Example:
        // A(false) with base B(true) gives true; if all are false the walk reaches null and gives
        // false.
        get
        {
          ClassInfo cur = this;
          while ((cur != null) && !cur.m_serverInstantiate)
            cur = cur.baseInfo;
          return (cur != null);
        }
      }
    };

    #endregion

  }
}
