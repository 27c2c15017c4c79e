/*
 * Logging entry point for the protocol trace and socket errors. Null or empty messages return
 * immediately, before the try block; any other message is appended, with a line break, to
 * DallaTor.log in the application's local folder. Errors are swallowed.
 */
using System;
using Windows.Storage;

namespace DallaTor
{
    public static class LogFile
    {
        public static async void log(String msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }
            try
            {
                var file = await ApplicationData.Current.LocalFolder.CreateFileAsync("DallaTor.log", CreationCollisionOption.OpenIfExists);
                await FileIO.AppendTextAsync(file, msg + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
