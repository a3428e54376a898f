// Stand-in for Xamarin.Essentials.MainThread: hands the work to Xamarin.Forms
// Device.BeginInvokeOnMainThread, so the platform stand-in's loop is the one main thread.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
