// Stand-in for the NuGet package Usb.Events, which the package registry here does not serve.
// Watching USB devices needs the operating system's device notifications; this plain stand-in
// watches nothing and raises none of its events. On a machine that has the real package,
// reference it instead of this project.
using System;

namespace Usb.Events
{
    public class UsbDevice
    {
        public string SerialNumber { get; set; }
    }

    public interface IUsbEventWatcher
    {
        event EventHandler<UsbDevice> UsbDeviceAdded;
        event EventHandler<UsbDevice> UsbDeviceRemoved;
        event EventHandler<string> UsbDriveMounted;
        event EventHandler<string> UsbDriveEjected;
    }

    public class UsbEventWatcher : IUsbEventWatcher, IDisposable
    {
        public UsbEventWatcher(bool startImmediately, bool reportConnectedDevices)
        {
        }

        public event EventHandler<UsbDevice> UsbDeviceAdded { add { } remove { } }
        public event EventHandler<UsbDevice> UsbDeviceRemoved { add { } remove { } }
        public event EventHandler<string> UsbDriveMounted { add { } remove { } }
        public event EventHandler<string> UsbDriveEjected { add { } remove { } }

        public void Dispose()
        {
        }
    }
}
