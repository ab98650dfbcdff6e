// Stand-in for WebEye.Controls.Wpf's WebCameraControl: lists the video capture devices and grabs
// frames from the one being captured. This stand-in has no capture back end, so it finds no device;
// starting a capture or asking for a frame without one is an error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace WebEye.Controls.Wpf
{
    /// <summary>A video capture device, known by its name.</summary>
    public sealed class VideoCaptureDevice
    {
        public VideoCaptureDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class WebCameraControl : UserControl
    {
        /// <summary>The devices this machine offers for capture; none without a capture back end.</summary>
        public IEnumerable<VideoCaptureDevice> GetVideoCaptureDevices()
        {
            return Enumerable.Empty<VideoCaptureDevice>();
        }

        /// <summary>Only a device listed by GetVideoCaptureDevices can be captured.</summary>
        public void StartCapture(VideoCaptureDevice device)
        {
            if (device == null || !GetVideoCaptureDevices().Any(d => d.Name == device.Name))
                throw new InvalidOperationException("Dispositivo de captura não encontrado");
        }

        public void StopCapture()
        {
        }

        /// <summary>The frame being captured; there is none while no capture runs.</summary>
        public System.Drawing.Bitmap GetCurrentImage()
        {
            throw new InvalidOperationException("Nenhuma captura em andamento");
        }
    }
}
