/*
 * Gets one storage container through a polling state machine kept in static fields. Each call to
 * getStorageContainer advances at most one step: show the device selector, collect the device,
 * begin opening the container, collect the container. It returns null until the container exists,
 * so a caller keeps calling it, for example once per frame. closeStorageContainer disposes the
 * container, and the next call opens a new one on the same device. If no device is chosen, saving
 * is switched off through global flags, and InError and ErrorMessage report a later failure.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace InsaneGame4.ContentManagement
{
    /// <summary>
    /// A reasonably generic class which makes dealing with StorageAPI easy.
    /// getStorageContainer() will return null while the storage device or container is still being obtained.
    /// Just spin in a loop trying it until you do get a StorageContainer.
    /// </summary>
    public class StorageManager
    {
        private static IAsyncResult storageDeviceRequestResult;
        private static IAsyncResult storageContainerRequestResult;

        private static bool openStorageDeviceInProgress = false;
        private static bool openStorageContainerInProgress = false;
        private static bool firstTimeOpeningDevice = true;

        private static StorageDevice storageDevice = null;
        private static StorageContainer storageContainer = null;

        private static bool inError = false;
        private static string errorMessage = "";

        /// <summary>
        /// Branches run in priority order: a ready container, then a pending container open, then a
        /// connected device, then a pending selector, then the one-time selector launch. The final
        /// else is reached only after the selector has run without leaving a connected device.
        /// </summary>
        public static StorageContainer getStorageContainer()
        {
            if (storageContainer != null)
            {
                return storageContainer;
            }
            else if (openStorageContainerInProgress)
            {
                if (storageContainerRequestResult.IsCompleted)
                {
                    storageContainer = storageDevice.EndOpenContainer(storageContainerRequestResult);
                    openStorageContainerInProgress = false;
                    return storageContainer;
                }
            }
            else if (storageDevice != null && storageDevice.IsConnected)
            {
                storageContainerRequestResult = storageDevice.BeginOpenContainer("InsaneGame", null, null);
                openStorageContainerInProgress = true;
            }
            else if (openStorageDeviceInProgress)
            {
                if (storageDeviceRequestResult.IsCompleted)
                {
                    storageDevice = StorageDevice.EndShowSelector(storageDeviceRequestResult);
                    openStorageDeviceInProgress = false;
                    // A null result means the selector returned no device, and these flags mark
                    // the settings as handled without saving. The next call falls to the error
                    // branch, because the device is still null and the selector is never shown
                    // again.
                    if (storageDevice == null)
                    {
                        Globals.get().BooleanStates.DoNotSave = true;
                        Globals.get().BooleanStates.LoadedSettingsFromFile = true;
                        return null;
                    }
                    storageContainerRequestResult = storageDevice.BeginOpenContainer("InsaneGame", null, null);
                    openStorageContainerInProgress = true;
                }
            }
            else if (firstTimeOpeningDevice)
            {
                storageDeviceRequestResult = StorageDevice.BeginShowSelector(null, null);
                openStorageDeviceInProgress = true;

                // Cleared so the selector is shown at most once per run.
                firstTimeOpeningDevice = false;
            }
            else
            {
                // Once set, nothing in this class clears the error.
                inError = true;
                errorMessage = "Storage device not available!\nYour settings will not be saved";
            }

            return null;
        }

        public static void closeStorageContainer()
        {
            if (storageContainer == null)
            {
                return;
            }
            storageContainer.Dispose();
            storageContainer = null;
        }

        public static bool InError()
        {
            return inError;
        }

        public static string ErrorMessage()
        {
            return errorMessage;
        }
    }
}
