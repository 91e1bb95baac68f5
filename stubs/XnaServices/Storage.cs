// Stand-in for XNA's Storage, a device: the machine has one storage device, chosen at once, whose
// containers are folders in the user's local data folder.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        private static readonly StorageDevice m_MachineDevice = new StorageDevice();

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return new CompletedResult(m_MachineDevice, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return new CompletedResult(new StorageContainer(displayName), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }

        private class CompletedResult : IAsyncResult
        {
            public readonly object Value;

            public CompletedResult(object value, AsyncCallback callback, object state)
            {
                Value = value;
                AsyncState = state;
                callback?.Invoke(this);
            }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously => true;
            public bool IsCompleted => true;
        }
    }

    /// <summary>
    /// A folder named after the display name, created when opened.
    /// </summary>
    public class StorageContainer
    {
        /// <summary>
        /// This stub's container only creates its folder and has no file members. XNA's
        /// StorageContainer is disposable and opens, creates and deletes files.
        /// </summary>
        internal StorageContainer(string displayName)
        {
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), displayName));
        }
    }
}
