/*
 * Obtains a storage device through the asynchronous selector and runs work once one exists.
 * EnsureDeviceThenCall runs the callback at once if a device is held; otherwise it starts a
 * selection with the callback as its state. Update must be called regularly to finish that
 * selection, store the device and run the callback.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace TalneTix.GameFramework
{
	public class StorageManager
	{
		public string				DefaultContainerName;
		public	StorageDevice		Device { get; private set; }
		public bool					IsSelectingDevice
		{
			get
			{
				return (m_DeviceSelectResult != null && !m_DeviceSelectResult.IsCompleted);
			}
		}
		
		private GameObject			m_RootObject;
		private IAsyncResult		m_DeviceSelectResult;

		public StorageManager(GameObject rootObject)
		{
			m_RootObject = rootObject;
			DefaultContainerName = "GameStorage";
		}

		public void EnsureDeviceThenCall(Action callback)
		{
			//If a device is selected, then call the callback, otherwise wait until one has been
			if (Device != null)
			{
				callback();
            }
			else
			{
				// Only one selection runs at a time; a call made while the guide is open or a
				// selection is pending does not run its callback.
				if (!Guide.IsVisible && m_DeviceSelectResult == null)
				{
					m_DeviceSelectResult = StorageDevice.BeginShowSelector(null, callback);
				}
			}
		}
		
		public StorageContainer GetStorageContainer()
		{
			IAsyncResult containerResult = Device.BeginOpenContainer(DefaultContainerName, null, null);
			containerResult.AsyncWaitHandle.WaitOne();
			return Device.EndOpenContainer(containerResult);
		}

		public void Update(GameTime gameTime)
		{
			//If we're finished selecting the device then store it
			if (m_DeviceSelectResult != null && m_DeviceSelectResult.IsCompleted)
			{
				Device = StorageDevice.EndShowSelector(m_DeviceSelectResult);
				
				//If we have it then call the callback
				if (Device != null)
				{
					Action callback = m_DeviceSelectResult.AsyncState as Action;
					if (callback != null) callback();
                }

				// Clearing the result even when no device was chosen lets a later call open the
				// selector again.
				m_DeviceSelectResult = null;
			}
		}
	}
}
