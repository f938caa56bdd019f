// Stand-in for Unity's UnityEngine.SystemInfo (Unity can't be had here): what .NET tells of the
// machine (name, OS, processors, memory); there is no graphics device, so the graphics members
// answer as Unity's null device does, and what .NET can't tell reads "n/a" or 0.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Unity's SystemInfo.unsupportedIdentifier.</summary>
        private const string Unsupported = "n/a";

        /// <summary>
        /// Always "n/a" in this stub; Unity on desktop returns an identifier for the machine.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get { return Unsupported; }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            get { return Unsupported; }
        }

        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }

        public static string graphicsDeviceVendor
        {
            get { return Unsupported; }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static GraphicsDeviceType graphicsDeviceType
        {
            get { return GraphicsDeviceType.Null; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "NULL 1.0 [1.0]"; }
        }

        /// <summary>In megabytes.</summary>
        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static int graphicsShaderLevel
        {
            get { return 0; }
        }

        public static bool graphicsMultiThreaded
        {
            get { return false; }
        }

        public static int maxTextureSize
        {
            get { return 16384; }
        }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (OperatingSystem.IsWindows()) return OperatingSystemFamily.Windows;
                if (OperatingSystem.IsMacOS()) return OperatingSystemFamily.MacOSX;
                if (OperatingSystem.IsLinux()) return OperatingSystemFamily.Linux;
                return OperatingSystemFamily.Other;
            }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static string processorType
        {
            // Gives the process architecture's enum name, such as X64, where Unity gives the
            // processor's model name.
            get { return RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        /// <summary>In MHz; 0 where it is not known.</summary>
        public static int processorFrequency
        {
            get { return 0; }
        }

        /// <summary>In megabytes.</summary>
        public static int systemMemorySize
        {
            // Counts the memory the .NET garbage collector may use, which can be less than the
            // physical memory Unity reports.
            get { return (int) (GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }
    }
}
