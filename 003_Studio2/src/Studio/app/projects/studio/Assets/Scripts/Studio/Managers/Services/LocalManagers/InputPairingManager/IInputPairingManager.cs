using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Components;
using DeviceLibrary;
using Entities.Components.LiveInput;
using Entities.Persistence;
using StudioRuntimes;

namespace Studio2.Scripts.Managers
{
    public interface IInputPairingManager
    {
        Task PairLiveInputWithActor(
            IStudioScene scene,
            NewtonComponent newtonComponent,
            BaseLiveInputComponent liveInput,
            bool skipEntitlement = false);
        
        // Unpair a unique input type from the given actor
        void UnpairInputDeviceFromActor(InputDeviceTypes deviceType, IStudioScene scene, NewtonComponent newtonComponent);
        
        // Unpair all live inputs from the given actor
        void UnpairAllInputDevicesFromActor(IStudioScene scene, NewtonComponent newtonComponent);
        
        SortedDictionary<string, BaseLiveInputComponent> GetPairableInputDevices(InputDeviceTypes deviceType, World world);

        bool HasAnyPairableInputDevice(InputDeviceTypes deviceType, World world);

        // Same as the other overload but without the device type parameter.
        bool HasAnyPairableInputDevice(World world);
    }
}
