// Stand-in for the Unity engine: SystemInfo; plain values for this machine, a stable device id from the machine name.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes("Seltaria/" + Environment.MachineName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		public static string deviceModel { get { return "PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static string graphicsDeviceName { get { return "None"; } }
		public static int maxTextureSize { get { return 4096; } }
	}
}
