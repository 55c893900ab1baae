/*
 * Keeps one object as JSON in the plugin's data storage directory, loading it when constructed and
 * rewriting the whole file on each Save. Storage<T> holds the only in-memory copy, and
 * ListStorage<T> wraps a Storage of a list whose entries it finds and removes by orderId, saving
 * after each add or remove. Callers that change an object returned by GetData must call Save
 * themselves before the change reaches disk.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Resto.Front.Api.CalraLix
{
    public class Storage<T> where T : class, new() 
    {
        private string filename;
        private T data;
        private object lock_obj = new object();
        public Storage(string filename)
        {
            this.filename = filename;
            var path = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), filename);
            if(!File.Exists(path))
            {
                data = new T();
            }
            else
            {
                data = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                // An empty file or a JSON null deserializes to null, so a fresh instance takes its
                // place.
                if (data == null)
                    data = new T();
            }
            // Writing straight away creates the file on first use.
            Save();
        }

        public void Save()
        {
            // The lock only stops two writes from overlapping; reads and changes to data are not
            // guarded.
            lock (lock_obj)
            {
                File.WriteAllText(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), filename), JsonConvert.SerializeObject(data));
            }
        }

        public void RemoveAllData()
        {
            data = new T();
            Save();
        }

        public T GetData()
        {
            return data;
        }
    }

    public class ListStorage<T> where T : IStorageItem
    {
        private Storage<List<T>> storage;
        public ListStorage(string filename)
        {
            storage = new Storage<List<T>>(filename);
        }

        public void AddData(T item)
        {
            storage.GetData().Add(item);
            storage.Save();
        }

        public void RemoveData(Guid OrderId)
        {
            // Removes every entry with that order id, so duplicates go together.
            storage.GetData().RemoveAll(a=> a.orderId == OrderId);
            storage.Save();
        }

        internal T GetData(Guid OrderId)
        {
            // When an order has several entries, the one added last wins; the result is default
            // when none match.
            return storage.GetData().LastOrDefault(a => a.orderId == OrderId);
        }

        internal List<T> GetAllData()
        {
            return storage.GetData();
        }

        internal void Save()
        {
            storage.Save();
        }

        internal void RemoveAllData()
        {
            storage.RemoveAllData();
        }
    }
}
