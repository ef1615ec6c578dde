/*
 * Declares a load/unload contract and an exception callback delegate.
 */
namespace JalvoRio.Interface
{
    using System;

    public interface IAdapter
    {
		void Load();

        void UnLoad();
    }
    public delegate void RibbonExceptionHandler(Exception args);
}
