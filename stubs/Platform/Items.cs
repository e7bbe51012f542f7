// Stand-in of the host platform for this project: item managers and settings, held in memory.
// Managers made persistent on the same database and table share one store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzItemManager<T> where T : OzEntity
    {
        private static readonly Dictionary<string, Dictionary<string, OzEntity>> _tables =
            new Dictionary<string, Dictionary<string, OzEntity>>();

        private static readonly List<OzItemManager<T>> _managers = new List<OzItemManager<T>>();

        private Dictionary<string, OzEntity> _store = new Dictionary<string, OzEntity>();

        public OzItemManager()
        {
            lock (_managers)
            {
                _managers.Add(this);
            }
        }

        /// <summary>
        /// The item of that ID in the first manager of this type that holds one; else null.
        /// </summary>
        internal static T Find(string id)
        {
            lock (_managers)
            {
                return _managers.Select(m => m.Items.FirstOrDefault(i => i.ID == id)).FirstOrDefault(i => i != null);
            }
        }

        /// <summary>
        /// Keeps the items in the shared store of that database table.
        /// </summary>
        public void MakePersistent(string database, string table, string itemName)
        {
            lock (_tables)
            {
                var key = database + "/" + table;
                if (!_tables.TryGetValue(key, out var store))
                {
                    _tables[key] = store = new Dictionary<string, OzEntity>();
                }

                _store = store;
            }
        }

        protected virtual string KeyOf(T item)
        {
            return item.ID;
        }

        public bool ContainsKey(string key)
        {
            lock (_store)
            {
                return _store.ContainsKey(key);
            }
        }

        public T this[string key]
        {
            get
            {
                lock (_store)
                {
                    return _store.TryGetValue(key, out var item) ? item as T : null;
                }
            }
        }

        public IList<T> Items
        {
            get
            {
                lock (_store)
                {
                    return _store.Values.OfType<T>().ToList();
                }
            }
        }

        /// <summary>
        /// Items are stored as copies, so later changes of the given object are stored only when
        /// it is updated again.
        /// </summary>
        protected virtual OzEntity ToStore(T item)
        {
            return item.M.Fork();
        }

        public void Add(T item)
        {
            UpdateItem(item);
        }

        public void UpdateItem(T item)
        {
            lock (_store)
            {
                _store[KeyOf(item)] = ToStore(item);
            }
        }

        /// <summary>
        /// The parts' own grid of this entity type where one is loaded, else the plain grid.
        /// </summary>
        public OzGPC Admin()
        {
            var desc = new OzEntityDescription(GetType());
            var grid = OzPartTypes.Find("OzGPC_GWF4{0}", typeof(T));
            return grid != null ? (OzGPC)Activator.CreateInstance(grid, this, desc) : new OzGPC_GWF<T>(this, desc, OzListItemType.Table);
        }
    }

    internal static class OzPartTypes
    {
        /// <summary>
        /// The type the parts name after an entity type OzX ({0} stands for X), in the loaded
        /// assemblies; else null.
        /// </summary>
        public static Type Find(string format, Type entityType)
        {
            var name = "Ozeki." + string.Format(format, entityType.Name.Substring(2));
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }
    }

    public abstract class OzConf : OzEntity
    {
        protected OzConf(string name)
        {
            ID = name;
        }
    }

    public class OzConfigManager : OzItemManager<OzConf>
    {
        public static readonly OzConfigManager Instance = new OzConfigManager();

        /// <summary>
        /// Returns a copy of the stored settings of that name, creating and storing them on first use.
        /// </summary>
        public T Select<T>(string name, out bool isNew) where T : OzConf, new()
        {
            var stored = this[name];
            isNew = stored == null;
            if (isNew)
            {
                stored = new T();
                Add(stored);
            }

            return (T)stored.M.Fork();
        }
    }
}
