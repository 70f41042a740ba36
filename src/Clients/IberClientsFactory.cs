/*
 * Creates and caches two licensed COM objects, IIberFuncs and IIberDepot, each built by a separate
 * local server process through the IClassFactory2 licensing interface. Each accessor creates its
 * object on the first call, using the license key given at construction, and returns that same
 * instance afterwards. The private interop declarations below describe the class-factory call and
 * the context flags it uses.
 */
using System;
using System.Runtime.InteropServices;
using Interop.AlohaFOHLib;

namespace AlohaSatelliteListener.Clients
{
	internal class IberClientsFactory : IIberClientsFactory
	{
		/// <summary>
		/// The license string is passed unchanged as the key to both licensed creation calls.
		/// </summary>
		internal IberClientsFactory(string license)
		{
			this.license = license;
		}

		/// <summary>
		/// Returns null when the cached object does not implement T; a null creation result is not
		/// cached, so the next call tries again.
		/// </summary>
		public T IberFuncs<T>() where T : class, IIberFuncs
		{
			if (iberFuncs == null)
			{
				iberFuncs = makeIberFuncs();
			}

			return iberFuncs as T;
		}

		public IIberDepot IberDepot()
		{
			if (iberDepot == null)
			{
				iberDepot = makeIberDepot();
			}
			return iberDepot;
		}

		private IIberFuncs makeIberFuncs()
		{
			// Asks COM for the class factory of the coclass in an out-of-process local server,
			// requesting IClassFactory2 so that a license key can be supplied.
			IClassFactory2 classFactory = CoGetClassObject(typeof(IberFuncsClass).GUID, CLSCTX.CLSCTX_LOCAL_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;
			try
			{
				// No outer object is passed, so the instance is not aggregated, and the interface
				// is requested by the IIberFuncs GUID.
				return classFactory.CreateInstanceLic(null, null, typeof(IIberFuncs).GUID, license) as IIberFuncs;
			}
			catch (InvalidCastException)
			{
				throw new Exception("Cannot create IIberFuncs instance at minimum interface level.");
			}
		}

		private IIberDepot makeIberDepot()
		{
			// Same sequence as makeIberFuncs, for the depot coclass and the IIberDepot interface.
			IClassFactory2 classFactory = CoGetClassObject(typeof(IberDepotClass).GUID, CLSCTX.CLSCTX_LOCAL_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;
			try
			{
				return classFactory.CreateInstanceLic(null, null, typeof(IIberDepot).GUID, license) as IIberDepot;
			}
			catch (InvalidCastException)
			{
				throw new Exception("Cannot create IIberDepot instance.");
			}
		}

		/// <summary>
		/// PreserveSig false turns a failing HRESULT into an exception and makes the returned
		/// interface pointer the method result.
		/// </summary>
		[DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern object CoGetClassObject(
			[MarshalAs(UnmanagedType.LPStruct)][In] Guid rclsid,
			CLSCTX dwClsContext,
			IntPtr pServerInfo,
			[MarshalAs(UnmanagedType.LPStruct)][In] Guid riid);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern int LogonUser(
			string lpszUsername,
			string lpszDomain,
			string lpszPassword,
			int dwLogonType,
			int dwLogonProvider,
			out System.IntPtr phToken);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern int ImpersonateLoggedOnUser(System.IntPtr hToken);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern int RevertToSelf();

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int CloseHandle(IntPtr hObject);

		private string license;
		private IIberFuncs iberFuncs;
		private IIberDepot iberDepot;

		/// <summary>
		/// Bit flags for the COM execution context; this class passes only CLSCTX_LOCAL_SERVER.
		/// </summary>
		[Flags]
		private enum CLSCTX : uint
		{
			CLSCTX_INPROC_SERVER = 0x1,
			CLSCTX_INPROC_HANDLER = 0x2,
			CLSCTX_LOCAL_SERVER = 0x4,
			CLSCTX_INPROC_SERVER16 = 0x8,
			CLSCTX_REMOTE_SERVER = 0x10,
			CLSCTX_INPROC_HANDLER16 = 0x20,
			CLSCTX_RESERVED1 = 0x40,
			CLSCTX_RESERVED2 = 0x80,
			CLSCTX_RESERVED3 = 0x100,
			CLSCTX_RESERVED4 = 0x200,
			CLSCTX_NO_CODE_DOWNLOAD = 0x400,
			CLSCTX_RESERVED5 = 0x800,
			CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
			CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
			CLSCTX_NO_FAILURE_LOG = 0x4000,
			CLSCTX_DISABLE_AAA = 0x8000,
			CLSCTX_ENABLE_AAA = 0x10000,
			CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
			CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
			CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
			CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
		}

		/// <summary>
		/// Managed view of the COM licensing class factory; the methods bind by vtable slot, so
		/// their declaration order must stay as it is.
		/// </summary>
		[ComImport]
		[Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IClassFactory2 {
			[return: MarshalAs(UnmanagedType.Interface)]
			object CreateInstance(
				[In][MarshalAs(UnmanagedType.Interface)] object unused,
				[In][MarshalAs(UnmanagedType.LPStruct)] Guid iid);

			void LockServer(int fLock);

			IntPtr GetLicInfo();

			[return: MarshalAs(UnmanagedType.BStr)]
			string RequestLicKey([In][MarshalAs(UnmanagedType.U4)] int reserved);

			/// <summary>
			/// Returns the new object, created with the license key passed in bstrKey.
			/// </summary>
			[return: MarshalAs(UnmanagedType.Interface)]
			object CreateInstanceLic(
				[In][MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
				[In][MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
				[In][MarshalAs(UnmanagedType.LPStruct)] Guid iid,
				[In][MarshalAs(UnmanagedType.BStr)] string bstrKey);
		}
	}
}
