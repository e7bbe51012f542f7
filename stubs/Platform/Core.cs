// Stand-in of the host platform for this project: entities, events, attributes, logging, features,
// loaders and the program start. Plain and in memory; written from how the parts call it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Ozeki
{
    public enum OzCreateAction
    {
        Create,
        Load
    }

    /// <summary>
    /// Entity base: the meta object M carries the log source and forks the entity.
    /// </summary>
    public class OzEntity
    {
        public string ID { get; set; } = Guid.NewGuid().ToString();

        public OzM M { get; private set; }

        public OzEntity()
        {
            M = new OzM(this);
        }

        public OzEntityDescription EntityDescription
        {
            get { return new OzEntityDescription(GetType()); }
        }

        internal OzEntity Fork()
        {
            var copy = (OzEntity)MemberwiseClone();
            copy.M = new OzM(copy) { LogSource = M.LogSource };
            return copy;
        }
    }

    public class OzM
    {
        private readonly OzEntity _owner;

        public OzM(OzEntity owner)
        {
            _owner = owner;
        }

        public OzLogSource LogSource { get; set; }

        public OzEntity Fork()
        {
            return _owner.Fork();
        }
    }

    public class OzEntityDescription
    {
        public OzEntityDescription(Type type)
        {
            var name = type.GetCustomAttribute<OzA_NiceTypeName>();
            NiceTypeName = name != null ? name.Name : type.Name;
        }

        public string NiceTypeName { get; private set; }
    }

    public class OzEventArgs<T> : EventArgs
    {
        public OzEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }

    public class OzEventArgs<T1, T2> : EventArgs
    {
        public OzEventArgs(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
    }

    public class OzEventArgs<T1, T2, T3> : OzEventArgs<T1, T2>
    {
        public OzEventArgs(T1 item1, T2 item2, T3 item3) : base(item1, item2)
        {
            Item3 = item3;
        }

        public T3 Item3 { get; private set; }
    }

    public static class OzEventExtensions
    {
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class OzA_NiceTypeName : Attribute
    {
        public OzA_NiceTypeName(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string ShortName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class OzA_Description : Attribute
    {
        public OzA_Description(string description)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class OzA_Icon : Attribute
    {
        public OzA_Icon(string icon)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class OzA_FormHeader : Attribute
    {
        public string DescriptionLabel { get; set; }
    }

    public static class OzA
    {
        public enum LabelPosition
        {
            Above,
            Left
        }
    }

    /// <summary>
    /// How a settings member shows on the settings form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OzA_Form : Attribute
    {
        public OzA_Form(string name)
        {
        }

        public string After { get; set; }
        public string Label { get; set; }
        public OzA.LabelPosition LabelPosition { get; set; }
        public Type Type { get; set; }
        public string CSSStyle { get; set; }
        public string GroupBox { get; set; }
        public string TabPage { get; set; }
        public int Order { get; set; }
        public string Below { get; set; }
        public string Description { get; set; }
    }

    //
    // Logging
    //

    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// A log source keeps its entries in memory; InSyslog and LogFile say where else they go.
    /// </summary>
    public class OzLogSource
    {
        private OzLogSource(string name)
        {
            Name = name;
            InSyslog = true;
        }

        public string Name { get; private set; }
        public bool InSyslog { get; internal set; }
        public string LogFile { get; internal set; }
        public readonly List<string> Entries = new List<string>();

        public static OzLogSource Create(string name)
        {
            return new OzLogSource(name);
        }
    }

    public static class OzLogger
    {
        public static void Log(OzLogSource source, LogLevel level, string text)
        {
            if (source == null)
            {
                return;
            }

            lock (source.Entries)
            {
                source.Entries.Add(level + ": " + text);
            }
        }
    }

    public static class OzSystemLogger
    {
        public static void ExcludeFromSyslog(OzLogSource source)
        {
            source.InSyslog = false;
        }
    }

    public static class OzLogConsumerFile
    {
        public static void CreateLogFile(OzLogSource source, string fileName)
        {
            source.LogFile = fileName;
        }
    }

    //
    // Features, loaders and the program start
    //

    public abstract class OzFeature : OzEntity
    {
        public bool IsStarted { get; private set; }

        public OzLogSource LogSource
        {
            get { return M.LogSource; }
        }

        protected virtual OzFeature[] DoGetDependencies()
        {
            return new OzFeature[0];
        }

        protected virtual void DoInitialize()
        {
        }

        protected virtual void DoStart()
        {
        }

        protected virtual void DoStop()
        {
        }

        /// <summary>
        /// Host step: the feature manager starts the feature after its dependencies.
        /// </summary>
        public void Start()
        {
            if (IsStarted)
            {
                return;
            }

            foreach (var dependency in DoGetDependencies())
            {
                dependency.Start();
            }

            DoInitialize();
            DoStart();
            IsStarted = true;
            OzFeatureManager.Instance.Started.Add(this);
        }

        /// <summary>
        /// Host step: the feature manager stops the feature.
        /// </summary>
        public void Stop()
        {
            if (!IsStarted)
            {
                return;
            }

            DoStop();
            IsStarted = false;
            OzFeatureManager.Instance.Started.Remove(this);
        }
    }

    public class OzFeatureManager
    {
        public static readonly OzFeatureManager Instance = new OzFeatureManager();

        private readonly List<OzFeature> _added = new List<OzFeature>();

        /// <summary>
        /// The started features, in the order they started.
        /// </summary>
        public readonly List<OzFeature> Started = new List<OzFeature>();

        public void Add(OzFeature feature)
        {
            if (!_added.Contains(feature))
            {
                _added.Add(feature);
            }
        }

        internal void StartAll()
        {
            foreach (var feature in _added.ToArray())
            {
                feature.Start();
            }
        }
    }

    public abstract class OzLoader
    {
        public virtual void CreateTypes(object context)
        {
        }

        public virtual void CreateFeatures(object context)
        {
        }

        public virtual void CreateApps(object context)
        {
        }
    }

    public static class OzProgram
    {
        private static bool _started;

        public static FenreRaProfile10 ApplicationProfile { get; set; }

        /// <summary>
        /// Loads the assemblies of the app folder and runs their loaders, then starts the features.
        /// </summary>
        public static void Start(string[] args)
        {
            lock (typeof(OzProgram))
            {
                if (_started)
                {
                    return;
                }

                _started = true;
                var loaders = loadAssemblies()
                    .SelectMany(loadableTypes)
                    .Where(t => typeof(OzLoader).IsAssignableFrom(t) && !t.IsAbstract)
                    .OrderBy(t => t.FullName)
                    .Select(t => (OzLoader)Activator.CreateInstance(t, true))
                    .ToList();
                loaders.ForEach(l => l.CreateTypes(null));
                loaders.ForEach(l => l.CreateFeatures(null));
                loaders.ForEach(l => l.CreateApps(null));
                OzFeatureManager.Instance.StartAll();
            }
        }

        private static IEnumerable<Assembly> loadAssemblies()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }

                yield return assembly;
            }
        }

        private static IEnumerable<Type> loadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>
    /// Background jobs run on the thread pool; Jobs keeps their tasks.
    /// </summary>
    public class OzFeatureBackground
    {
        public static readonly OzFeatureBackground Instance = new OzFeatureBackground();

        public readonly OzBackgroundRunner BackgroundThreadCPUAsync = new OzBackgroundRunner();
    }

    public class OzBackgroundRunner
    {
        public readonly List<Task> Jobs = new List<Task>();

        public Task RunJobAsync(string name, Action job)
        {
            var task = Task.Run(job);
            lock (Jobs)
            {
                Jobs.Add(task);
            }

            return task;
        }
    }

    public static class OzCommonStrings
    {
        private static readonly Random _random = new Random();

        public static string NoCacheRandomString()
        {
            return "&nocache=" + _random.Next();
        }
    }

    public static class OzHttpUtility
    {
        public static string UrlEncode(string text)
        {
            return WebUtility.UrlEncode(text);
        }
    }
}

namespace Ozeki
{
    /// <summary>
    /// The application profile the program runs with.
    /// </summary>
    public class FenreRaProfile10
    {
        public string ProductTitle
        {
            get { return "Ozeki 10"; }
        }
    }

    public static class ProgramSettings10
    {
        public static bool Loaded { get; private set; }

        public static void Init()
        {
            Loaded = true;
        }
    }

    public static class Labeling
    {
        public static string ProductTitle
        {
            get { return OzProgram.ApplicationProfile.ProductTitle; }
        }
    }
}
