// Stand-in for Microsoft.Xna.Framework.Storage (the Xbox save device), which MonoGame does not
// have. The device is always connected; a container is a folder named after it under the user's
// local application-data folder, or under INSANEGAME_STORAGE_ROOT when that is set.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// No selector is shown: the one device is chosen at once.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return complete(new StorageDevice(), callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string root = Environment.GetEnvironmentVariable("INSANEGAME_STORAGE_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            }
            string folder = Path.Combine(root, displayName);
            Directory.CreateDirectory(folder);
            return complete(new StorageContainer(folder), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        private static IAsyncResult complete<T>(T value, AsyncCallback callback)
        {
            Task<T> result = Task.FromResult(value);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }
    }

    public class StorageContainer : IDisposable
    {
        private string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(folder, file), fileMode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        public void Dispose()
        {
        }
    }
}
