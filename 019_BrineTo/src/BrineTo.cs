/*
 * Wraps one native CBeltarexLib object for managed callers. The constructor allocates it with
 * Module1.@new and passes it to Module1.ha. SetWorkingPath and Init hand unmanaged UTF-16 copies
 * of their string arguments to it, and Dispose releases it.
 */
using System;

namespace BrineTo
{
    public unsafe class BrineTo : System.IDisposable
    {
        //CBeltarexLib
        private CBeltarexLib* m_belveraLib;

        public BrineTo()
        {
            // new CBeltarexLib(): allocate the native object, then construct it.
            CBeltarexLib* lib = (CBeltarexLib*)Module1.@new((uint)sizeof(CBeltarexLib));
            // If the allocation returns null, the field stays null and Module1.ha is not called.
            this.m_belveraLib = lib != null ? Module1.ha(lib) : null;
        }

        private void ReleaseLib()
        {
            CBeltarexLib* lib = this.m_belveraLib;
            // Because of the null check and the reset to null below, calling Dispose again after
            // the first release does nothing.
            if (lib != null)
            {
                Module1.hb(lib);
                Module1.delete((void*)lib);
                this.m_belveraLib = null;
            }
            return;
        }

        /// <summary>
        /// 设置DLL工作路径，用于读取DLL配置文件，详细bin文件等
        /// </summary>
        /// <param name="a_pcInWorkingPath">工作路径</param>
        public void SetWorkingPath(string a_pcInWorkingPath, int pathSize)
        {
            char* cs;
            // StringToCoTaskMemUni copies the managed string into unmanaged memory as
            // null-terminated UTF-16, so the native call receives a plain char pointer.
            var cs1 = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(a_pcInWorkingPath);
            cs = (char*)cs1.ToPointer();
            Module1.hg(this.m_belveraLib, cs, pathSize + 1);
            return;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="pszDllPath">工作dll路径</param>
        /// <param name="pszTuningBinPath">TuningBin路径</param>
        /// <returns></returns>
        public int Init(string pszDllPath, string pszTuningBinPath)
        {
            char* _pszDllPath;
            char* _pszTuningBinPath;
            var ptrDll = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(pszDllPath);
            _pszDllPath = (char*)ptrDll.ToPointer();
            var ptrBin = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(pszTuningBinPath);
            _pszTuningBinPath = (char*)ptrBin.ToPointer();

            // The native return value is passed back to the caller unchanged.
            return Module1.hf(m_belveraLib, _pszDllPath, _pszTuningBinPath);
        }


        /// <summary>
        /// 析构
        /// </summary>
        /// <param name="all"></param>
        protected virtual void Dispose(bool all)
        {
            // Only the public Dispose passes true, and with false nothing is released.
            if (all)
                this.ReleaseLib();
            return;
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize((object)this);
        }
    }
}
