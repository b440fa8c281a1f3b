using System.Runtime.InteropServices;
using System.Xml.Serialization;
using ZALREBEX.Avisos;

namespace ZALREBEX
{
    /// <summary>
    /// Native entry points in ZALREBEX_SEC2.dll with Cdecl calling convention. The DLL must be
    /// present next to the executable, or in the search path, when the first call is made.
    /// </summary>
    public static class SEC2
    {

        [DllImport("ZALREBEX_SEC2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int P1(byte[] buff);
      [DllImport("ZALREBEX_SEC2.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.BStr)]
      public static extern string  P1b();

        [DllImport("ZALREBEX_SEC2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int P2(byte[] buff);
      [DllImport("ZALREBEX_SEC2.dll" , CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.BStr)]
      public static extern string P2b();
      
      [DllImport("ZALREBEX_SEC2.dll",  CallingConvention = CallingConvention.Cdecl)]
      public static extern ulong V1();

      [DllImport("ZALREBEX_SEC2.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.BStr)]
      public static extern string  P4();


    }
}
