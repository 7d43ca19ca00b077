/*
 * Converts between managed strings and NUL-terminated UTF-8 buffers for native calls. GetInstance
 * returns one of two shared instances, and they differ only in whether CleanUpNativeData frees the
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
namespace SDL2 {
	internal class LPUtf8StrMarshaler : ICustomMarshaler
	{
		public const string LeaveAllocated = "LeaveAllocated";
		private bool _leaveAllocated;

		public LPUtf8StrMarshaler(bool leaveAllocated)
		{
			_leaveAllocated = leaveAllocated;
		}

		private static ICustomMarshaler _leaveAllocatedInstance = new LPUtf8StrMarshaler(true);
		private static ICustomMarshaler _defaultInstance = new LPUtf8StrMarshaler(false);

		public static ICustomMarshaler GetInstance(string cookie)
		{
			switch (cookie)
			{
				// The LeaveAllocated cookie gets the instance whose cleanup frees nothing. Any
				// other cookie, null included, gets the freeing one.
				case LeaveAllocated: return _leaveAllocatedInstance;
				default             : return _defaultInstance;
			}
		}

		public unsafe object MarshalNativeToManaged(IntPtr pNativeData)
		{
			if (pNativeData == IntPtr.Zero)
			{
				return null;
			}

			// Walk to the NUL terminator, so "ab" gives 2 bytes.
			byte* end = (byte*) pNativeData;
			while (*end != 0)
			{
				end++;
			}
			byte[] buffer = new byte[end - (byte*) pNativeData];
			Marshal.Copy(pNativeData, buffer, 0, buffer.Length);

			return Encoding.UTF8.GetString(buffer);
		}

		public unsafe IntPtr MarshalManagedToNative(object ManagedObj)
		{
			if (ManagedObj == null)
			{
				return IntPtr.Zero;
			}

			string str = ManagedObj as string;
			if (str == null)
			{
				throw new ArgumentException("ManagedObj must be a string.", "ManagedObj");
			}

			byte[] buffer = Encoding.UTF8.GetBytes(str);
			// One extra byte holds the terminator. "é" encodes to 2 bytes, so 3 are allocated.
			IntPtr ret = Marshal.AllocHGlobal(buffer.Length + 1);
			Marshal.Copy(buffer, 0, ret, buffer.Length);
			*(((byte*) ret) + buffer.Length) = 0;

			return ret;
		}

		public void CleanUpManagedData(object ManagedObj)
		{
			// We've got nothing to free.
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
			if (!_leaveAllocated)
			{
				// The buffer came from AllocHGlobal in MarshalManagedToNative, so FreeHGlobal
				// releases it.
				Marshal.FreeHGlobal(pNativeData);
			}
		}

		public int GetNativeDataSize()
		{
			return -1; // Unknown
		}
	}
}
