/*
 * Guards against repeated actions with one static busy flag. IsBusy returns false and sets the
 * flag when it is free, and true when it is already set. IsNotBusyNow clears the flag after a 200
 * ms wait on the main thread; IsNotBusyImmediately clears it at once.
 */
using Microsoft.Maui.ApplicationModel;

namespace telbevo.Helpers;

public static class BusyHelper
{
    private static bool isBusy, isProcessing;

    public static bool IsBusy()
    {
        if (isBusy)
            return isBusy;

        isBusy = true;
        return !isBusy;
    }

    public static void IsNotBusyNow()
    {
        if (isBusy && !isProcessing)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                isProcessing = true;
                await Task.Run(() => Task.Delay(200));
                IsNotBusyImmediately();
            });
        }
    }

    public static void IsNotBusyImmediately()
    {
        isBusy = isProcessing = false;
    }
}
